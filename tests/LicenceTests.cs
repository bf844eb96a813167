/*
 * Tests the licence gate on start and while running. With an expired Expiry, the program asks for
 * a password and ends on a wrong one before any listed program is started. With no Expiry at all,
 * a refused "trial" ends it with one error box and nothing stored. A licensed run also ends once
 * its Expiry passes.
 */
using System;
using System.Text.Json;
using Xunit;

namespace app.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void EmptyPasswordAsksAgainAndWrongOneEndsTheProgramBeforeTheListStarts()
        {
            Harness.Run(h =>
            {
                string watched = h.Program("gate-watched");
                h.Store("Expiry", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"));
                h.Store("Applications", JsonSerializer.Serialize(new[] { watched }));
                // Answers are used in queue order, one for each "Enter Password" dialog. This
                // empty one presses OK on a blank box, so the prompt comes back for the second
                // answer.
                h.Answer("Enter Password", "");
                h.Answer("Enter Password", "wrong");
                h.Start();

                // Message boxes are recorded as "caption|message" and forms by caption alone, so
                // this list is the exact order of prompts and refusals.
                Assert.Equal(new[] { "Enter Password", "Enter Password|Password cannot be empty. Please enter a valid password.",
                    "Enter Password", "Invalid Password|Incorrect password. Please try again." }, h.Dialogs);
                Assert.True(h.Ended);
                // A one-second wait that stays false shows that the stored list was never started.
                Assert.False(h.Until(() => Harness.Running(watched), 1));
            });
        }

        [Fact]
        public void TrialIsRefusedByTheLicenceServerAndEndsTheProgramWithNothingStored()
        {
            Harness.Run(h =>
            {
                h.Answer("Enter Password", "trial");
                h.Start();

                // Allows up to 30 seconds, because the refusal comes back from the licence server
                // rather than from a local check.
                Assert.True(h.Until(() => h.Ended, 30));
                Assert.StartsWith("Error|An error occurred: ", Assert.Single(h.Messages));
                Assert.Null(Harness.Stored("Expiry"));
                Assert.Null(Harness.Stored("Smtp_host"));
            });
        }

        [Fact]
        public void ExpiryPassingWhileRunningEndsTheProgram()
        {
            Harness.Run(h =>
            {
                // Expiry two seconds ahead lets start-up pass, and the default ten-second wait
                // gives the running check time to see it lapse.
                h.Licensed(DateTime.Now.AddSeconds(2));
                h.Start();
                Assert.Empty(h.Dialogs);

                Assert.True(h.Until(() => h.Ended));
                Assert.Equal(new[] { "Trial Expired|Your trial period has expired, please contact QuareZa Security Solutions for support." }, h.Dialogs);
            });
        }
    }
}
