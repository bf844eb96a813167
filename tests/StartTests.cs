/*
 * Tests what the program shows when it starts. Unlicensed, it shows its window, logo, four buttons
 * and tray icon, then asks for a password, and cancelling ends it. It still starts to its window
 * when its icon and image files are missing. The assembly attribute puts every test class into one
 * collection, so tests run one after another on the harness's single UI thread.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace app.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsWindowLogoButtonsAndTrayIconThenAsksForPassword()
        {
            Harness.Run(h =>
            {
                string[] buttons = null!;
                bool logo = false, trayIcon = false;
                // This answer runs while the password prompt is open, so it captures the window as
                // shown before that prompt ends.
                h.Answer("Enter Password", dialog =>
                {
                    buttons = h.Form.Controls.OfType<Button>().Select(b => b.Text).ToArray();
                    logo = h.Form.Controls.OfType<PictureBox>().Single().Image != null;
                    trayIcon = ((NotifyIcon)h.Field("notifyIcon1")).Icon != null;
                    Harness.Cancel(dialog);
                });
                h.Start();

                Assert.Equal("QuareZa Monitoring", h.Form.Text);
                Assert.Equal(new[] { "Enter Password" }, h.Dialogs);
                Assert.True(logo);
                Assert.True(trayIcon);
                Assert.Equal(new[] { "Save && Start", "Select Application", "Change Password", "Set Email && Name" }, buttons);
                Assert.True(h.Ended);
            });
        }

        [Fact]
        public void WithoutItsArtBesideItTheProgramStillStartsToItsWindow()
        {
            Harness.Run(h =>
            {
                h.Licensed();
                h.Store("Password", "letmein");
                bool shown = false, logo = true;
                // A UI-thread timer, because MainWithoutArt blocks in Main's message loop until
                // the window closes; only a tick inside that loop can reach the form.
                var close = new Timer { Interval = 100 };
                close.Tick += (s, e) =>
                {
                    close.Dispose();
                    // Main makes its own form, so the harness takes it from the open forms for the
                    // checks and for Teardown.
                    h.Form = Application.OpenForms.OfType<Form1>().Single();
                    shown = h.Form.Visible;
                    logo = h.Form.Controls.OfType<PictureBox>().Single().Image != null;
                    h.Form.Close();
                };
                close.Start();
                h.Answer("Enter Password", "letmein"); // closing asks for it
                h.MainWithoutArt();

                Assert.True(shown);
                // With the image file moved away, the picture box is left without an image.
                Assert.False(logo);
                Assert.True(h.Form.IsDisposed);
            });
        }
    }
}
