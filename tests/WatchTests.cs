/*
 * Tests the list of watched programs. Programs are chosen in the open-file dialog, then saved,
 * started and hidden behind the tray icon. A stored list is started at launch, and a stopped
 * program is restarted with a mail. Deleting an entry changes both the list and the registry. A
 * tray double-click brings the window back. The helper path and the autostart entry are written
 * only once their files exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace app.Tests
{
    public class WatchTests
    {
        [Fact]
        public void SelectedProgramsAreListedThenSavedStartedAndTheWindowHides()
        {
            Harness.Run(h =>
            {
                string one = h.Program("watched-one"), two = h.Program("watched-two");
                h.Licensed();
                h.Start();
                h.Answer("Open", dialog =>
                {
                    // As a user types: the folder first, then both names at once.
                    foreach (string typed in new[] { h.Folder, "\"watched-one\" \"watched-two\"" })
                    {
                        // The editable combo box is the file-name field. Typing the folder and
                        // pressing Open moves into it, then the two quoted names select both files
                        // at once.
                        Harness.All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = typed;
                        Harness.All(dialog).OfType<Button>().First(b => b.Text == "Open").PerformClick();
                    }
                });
                h.Click("Select Application");
                // The list holds full paths, in the order they were selected.
                Assert.Equal(new[] { one, two }, h.List.Items.Cast<string>());

                h.Click("Save && Start");
                // Saved as a JSON array of the paths under the Applications value.
                Assert.Equal(JsonSerializer.Serialize(new[] { one, two }), Harness.Stored("Applications"));
                Assert.True(h.Until(() => Harness.Running(one) && Harness.Running(two)));
                Assert.False(h.Form.Visible);
                Assert.Equal(new[] { "|Application paths saved successfully." }, h.Messages);
            });
        }

        [Fact]
        public void SaveWithNothingSelectedWarnsAndStoresNothing()
        {
            Harness.Run(h =>
            {
                h.Licensed();
                h.Start();
                // Nothing selected, so the warning appears and the window stays visible.
                h.Click("Save && Start");

                Assert.Equal(new[] { "|Please select at least one application." }, h.Messages);
                Assert.Null(Harness.Stored("Applications"));
                Assert.True(h.Form.Visible);
            });
        }

        [Fact]
        public void StoredListIsShownAndStartedAndAStoppedProgramIsRestartedWithAMail()
        {
            Harness.Run(h =>
            {
                // A listed program whose file has gone since is passed over, and the rest still watched.
                string one = h.Program("watched-one"), gone = Path.Combine(h.Folder, "removed-since");
                h.Licensed();
                h.Store("Name", "Dana");
                h.Store("Email_I", "dana@watchdog.test");
                h.Store("Email_II", "ops@watchdog.test");
                // The missing file comes first, showing that it is skipped without stopping the
                // program that follows it.
                h.Store("Applications", JsonSerializer.Serialize(new[] { gone, one }));
                h.Start();
                // The missing path is still listed, even though it cannot be started.
                Assert.Equal(new[] { gone, one }, h.List.Items.Cast<string>());
                Assert.True(h.Until(() => Harness.Running(one)));
                // Starting a listed program that was not already running sends one mail at launch.
                Assert.Equal(1, h.Smtp.ReceivedEmailCount);

                h.Smtp.ClearReceivedEmail();
                Harness.Stop(one);
                Assert.True(h.Until(() => Harness.Running(one) && h.Smtp.ReceivedEmailCount == 1));
                var mail = h.Smtp.ReceivedEmail[0];
                Assert.Equal("Application Restarted", mail.Subject);
                // The sender address comes first, then both stored emails.
                Assert.Equal(new[] { "alerts@watchdog.test", "dana@watchdog.test", "ops@watchdog.test" }, mail.ToAddresses.Select(a => a.Address));
                Assert.Contains("Dear Dana,", mail.MessageParts[0].BodyData);
                Assert.Contains("watched-one has been restarted", mail.MessageParts[0].BodyData);
                // Restarting shows nothing on screen and leaves the program running.
                Assert.Empty(h.Dialogs);
                Assert.False(h.Ended);
            });
        }

        [Fact]
        public void DeleteRemovesTheSelectedProgramFromTheListAndTheStoredList()
        {
            Harness.Run(h =>
            {
                string one = h.Program("watched-one"), two = h.Program("watched-two");
                h.Licensed();
                h.Store("Applications", JsonSerializer.Serialize(new[] { one, two }));
                h.Start();
                // Delete acts on the selected item, so the selection must be set before the menu
                // item is clicked.
                h.List.SelectedItem = one;
                h.List.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Delete").PerformClick();

                Assert.Equal(new[] { two }, h.List.Items.Cast<string>());
                Assert.Equal(JsonSerializer.Serialize(new[] { two }), Harness.Stored("Applications"));
            });
        }

        [Fact]
        public void TrayIconDoubleClickShowsTheHiddenWindow()
        {
            Harness.Run(h =>
            {
                h.Licensed();
                h.Start();
                h.Form.Hide();
                object tray = h.Field("notifyIcon1");
                // Calls the protected OnDoubleClick through reflection to raise the tray icon's
                // DoubleClick event, as a user's double-click would.
                tray.GetType().GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(tray, new object[] { EventArgs.Empty });

                Assert.True(h.Form.Visible);
                // The window is restored to Normal, not just made visible.
                Assert.Equal(FormWindowState.Normal, h.Form.WindowState);
            });
        }

        [Fact]
        public void AfterActivationTheHelperJoinsTheListAndAutostartIsWrittenOnlyWhereTheyExist()
        {
            Harness.Run(h =>
            {
                string programFiles = Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles);
                string helper = Path.Combine(programFiles, "QuareZa", "OpenAccess.exe");
                string self = Path.Combine(programFiles, "Melrotix", "Monitoring", "app.exe");
                h.Licensed();
                h.Start();
                // Neither file exists yet, so both calls leave the Applications value and the Run
                // entry unwritten.
                h.Call("saveQuareZaPath");
                h.Call("saveAutostartKey");
                Assert.Null(Harness.Stored("Applications"));
                Assert.Null(Registry.CurrentUser.OpenSubKey(Harness.RunKey)!.GetValue("Monitoring"));

                foreach (string file in new[] { helper, self })
                {
                    // Creates the folders and empty files so that both paths exist for the calls
                    // below.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
                    File.WriteAllText(file, "");
                }
                // Called twice: the stored list still holds the helper only once.
                h.Call("saveQuareZaPath");
                h.Call("saveQuareZaPath");
                h.Call("saveAutostartKey");
                Assert.Equal(JsonSerializer.Serialize(new[] { helper }), Harness.Stored("Applications"));
                // The autostart value is the program's quoted path followed by " /setup".
                Assert.Equal("\"" + self + "\" /setup", Registry.CurrentUser.OpenSubKey(Harness.RunKey)!.GetValue("Monitoring"));
            });
        }
    }
}
