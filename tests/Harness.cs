using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using netDumbster.smtp;

namespace app.Tests
{
    /// <summary>
    /// Runs Form1 as Program.Main makes it, on the test run's one UI thread, and answers the modal
    /// dialogs that it opens the way a user would. Each run starts from an empty registry key,
    /// a fresh working folder holding the programs to watch, and an SMTP server on 127.0.0.1.
    /// </summary>
    sealed class Harness
    {
        public const string Key = @"SOFTWARE\Monitoring";
        public const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        public Form1 Form = null!;
        public SimpleSmtpServer Smtp = null!;
        public string Folder = "";
        public CloseReason? ClosedBy;
        /// <summary>Every dialog seen, as "caption|message" (message boxes) or "caption" (forms).</summary>
        public readonly List<string> Dialogs = new List<string>();

        readonly Queue<KeyValuePair<string, Action<Form>>> answers = new Queue<KeyValuePair<string, Action<Form>>>();
        readonly HashSet<Form> answered = new HashSet<Form>();
        System.Windows.Forms.Timer answerer = null!;

        // One UI thread for every test, as the program has one: Mono's timers misbehave across threads.
        static readonly System.Collections.Concurrent.BlockingCollection<Action> work = new System.Collections.Concurrent.BlockingCollection<Action>();
        static readonly Lazy<Thread> ui = new Lazy<Thread>(() =>
        {
            var thread = new Thread(() =>
            {
                // As Application.Run does for the program: Form1_Load's awaits come back to this thread.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        });

        static bool hung;

        public static void Run(Action<Harness> steps)
        {
            Exception? failure = null;
            var done = new ManualResetEventSlim();
            _ = ui.Value;
            work.Add(() =>
            {
                var h = new Harness();
                try { h.Setup(); steps(h); }
                catch (Exception e) { failure = e; }
                finally { h.Teardown(); done.Set(); }
            });
            // A dialog that no answer reaches holds the one UI thread: fail this test and the rest.
            hung = hung || !done.Wait(TimeSpan.FromMinutes(1));
            if (hung)
                throw new TimeoutException("The UI thread is held by a dialog that was not answered.");
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        void Setup()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            Registry.CurrentUser.CreateSubKey(RunKey)!.DeleteValue("Monitoring", false);
            Folder = Path.Combine(Path.GetTempPath(), "watchdog-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            Smtp = SimpleSmtpServer.Start();
            answerer = new System.Windows.Forms.Timer { Interval = 50 };
            answerer.Tick += (s, e) => AnswerOpenDialog();
            answerer.Start();
        }

        void Teardown()
        {
            if (Ended)
                MessageBox.Show("Mono leaves Application.Exit's quit for the thread's next modal loop: this one takes it.");
            answerer.Dispose();
            if (Form != null)
            {
                // The program never stops its monitoring timer: a process runs one form, the tests many.
                ((IDisposable)Field("monitoringTimer")).Dispose();
                Form.Dispose();
            }
            foreach (string program in Directory.GetFiles(Folder))
                Stop(program);
            Smtp.Dispose();
            Directory.Delete(Folder, true);
        }

        /// <summary>Writes the registry that an activation leaves: a future Expiry and SMTP settings on this machine.</summary>
        public void Licensed(DateTime? expiry = null)
        {
            Store("Expiry", (expiry ?? DateTime.Now.AddDays(30)).ToString("yyyy-MM-dd HH:mm:ss"));
            Store("From_email", "alerts@watchdog.test");
            Store("From_name", "Watchdog Alerts");
            Store("Smtp_host", "127.0.0.1");
            Store("Smtp_port", Smtp.Configuration.Port.ToString());
            Store("Smtp_username", "alerts@watchdog.test");
            Store("Smtp_password", "smtp-secret");
            Store("Smtp_enableSsl", "false");
            Store("Smtp_isBodyHtml", "false");
        }

        public void Store(string name, string value) => Registry.CurrentUser.CreateSubKey(Key)!.SetValue(name, value);

        public static string? Stored(string name) => Registry.CurrentUser.OpenSubKey(Key)?.GetValue(name) as string;

        /// <summary>A program to watch: a copy of xlogo under its own name in the working folder.</summary>
        public string Program(string name)
        {
            string path = Path.Combine(Folder, name);
            File.Copy("/usr/bin/xlogo", path);
            return path;
        }

        public static bool Running(string path) => Process.GetProcessesByName(Path.GetFileName(path)).Any(p => !p.HasExited);

        /// <summary>The entry assembly's folder, where the program reads its art.</summary>
        static string ProgramFolder => Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!;

        /// <summary>Makes the form as Program.Main does and shows it, which runs Form1_Load.</summary>
        public void Start()
        {
            Form = new Form1 { Icon = new Icon(Path.Combine(ProgramFolder, "Guard-IT-logo.ico")) };
            Form.FormClosing += (s, e) => ClosedBy = e.Cancel ? ClosedBy : e.CloseReason;
            try { Form.Show(); }
            catch (ObjectDisposedException) when (Form.IsDisposed) { } // Mono's Show, when Load has ended the program
        }

        /// <summary>Runs the program's own Main with its art moved away; Main returns when its window has closed.</summary>
        public void MainWithoutArt()
        {
            string[] art = { "Guard-IT-logo.ico", "QuareZa-logo.ico", "QuareZa-logo.png" };
            foreach (string file in art)
                File.Move(Path.Combine(ProgramFolder, file), Path.Combine(Folder, file));
            try { typeof(Form1).Assembly.EntryPoint!.Invoke(null, new object[] { new string[0] }); }
            finally
            {
                foreach (string file in art)
                    File.Move(Path.Combine(Folder, file), Path.Combine(ProgramFolder, file));
            }
        }

        /// <summary>Queues an answer for the next dialog whose caption is <paramref name="caption"/>.</summary>
        public void Answer(string caption, Action<Form> answer) => answers.Enqueue(new KeyValuePair<string, Action<Form>>(caption, answer));

        /// <summary>Fills the dialog's text boxes in order and presses its OK or Save button.</summary>
        public void Answer(string caption, params string[] texts) => Answer(caption, dialog =>
        {
            var boxes = dialog.Controls.OfType<TextBox>().ToList();
            for (int i = 0; i < texts.Length; i++)
                boxes[i].Text = texts[i];
            dialog.Controls.OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
        });

        public static void Cancel(Form dialog) => dialog.Controls.OfType<Button>().First(b => b.Text == "Cancel").PerformClick();

        void AnswerOpenDialog()
        {
            Form? dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => !(f is Form1) && f.Visible && !answered.Contains(f));
            if (dialog == null)
                return;
            answered.Add(dialog);
            object? message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog);
            Dialogs.Add(message == null ? dialog.Text : dialog.Text + "|" + message);
            if (message != null)
                dialog.Controls.OfType<Button>().First().PerformClick();
            else if (answers.Count > 0 && answers.Peek().Key == dialog.Text)
                answers.Dequeue().Value(dialog);
            else
                Cancel(dialog);
        }

        public void Click(string button) => Form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();

        public ListBox List => Form.Controls.OfType<ListBox>().Single();

        /// <summary>Runs the UI thread's messages (the timers among them) until the condition holds.</summary>
        public bool Until(Func<bool> condition, double seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        public bool Ended => ClosedBy == CloseReason.ApplicationExitCall;

        /// <summary>The message boxes seen, as "caption|message".</summary>
        public IEnumerable<string> Messages => Dialogs.Where(d => d.Contains("|"));

        public object? Call(string method) => typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(Form, null);

        public object Field(string name) => typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Form)!;

        public static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

        public static void Stop(string path)
        {
            foreach (Process p in Process.GetProcessesByName(Path.GetFileName(path)))
            {
                p.Kill();
                p.WaitForExit();
            }
        }
    }
}
