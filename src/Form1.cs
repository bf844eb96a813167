/*
 * Keeps a user-chosen list of executables running: while monitoring is on, a WinForms timer checks
 * each saved path by process name every five seconds, starts any that is not running and emails a
 * restart notice. Settings (app list as JSON, password, name, recipient addresses, expiry, SMTP
 * details) live as string values under one per-user registry key, read and written only through
 * GetRegistary and SaveRegistary. On load, if no expiry is stored or it has passed, the user must
 * enter the stored or trial password. The form then fetches mail settings and a validity date over
 * HTTP, stores them, and may add a fixed program and an autostart entry before monitoring begins.
 * The form starts hidden with a tray icon, and a user close needs a password.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Mail;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Net.Http;

namespace app
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The tray icon is the only visible entry point at start, since the designer leaves the
        /// form minimized and hidden; double-clicking it shows the form.
        /// </summary>
        private NotifyIcon notifyIcon1;

        /// <summary>
        /// Paths in the order the user chose them, mirrored in the list box and persisted as a JSON
        /// array of strings under the Applications value; Load replaces it with the saved list.
        /// </summary>
        private List<string> selectedAppPaths = new List<string>();
        /// <summary>
        /// Processes this form started itself; exited ones are pruned and disposed each time a new
        /// one is started.
        /// </summary>
        private List<Process> runningProcesses = new List<Process>();
        /// <summary>
        /// Gates restarts from the timer: false until Load completes, false again while the user is
        /// picking files, and true after Save.
        /// </summary>
        private bool isMonitoring;
        /// <summary>
        /// Fallback used when the registry holds no Password value; GetExistPassword returns it in
        /// that case, and the load, close and change-password paths overwrite it with the stored
        /// one.
        /// </summary>
        private string correctPassword = "<default-password>";
        /// <summary>
        /// Second password accepted at load and at close; at load it grants a five-day expiry when
        /// none is stored, and the change-password dialog refuses it as the old password.
        /// </summary>
        private string trialPassword = "trial";
        /// <summary>
        /// While false, every timer tick calls CheckIfTrial, so an expiry passing while the app
        /// runs ends it; the load prompt sets it true and an accepted password sets it back to
        /// false.
        /// </summary>
        bool isTrial;
        /// <summary>
        /// Opened writable once, at construction; it is null if the Run key does not exist, and
        /// then saveAutostartKey writes nothing.
        /// </summary>
        private RegistryKey runKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

        /// <summary>
        /// Every setting named below is a string value under this subkey of HKEY_CURRENT_USER.
        /// </summary>
        private string SettingsKeyPath = @"SOFTWARE\Monitoring";
        private const string PasswordValueName = "Password";
        private const string EmailValueName_I = "Email_I";
        private const string EmailValueName_II = "Email_II";
        private const string NameValueName = "Name";
        private const string ExpiryValueName = "Expiry";
        private const string SelectedApplications = "Applications";
        /// <summary>
        /// Value names for the mail settings fetched from the server; Load writes them and
        /// SendEmail reads them back at each send.
        /// </summary>
        private string FromEmail = "From_email";
        private string FromName = "From_name";
        private string SmtpHost = "Smtp_host";
        private string SmtpUsername = "Smtp_username";
        private string SmtpPasssword = "Smtp_password";
        private string SmtpPort = "Smtp_port";
        private string SmtpEnableSsl = "Smtp_enableSsl";
        private string SmtIsBodyHtml = "Smtp_isBodyHtml";


        /// <summary>
        /// A WinForms timer raises Tick on the UI thread, so the handler can touch controls and the
        /// lists without locking.
        /// </summary>
        private System.Windows.Forms.Timer monitoringTimer = new System.Windows.Forms.Timer();
        public Form1()
        {
            InitializeComponent();
            this.Load += Form1_Load;

            StartSelectedApps();

            // At 5000 ms, a watched app that exits is restarted within about five seconds, once
            // isMonitoring is true.
            monitoringTimer.Interval = 5000;
            monitoringTimer.Tick += MonitoringTimer_Tick;
            // Ticks can fire before Load has finished, but restarts wait for isMonitoring.
            monitoringTimer.Start();

            // Add event handler for form closing event
            this.FormClosing += Form1_FormClosing;

            //Initialize in constructor
            notifyIcon1 = new NotifyIcon();
            // Visible must be true for the icon to appear in the notification area.
            notifyIcon1.Visible = true;

            //Set tray icon
            string iconName = "QuareZa-logo.ico";
            // Stays empty when the entry assembly location or its directory is unknown;
            // File.Exists("") is false, so the generic application icon is used instead.
            string iconPath = "";
            string? executablePath = Assembly.GetEntryAssembly()?.Location;
            if (executablePath != null)
            {
                string? executableDirectory = Path.GetDirectoryName(executablePath);
                if (executableDirectory != null)
                {
                    iconPath = Path.Combine(executableDirectory, iconName);
                }
            }
            notifyIcon1.Icon = File.Exists(iconPath) ? new Icon(iconPath) : SystemIcons.Application;
            notifyIcon1.DoubleClick += notifyIcon1_DoubleClick;

        }
        /// <summary>
        /// Both steps are needed to bring the form back, because the designer sets Visible to false
        /// and WindowState to Minimized.
        /// </summary>
        private void notifyIcon1_DoubleClick(object? sender, EventArgs e)
        {
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Reads the stored Expiry text and parses it with DateTime.Parse under the current
        /// culture; returns null when the value is missing or empty, and throws if the text is not
        /// a date.
        /// </summary>
        private DateTime? GetExpiryDate()
        {
            string? lastExpiry = GetRegistary(ExpiryValueName);
            if (lastExpiry != null && lastExpiry != "")
            {
                DateTime expiryDate = DateTime.Parse(lastExpiry);
                return expiryDate;
            }

            DateTime? expiryDate22 = null;
            return expiryDate22;
        }
        /// <summary>
        /// Exits the application when a stored expiry lies in the past; with no stored expiry
        /// nothing happens. Application.Exit closes forms with CloseReason.ApplicationExitCall, so
        /// the password prompt in Form1_FormClosing is not shown.
        /// </summary>
        private void CheckIfTrial()
        {
            DateTime? ExpiryDate = GetExpiryDate();
            if(ExpiryDate != null)
            {
                if (DateTime.Now > ExpiryDate)
                {
                    isTrial = true;
                    MessageBox.Show("Your trial period has expired, please contact QuareZa Security Solutions for support.", "Trial Expired", MessageBoxButtons.OK);
                    Application.Exit();
                }
            }
        }
        /// <summary>
        /// A stored expiry still in the future skips the prompt entirely. Otherwise a blank or
        /// cancelled entry exits. The stored password refreshes mail settings and stores the
        /// server's validity as the expiry. The trial password refreshes mail settings and writes
        /// an expiry five days ahead only if none was stored. Being async void lets the form await
        /// the HTTP call without blocking the UI thread.
        /// </summary>
        private async void Form1_Load(object? sender, EventArgs e)
        {
            DateTime? ExpiryDate = GetExpiryDate();
            // A null expiry means first run or wiped settings, and it triggers the prompt just
            // like a passed one.
            if (ExpiryDate == null || DateTime.Now > ExpiryDate)
            {
                isTrial = true;
                string enteredPassword = PromptForPassword();

                // Retrieve old Password from registry
                if (enteredPassword != "")
                {
                    // Re-read here so that a password stored earlier in the registry takes
                    // precedence over the field's default.
                    correctPassword = GetExistPassword();

                    // Check if the entered password is correct
                    if (correctPassword == enteredPassword)
                    {
                        isTrial = false;
                        // Comes back empty on any failure; otherwise the lookups below index each
                        // key directly, so the response must contain every one of them.
                        Dictionary<string, string> result = await RefreshExpiryAndEmailCredentials();
                        if (result.Count == 0)
                        {
                            // The licence server refused or could not be reached: nothing to store.
                            Application.Exit();
                            return;
                        }
                        // Each value is stored as text exactly as received; SendEmail parses the
                        // port and the two flags only when it sends.
                        SaveRegistary(FromEmail, result["from_email"]);
                        SaveRegistary(FromName, result["from_name"]);
                        SaveRegistary(SmtpHost, result["smtp_host"]);
                        SaveRegistary(SmtpUsername, result["smtp_username"]);
                        SaveRegistary(SmtpPasssword, result["smtp_password"]);
                        SaveRegistary(SmtpPort, result["smtp_port"]);
                        SaveRegistary(SmtpEnableSsl, result["smtp_enableSsl"]);
                        SaveRegistary(SmtIsBodyHtml, result["smtp_isBodyHtml"]);

                        // The server's validity string is stored unchanged and later parsed by
                        // GetExpiryDate, so it must be in a form DateTime.Parse accepts.
                        SaveRegistary(ExpiryValueName, result["validity"]);
                        // Exits at once if the expiry just stored has already passed.
                        CheckIfTrial();

                        if (DateTime.Now > DateTime.Parse(result["validity"]))
                        {
                            MessageBox.Show("Kindly contact administrator!", "Validaty Expired!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            Application.Exit();
                        }


                        // Add the full path of OpenAccess.exe if it's not already present in selectedAppPaths
                        saveQuareZaPath();
                        // Both helpers write only when their target file exists on disk.
                        saveAutostartKey();
                    }
                    else if (enteredPassword == trialPassword)
                    {
                        isTrial = false;
                        // Rest the expiry here if its emply
                        Dictionary<string, string> result = await RefreshExpiryAndEmailCredentials();
                        if (result.Count == 0)
                        {
                            // The licence server refused or could not be reached: nothing to store.
                            Application.Exit();
                            return;
                        }
                        SaveRegistary(FromEmail, result["from_email"]);
                        SaveRegistary(FromName, result["from_name"]);
                        SaveRegistary(SmtpHost, result["smtp_host"]);
                        SaveRegistary(SmtpUsername, result["smtp_username"]);
                        SaveRegistary(SmtpPasssword, result["smtp_password"]);
                        SaveRegistary(SmtpPort, result["smtp_port"]);
                        SaveRegistary(SmtpEnableSsl, result["smtp_enableSsl"]);
                        SaveRegistary(SmtIsBodyHtml, result["smtp_isBodyHtml"]);

                        // An existing, already passed expiry is kept, so CheckIfTrial below exits
                        // and the trial password never extends it. With none stored, entry at
                        // 09:30 gives 09:30 five days later, saved as yyyy-MM-dd HH:mm:ss.
                        if (ExpiryDate == null)
                        {
                            DateTime currentDate = DateTime.Now;
                            DateTime newDateTime = currentDate.AddDays(5);
                            string formattedDateTime = newDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                            SaveRegistary(ExpiryValueName, formattedDateTime);
                        }
                        CheckIfTrial();

                        // The server date is still checked here, so an expired server validity
                        // also ends a trial session.
                        if (DateTime.Now > DateTime.Parse(result["validity"]))
                        {
                            MessageBox.Show("Kindly contact administrator!", "Validaty Expired!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            Application.Exit();
                        }

                        saveQuareZaPath();
                        saveAutostartKey();
                    }
                    else
                    {
                        MessageBox.Show("Incorrect password. Please try again.", "Invalid Password", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Application.Exit();
                        return;
                    }
                }
                else
                {
                    // PromptForPassword returns "" on Cancel, so cancelling the prompt ends the
                    // app.
                    Application.Exit();
                    return;
                }
            }

            // Create a context menu
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            // The single Delete item acts on the list box entry under selection.
            ToolStripMenuItem deleteMenuItem = new ToolStripMenuItem("Delete");
            deleteMenuItem.Click += DeleteToolStripMenuItem_Click;
            contextMenu.Items.Add(deleteMenuItem);

            // Associate the context menu with the ListBox
            selectedAppsListBox.ContextMenuStrip = contextMenu;

            // Load and start monitoring selected applications
            LoadSelectedAppsFromRegistry();
            // One restart pass for the saved list before the first tick arrives; setting
            // isMonitoring afterwards enables the timer's restarts.
            StartSelectedApps();
            isMonitoring = true;
        }
        /// <summary>
        /// Returns the registry password if one is stored and non-empty, else the current
        /// correctPassword value.
        /// </summary>
        private string GetExistPassword()
        {
            string? passwordregistry = GetRegistary(PasswordValueName);
            string psd = correctPassword;
            if (passwordregistry != null && passwordregistry != "")
            {
                psd = passwordregistry;
            }
            return psd;
        }
        /// <summary>
        /// Removes one entry from the list box, the in-memory list and the saved JSON in one step;
        /// with several rows selected, only SelectedItem is removed. A process already started from
        /// that path keeps running.
        /// </summary>
        private void DeleteToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            // Get the selected item from the ListBox
            if (selectedAppsListBox.SelectedItem != null)
            {
                string? selectedPath = selectedAppsListBox.SelectedItem.ToString();

                // Remove the selected item from the ListBox
                if (selectedPath != null)
                {
                    // Items.Remove and List.Remove drop only the first equal string, so a path
                    // added twice leaves one copy behind.
                    selectedAppsListBox.Items.Remove(selectedPath);

                    // Remove the selected item from the selectedAppPaths
                    selectedAppPaths.Remove(selectedPath);

                    // Persisted immediately, unlike additions, which wait for Save.
                    string jsonString = JsonSerializer.Serialize(selectedAppPaths);
                    SaveRegistary(SelectedApplications, jsonString);
                }
            }
        }
        /// <summary>
        /// Builds a modal one-field dialog and returns its text, or "" when cancelled.
        /// formPasswordBox false masks input with '*'; true shows it plainly. A non-empty value
        /// pre-fills the box. An OK with empty text warns and re-prompts recursively with all
        /// default arguments, so a caller's custom title, labels and button text are not kept on
        /// the retry.
        /// </summary>
        private string PromptForPassword(string okButtonText = "OK", string formText = "Enter Password", string formPassword = "Password:", bool formPasswordBox = false, string? value = "")
        {
            using Form passwordForm = new Form();
            passwordForm.Text = formText;
            passwordForm.Size = new System.Drawing.Size(350, 150);
            passwordForm.BackColor = System.Drawing.Color.LightBlue;
            passwordForm.StartPosition = FormStartPosition.CenterScreen;
            passwordForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            passwordForm.MaximizeBox = false;
            passwordForm.MinimizeBox = false;

            Label passwordLabel = new Label();
            passwordLabel.Text = formPassword;
            passwordLabel.Location = new System.Drawing.Point(10, 20);
            passwordLabel.Size = new System.Drawing.Size(100, 20);
            passwordLabel.ForeColor = Color.Black;

            TextBox passwordTextBox = new TextBox();
            if (!formPasswordBox)
            {
                passwordTextBox.PasswordChar = '*';
            }


            // A null value also passes this test; assigning null to TextBox.Text leaves the box
            // empty.
            if (value != "")
            {
                passwordTextBox.Text = value;
            }
            passwordTextBox.Location = new System.Drawing.Point(120, 16);
            passwordTextBox.Size = new System.Drawing.Size(190, 20);

            Button okButton = new Button();
            okButton.Text = okButtonText;
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new System.Drawing.Point(120, 50);
            okButton.UseVisualStyleBackColor = true;
            okButton.Size = new System.Drawing.Size(75, 30);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Location = new System.Drawing.Point(200, 50);
            cancelButton.Size = new System.Drawing.Size(75, 30);

            passwordForm.Controls.Add(passwordLabel);
            passwordForm.Controls.Add(passwordTextBox);
            passwordForm.Controls.Add(okButton);
            passwordForm.Controls.Add(cancelButton);

            // The buttons' DialogResult values close the dialog and set ShowDialog's result
            // without any click handlers.
            if (passwordForm.ShowDialog() == DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(passwordTextBox.Text))
                {
                    return passwordTextBox.Text;
                }
                else
                {
                    MessageBox.Show("Password cannot be empty. Please enter a valid password.", "Enter Password", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return PromptForPassword();
                }
            }
            else
            {
                if (okButtonText != "Save")
                {
                    passwordForm.Close();
                }
            }
            return "";
        }

        /// <summary>
        /// Replaces selectedAppPaths with the saved JSON array and appends each entry to the list
        /// box. A JSON null gives an empty list; text that is not a JSON array of strings throws
        /// from Deserialize.
        /// </summary>
        private void LoadSelectedAppsFromRegistry()
        {
            string? selectedAppsJson = GetRegistary(SelectedApplications);
            if (selectedAppsJson != null && selectedAppsJson != "")
            {
                selectedAppPaths = JsonSerializer.Deserialize<List<string>>(selectedAppsJson)
                               ?? new List<string>();
                foreach (var appPath in selectedAppPaths)
                {
                    selectedAppsListBox.Items.Add(appPath);
                }
            }
        }

        /// <summary>
        /// Restart pass used by the constructor, Load, Save and every monitoring tick.
        /// </summary>
        private void StartSelectedApps()
        {
            foreach (var appPath in selectedAppPaths)
            {
                bool isAppRunning = false;
                // Matching is by file name only: for a path ending in tool.exe, any live process
                // named tool counts as running, wherever its executable lives.
                string appToStart = Path.GetFileNameWithoutExtension(appPath);
                // Check if the app is already running
                Process[] existingProcesses = Process.GetProcessesByName(appToStart);
                foreach (Process proc in existingProcesses)
                {
                    if (!proc.HasExited)
                    {
                        isAppRunning = true;
                        break;
                    }
                }
                // The snapshot from GetProcessesByName is disposed right after the check, since
                // only the flag is needed.
                Array.ForEach(existingProcesses, proc => proc.Dispose());

                // Start the app if it's not already running
                if (!isAppRunning && File.Exists(appPath))
                {
                    Process? process = Process.Start(appPath);
                    if (process != null)
                    {
                        // Let go of the ones started earlier that have exited since
                        runningProcesses.FindAll(p => p.HasExited).ForEach(p => { runningProcesses.Remove(p); p.Dispose(); });
                        runningProcesses.Add(process);

                        // Send email notification after restarting the application
                        string userName = GetRegistary(NameValueName) ?? "";
                        string fromEmail = GetRegistary(FromEmail) ?? "alerts@mail.example";
                        string fromName = GetRegistary(FromName) ?? "QuareZa Monitoring";
                        string emailBody = $"Dear {userName},\n" +
                                  $"We wanted to inform you that {appToStart} has been restarted. This action was necessary to ensure optimal performance and reliability.\n\n" +
                                  $"If you have any questions or concerns, please feel free to reach out to us at  {(string.IsNullOrEmpty(fromName) ? fromEmail : fromName)}.\n\n" +
                                  $"Thank you for your understanding and continued support.\n\n" +
                                  $"Best regards,\n{fromName}\n{fromEmail}";
                        // SendEmail runs synchronously on the UI thread and catches its own
                        // errors; a failure shows a modal box, and the loop continues with the
                        // remaining paths once it is dismissed.
                        SendEmail(emailBody);
                    }
                }
            }
        }

        /// <summary>
        /// Turns restarts off so apps are not relaunched while the user edits the list; only Save
        /// turns them back on, even if this dialog is cancelled. New paths go into memory and the
        /// list box without a duplicate check and are not persisted until Save.
        /// </summary>
        private void selectAppButton_Click(object? sender, EventArgs e)
        {
            isMonitoring = false;
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "Executable Files (*.exe)|*.exe|All files (*.*)|*.*";
                dialog.Multiselect = true; // Enable multiple file selection
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    foreach (string appPath in dialog.FileNames)
                    {
                        // Add selected application path to the list
                        selectedAppPaths.Add(appPath);
                        selectedAppsListBox.Items.Add(appPath);
                    }
                }
            }
        }

        private void MonitoringTimer_Tick(object? sender, EventArgs e)
        {
            // Once isTrial is true, the expiry is no longer rechecked here.
            if (isTrial != true)
            {
                CheckIfTrial();
            }
            if (isMonitoring)
            {
                StartSelectedApps();
            }
        }

        /// <summary>
        /// Adds a fixed executable under Program Files to the watched list and saves the list, but
        /// only if the file exists and is not already listed. On a 64-bit OS the 32-bit Program
        /// Files folder is used.
        /// </summary>
        private void saveQuareZaPath()
        {
            string executablePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (Environment.Is64BitOperatingSystem)
            {
                executablePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            }
            executablePath = Path.Combine(executablePath, "QuareZa");
            executablePath = Path.Combine(executablePath, "OpenAccess.exe");

            if (File.Exists(executablePath) && !selectedAppPaths.Contains(executablePath))
            {
                selectedAppPaths.Add(executablePath);
                string jsonString = JsonSerializer.Serialize(selectedAppPaths);
                SaveRegistary(SelectedApplications, jsonString);
            }
        }

        /// <summary>
        /// Registers an executable from a fixed folder under Program Files (the 32-bit one on a
        /// 64-bit OS) to run at user logon with the /setup argument, via the current user's Run
        /// key. It overwrites any earlier Monitoring value.
        /// </summary>
        private void saveAutostartKey()
        {
            // Check if the registry key exists, then only set the value.
            string executablePath = Environment.Is64BitOperatingSystem ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            executablePath = Path.Combine(executablePath, "Melrotix");
            executablePath = Path.Combine(executablePath, "Monitoring");
            executablePath = Path.Combine(executablePath, "app.exe");
            if (runKey != null && File.Exists(executablePath))
            {
                // Quoting keeps a path with spaces, as Program Files paths have, a single
                // command-line token ahead of the argument.
                string valueData = "\"" + executablePath + "\" /setup";
                runKey.SetValue("Monitoring", valueData);
            }
        }

        /// <summary>
        /// Persists the whole list, runs one restart pass at once, re-enables the timer's restarts
        /// and hides the form back to the tray. An empty list only shows a warning and leaves
        /// monitoring off.
        /// </summary>
        private void saveButton_Click(object? sender, EventArgs e)
        {
            if (selectedAppPaths.Count > 0)
            {
                // Save selected application paths to the registry
                SaveRegistary(SelectedApplications, JsonSerializer.Serialize(selectedAppPaths));
                MessageBox.Show("Application paths saved successfully.");
                StartSelectedApps();
                isMonitoring = true;
                this.WindowState = FormWindowState.Minimized;
                this.Visible = false;
            }
            else
            {
                MessageBox.Show("Please select at least one application.");
            }
        }
        /// <summary>
        /// Sends one message over SMTP, with settings read from the registry at each call. The
        /// sender address is also the first recipient; Email_I and Email_II are added when
        /// non-empty. A parse error, a bad address or a send failure is caught and shown in a
        /// message box.
        /// </summary>
        private void SendEmail(string body)
        {
            try
            {
                using (SmtpClient smtpClient = new SmtpClient(GetRegistary(SmtpHost) ?? "smtp.gmail.com"))
                {
                    string fromEmail = GetRegistary(FromEmail) ?? "alerts@mail.example";
                    string fromName = GetRegistary(FromName) ?? "QuareZa Monitoring";
                    string smtpUsername = GetRegistary(SmtpUsername) ?? "alerts@mail.example";
                    string smtpPassword = GetRegistary(SmtpPasssword) ?? "";
                    string smtpPort = GetRegistary(SmtpPort) ?? "587";
                    string smtpEnableSsl = GetRegistary(SmtpEnableSsl) ?? "true";
                    string isBodyHtml = GetRegistary(SmtIsBodyHtml) ?? "false";

                    // The port must be integer text and the two flags true/false text; for example
                    // "587" and "true" give port 587 with SSL enabled.
                    smtpClient.Port = int.Parse(smtpPort);
                    smtpClient.Credentials = new System.Net.NetworkCredential(smtpUsername, smtpPassword);
                    smtpClient.EnableSsl = bool.Parse(smtpEnableSsl);

                    MailMessage mailMessage = new MailMessage
                    {
                        From = new MailAddress(fromEmail, fromName),
                        Subject = "Application Restarted",
                        Body = body,
                        IsBodyHtml = bool.Parse(isBodyHtml)
                    };
                    // Adding a malformed address throws here, and the catch below turns that into
                    // the error box.
                    mailMessage.To.Add(fromEmail);
                    string? email = GetRegistary(EmailValueName_I);
                    if (email != null && email != "")
                    {
                        mailMessage.To.Add(email);
                    }
                    string? email2 = GetRegistary(EmailValueName_II);
                    if (email2 != null && email2 != "")
                    {
                        mailMessage.To.Add(email2);
                    }

                    smtpClient.Send(mailMessage);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error sending email: " + ex.Message,"Error Catch", MessageBoxButtons.OK);
            }
        }
        /// <summary>
        /// CreateSubKey opens the settings key with write access, creating it if absent; each call
        /// opens and closes it, so every write is stored as its own string value.
        /// </summary>
        private void SaveRegistary(string name, string value)
        {
            using (RegistryKey? key = Registry.CurrentUser.CreateSubKey(SettingsKeyPath))
            {
                key?.SetValue(name, value);
            }
        }
        //Retrieve a registry value
        private string GetRegistary(string name)
        {
            // Returns the value's text, or an empty string when the key or the value is missing;
            // callers test for "" to detect an unset value.
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(SettingsKeyPath))
            {
                if (key != null)
                {


                    object? value = key.GetValue(name);
                    if (value != null)
                    {
                        // For a string registry value ToString returns the string itself; other
                        // value kinds give their type's text form.
                        return value.ToString() ?? "";
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Accepts a new password only when the old one equals GetExistPassword's result: the
        /// stored password, or the default if none is stored. The trial check runs only after that
        /// comparison fails. Both fields must be non-empty.
        /// </summary>
        private void changePasswordButton_click(object? sender, EventArgs e)
        {
            using Form changePasswordForm = new Form();
            changePasswordForm.Text = "Change Password";
            changePasswordForm.Size = new System.Drawing.Size(400, 180);
            changePasswordForm.BackColor = System.Drawing.Color.LightBlue;
            changePasswordForm.StartPosition = FormStartPosition.CenterScreen;
            changePasswordForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            changePasswordForm.MaximizeBox = false;
            changePasswordForm.MinimizeBox = false;

            Label oldPasswordLabel = new Label();
            oldPasswordLabel.Text = "Old Password:";
            oldPasswordLabel.Location = new System.Drawing.Point(10, 20);
            oldPasswordLabel.Size = new System.Drawing.Size(150, 20);
            oldPasswordLabel.ForeColor = Color.Black;

            TextBox oldPasswordTextBox = new TextBox();
            oldPasswordTextBox.PasswordChar = '*';
            oldPasswordTextBox.Location = new System.Drawing.Point(160, 16);
            oldPasswordTextBox.Size = new System.Drawing.Size(190, 20);

            Label passwordLabel = new Label();
            passwordLabel.Text = "Password:";
            passwordLabel.Location = new System.Drawing.Point(10, 55);
            passwordLabel.Size = new System.Drawing.Size(100, 20);
            passwordLabel.ForeColor = Color.Black;

            TextBox passwordTextBox = new TextBox();
            passwordTextBox.PasswordChar = '*';
            passwordTextBox.Location = new System.Drawing.Point(160, 51);
            passwordTextBox.Size = new System.Drawing.Size(190, 20);

            Button saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.DialogResult = DialogResult.OK;
            saveButton.Location = new System.Drawing.Point(160, 85);
            saveButton.UseVisualStyleBackColor = true;
            saveButton.Size = new System.Drawing.Size(75, 30);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Location = new System.Drawing.Point(250, 85);
            cancelButton.Size = new System.Drawing.Size(75, 30);

            changePasswordForm.Controls.Add(oldPasswordLabel);
            changePasswordForm.Controls.Add(oldPasswordTextBox);
            changePasswordForm.Controls.Add(passwordLabel);
            changePasswordForm.Controls.Add(passwordTextBox);
            changePasswordForm.Controls.Add(saveButton);
            changePasswordForm.Controls.Add(cancelButton);

            if (changePasswordForm.ShowDialog() == DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(passwordTextBox.Text) && !string.IsNullOrEmpty(oldPasswordTextBox.Text))
                {
                    string oldenteredPassword = oldPasswordTextBox.Text;
                    string enteredPassword = passwordTextBox.Text;
                    string? passwordregistry = GetExistPassword();

                    // Check if the entered password matches with old password
                    if (oldenteredPassword == passwordregistry)
                    {
                        // Written first, then correctPassword is refreshed so later prompts
                        // compare against the new value.
                        SaveRegistary(PasswordValueName, enteredPassword);
                        string? savedPassword = GetRegistary(PasswordValueName);

                        if (savedPassword != null)
                        {
                            correctPassword = GetExistPassword();
                            MessageBox.Show("Password Changed Successfully!");
                        }
                    }
                    else if (oldenteredPassword == trialPassword)
                    {
                        MessageBox.Show("You can't change the password in trial version.");
                    }
                    else
                    {
                        MessageBox.Show("Invalid Password!");
                    }
                }
                else
                {
                    MessageBox.Show("Both fields can't be empty", "Enter Both Passwords", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                changePasswordForm.Close();
            }

        }

        private void changeEmailButton_click(object? sender, EventArgs e)
        {
            using Form changeEmailForm = new Form();
            changeEmailForm.Text = "Set your name and email";
            changeEmailForm.Size = new System.Drawing.Size(350, 230);
            changeEmailForm.BackColor = System.Drawing.Color.LightBlue;
            changeEmailForm.StartPosition = FormStartPosition.CenterScreen;
            changeEmailForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            changeEmailForm.MaximizeBox = false;
            changeEmailForm.MinimizeBox = false;

            Label nameLabel = new Label();
            nameLabel.Text = "Name :";
            nameLabel.Location = new System.Drawing.Point(10, 20);
            nameLabel.Size = new System.Drawing.Size(70, 20);
            nameLabel.ForeColor = Color.Black;

            TextBox nameTextBox = new TextBox();
            nameTextBox.Location = new System.Drawing.Point(100, 16);
            string? name = GetRegistary(NameValueName);
            nameTextBox.Text = name ?? "";
            nameTextBox.Size = new System.Drawing.Size(220, 20);

            Label emailLabel = new Label();
            emailLabel.Text = "Email (I):";
            emailLabel.Location = new System.Drawing.Point(10, 60);
            emailLabel.Size = new System.Drawing.Size(70, 20);
            emailLabel.ForeColor = Color.Black;

            TextBox emailTextBox = new TextBox();
            emailTextBox.Location = new System.Drawing.Point(100, 56);
            string? email = GetRegistary(EmailValueName_I);
            emailTextBox.Text = email ?? "";
            emailTextBox.Size = new System.Drawing.Size(220, 20);

            Label email2Label = new Label();
            email2Label.Text = "Email (II):";
            email2Label.Location = new System.Drawing.Point(10, 100);
            email2Label.Size = new System.Drawing.Size(70, 20);
            email2Label.ForeColor = Color.Black;

            TextBox email2TextBox = new TextBox();
            email2TextBox.Location = new System.Drawing.Point(100, 96);
            string? email2 = GetRegistary(EmailValueName_II);
            email2TextBox.Text = email2 ?? "";
            email2TextBox.Size = new System.Drawing.Size(220, 20);

            Button saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.DialogResult = DialogResult.OK;
            saveButton.Location = new System.Drawing.Point(100, 136);
            saveButton.UseVisualStyleBackColor = true;
            saveButton.Size = new System.Drawing.Size(75, 30);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Location = new System.Drawing.Point(190, 136);
            cancelButton.Size = new System.Drawing.Size(75, 30);

            changeEmailForm.Controls.Add(nameLabel);
            changeEmailForm.Controls.Add(nameTextBox);
            changeEmailForm.Controls.Add(emailLabel);
            changeEmailForm.Controls.Add(emailTextBox);
            changeEmailForm.Controls.Add(email2Label);
            changeEmailForm.Controls.Add(email2TextBox);
            changeEmailForm.Controls.Add(saveButton);
            changeEmailForm.Controls.Add(cancelButton);

            if (changeEmailForm.ShowDialog() == DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(nameTextBox.Text) && !string.IsNullOrEmpty(emailTextBox.Text))
                {
                    string newName = nameTextBox.Text;
                    string newEmail = emailTextBox.Text;
                    string newEmail2 = email2TextBox.Text;

                    // Save Name and email to the registry
                    SaveRegistary(NameValueName, newName);
                    SaveRegistary(EmailValueName_I, newEmail);
                    SaveRegistary(EmailValueName_II, newEmail2);

                    MessageBox.Show("Email and Name Updated Successfully!");
                }
                else
                {
                    MessageBox.Show("Both fields can't be empty", "Enter Both value", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                changeEmailForm.Close();
            }

        }
        // Event handler for form closing
        private void Form1_FormClosing(object? sender, FormClosingEventArgs e)
        {
            // A user close (title bar or Alt+F4) is cancelled first and allowed only for the
            // stored or trial password; a blank or cancelled prompt keeps the form open with no
            // message. Other reasons, such as Application.Exit or Windows shutdown, skip the
            // prompt.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Prevent the form from closing
                e.Cancel = true;

                string enteredPassword = PromptForPassword();

                // Retrieve correct password from registry
                if (enteredPassword != "")
                {
                    correctPassword = GetExistPassword();

                    // Check if the entered password is correct
                    if (enteredPassword == correctPassword)
                    {
                        e.Cancel = false; // Allow form to close
                    }
                    else if (enteredPassword == trialPassword)
                    {
                        e.Cancel = false;
                    }
                    else
                    {
                        MessageBox.Show("Incorrect password. Please try again.", "Invalid Password", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            // The close from Task Manager is not cancelled; Application.Restart ends this instance
            // and launches a new one.
            if (e.CloseReason == CloseReason.TaskManagerClosing)
            {
                // Restart the application when it is closed from the Task Manager
                Application.Restart();
            }
        }

        /// <summary>
        /// Waits one second, then makes one GET to the server and returns its JSON object as string
        /// pairs. A non-success status, a network error or a body that is not an object of string
        /// values shows a message box and returns an empty dictionary, which Load treats as
        /// failure. A JSON null body also yields an empty dictionary, without a message.
        /// </summary>
        private async Task<Dictionary<string, string>> RefreshExpiryAndEmailCredentials()
        {
            await Task.Delay(1000);
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri("https://licensing.example/");

                try
                {
                    HttpResponseMessage response = await client.GetAsync("info.php?token=<api-token>");

                    if (response.IsSuccessStatusCode)
                    {
                        string jsonString = await response.Content.ReadAsStringAsync();
                        Dictionary<string, string>? result = JsonSerializer.Deserialize<Dictionary<string, string>>(jsonString);
                        return result ?? new Dictionary<string, string>();
                    }
                    else
                    {
                        MessageBox.Show("Failed to call API. Status code: " + response.StatusCode.ToString(), "Error", MessageBoxButtons.OK);
                        return new Dictionary<string, string>();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("An error occurred: " + ex.Message, "Error", MessageBoxButtons.OK);
                    return new Dictionary<string, string>();
                }
            }
        }
    }
}
