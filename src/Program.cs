using System;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.IO;
using System.Drawing;

namespace app
{
    /// <summary>
    /// Entry point that runs the main form only while this process holds the named mutex, so a
    /// second copy started alongside it exits instead.
    /// </summary>
    static class Program
    {
        // Control variable for multiple instances not alowed
        static Mutex mutex = new Mutex(true, "InstanceOfGuardItMonitoring");

        [STAThread]
        static void Main(string[] args)
        {
            // Get logo path for icon access

            string iconName = "Guard-IT-logo.ico";

            // Stays empty when the entry assembly or its directory cannot be found.
            string iconPath = "";
            string? exePath = Assembly.GetEntryAssembly()?.Location;

            if (exePath != null)
            {
                string? exeDir = Path.GetDirectoryName(exePath);

                if (exeDir != null)
                {
                    // The icon is read from the executable's folder; where it is not deployed next
                    // to the executable, the window keeps the default icon.
                    iconPath = Path.Combine(exeDir, iconName);
                }
            }

            // Check if another instance is already running

            if (mutex.WaitOne(TimeSpan.Zero, true))
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1
                {
                    Icon = File.Exists(iconPath) ? new Icon(iconPath) : null
                });

                // Reached only after the main form closes, letting a later copy start.
                mutex.ReleaseMutex();
            }
            else
            {
                // Shown by the second copy, which then exits without opening a form.
                MessageBox.Show(
                    "Another instance of the application is already running.",
                    "Multiple Instances Not Allowed",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }
        }

    }
}
