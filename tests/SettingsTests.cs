/*
 * Tests the Change Password and Set Email && Name buttons and the password asked for on closing.
 * Each test queues an answer before clicking. The click opens a modal dialog that the harness's
 * timer fills and confirms, so the click returns only after the dialog is handled. Results are
 * checked in the stored registry values and in the message boxes seen.
 */
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using Xunit;

namespace app.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ChangePasswordWithTheRightOldOneStoresTheNewOne()
        {
            Harness.Run(h =>
            {
                h.Licensed();
                h.Store("Password", "old-secret");
                h.Start();
                // Fills the text boxes in order, old password then new, and presses OK.
                h.Answer("Change Password", "old-secret", "new-secret");
                h.Click("Change Password");

                Assert.Equal("new-secret", Harness.Stored("Password"));
                // This message box has an empty caption, so its record starts with "|".
                Assert.Equal(new[] { "|Password Changed Successfully!" }, h.Messages);
            });
        }

        [Fact]
        public void ChangePasswordRefusesAWrongOrTrialOldPasswordAndAnEmptyField()
        {
            Harness.Run(h =>
            {
                h.Licensed();
                h.Store("Password", "old-secret");
                h.Start();
                // Three attempts, each using one queued answer. A wrong password, the trial
                // password and an empty field are each refused, the last under its own caption,
                // and the stored password stays unchanged.
                foreach (string old in new[] { "wrong", "trial", "" })
                {
                    h.Answer("Change Password", old, "new-secret");
                    h.Click("Change Password");
                }

                Assert.Equal("old-secret", Harness.Stored("Password"));
                Assert.Equal(new[] { "|Invalid Password!", "|You can't change the password in trial version.",
                    "Enter Both Passwords|Both fields can't be empty" }, h.Messages);
            });
        }

        [Fact]
        public void SetEmailAndNameStoresThemForTheNextMail()
        {
            Harness.Run(h =>
            {
                string one = h.Program("watched-one");
                h.Licensed();
                h.Store("Applications", JsonSerializer.Serialize(new[] { one }));
                h.Start();
                // The second email box is left empty. It is still stored, as an empty string
                // rather than left absent.
                h.Answer("Set your name and email", "Robin", "robin@watchdog.test", "");
                h.Click("Set Email && Name");
                Assert.Equal(new[] { "Robin", "robin@watchdog.test", "" }, new[] { "Name", "Email_I", "Email_II" }.Select(Harness.Stored));

                // Clears the mails from start-up so the count below covers only the mail sent
                // after the program is stopped.
                h.Smtp.ClearReceivedEmail();
                Harness.Stop(one);
                // Until runs the UI thread's messages, so the program's monitoring timer can
                // notice the stopped program and send its mail.
                Assert.True(h.Until(() => h.Smtp.ReceivedEmailCount == 1));
                var mail = h.Smtp.ReceivedEmail[0];
                // The first recipient is the sender address written by Licensed. The empty second
                // email adds no recipient.
                Assert.Equal(new[] { "alerts@watchdog.test", "robin@watchdog.test" }, mail.ToAddresses.Select(a => a.Address));
                Assert.Contains("Dear Robin,", mail.MessageParts[0].BodyData);
                Assert.Equal(new[] { "|Email and Name Updated Successfully!" }, h.Messages);
            });
        }

        [Fact]
        public void SetEmailAndNameWithoutNameOrFirstEmailWarnsAndStoresNothing()
        {
            Harness.Run(h =>
            {
                h.Licensed();
                h.Start();
                // A missing name here, and a missing first email below, each give the same
                // warning. Email_II was filled both times, so its being null shows that nothing
                // was stored.
                h.Answer("Set your name and email", "", "robin@watchdog.test", "ops@watchdog.test");
                h.Click("Set Email && Name");
                h.Answer("Set your name and email", "Robin", "", "ops@watchdog.test");
                h.Click("Set Email && Name");

                Assert.Equal(Enumerable.Repeat("Enter Both value|Both fields can't be empty", 2), h.Messages);
                Assert.Null(Harness.Stored("Name"));
                Assert.Null(Harness.Stored("Email_II"));
            });
        }

        [Fact]
        public void ClosingAsksForThePasswordAndOnlyTheRightOneCloses()
        {
            Harness.Run(h =>
            {
                h.Licensed();
                h.Store("Password", "old-secret");
                h.Start();
                // A wrong password cancels the close, so the form stays undisposed.
                h.Answer("Enter Password", "wrong");
                h.Form.Close();
                Assert.False(h.Form.IsDisposed);
                Assert.Equal(new[] { "Invalid Password|Incorrect password. Please try again." }, h.Messages);

                h.Answer("Enter Password", "old-secret");
                h.Form.Close();
                // The FormClosing handler keeps ClosedBy unchanged while the close is cancelled,
                // so it is set only by this second, accepted close.
                Assert.Equal(CloseReason.UserClosing, h.ClosedBy);
                Assert.True(h.Form.IsDisposed);
            });
        }
    }
}
