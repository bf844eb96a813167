using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace app
{
    partial class Form1
    {
        private System.ComponentModel.IContainer? components = null;
        private Button selectAppButton;
        private Button saveButton;
        private Button changePasswordButton;
        private Button changeEmailButton;
        private ListBox selectedAppsListBox;
        private Panel dividerPanel;
        private PictureBox logoPictureBox;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.selectAppButton = new Button();
            this.saveButton = new Button();
            this.selectedAppsListBox = new ListBox();
            this.changePasswordButton = new Button();
            this.changeEmailButton = new Button();
            this.SuspendLayout();

            // logoPictureBox
            string logoName = "QuareZa-logo.png";
            string logoPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, logoName);
            this.logoPictureBox = new PictureBox();
            this.logoPictureBox.Image = File.Exists(logoPath) ? Image.FromFile(logoPath) : null;
            this.logoPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.logoPictureBox.Location = new Point(35, 12);
            this.logoPictureBox.Size = new Size(80, 85);
            this.Controls.Add(this.logoPictureBox);

            // selectAppButton
            this.selectAppButton.Location = new Point(12, 105);
            this.selectAppButton.Name = "selectAppButton";
            this.selectAppButton.Size = new Size(120, 25);
            this.selectAppButton.TabIndex = 0;
            this.selectAppButton.Text = "Select Application";
            this.selectAppButton.UseVisualStyleBackColor = true;
            this.selectAppButton.Click += new System.EventHandler(this.selectAppButton_Click);

            // saveButton
            this.saveButton.Location = new Point(12, 130);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new Size(120, 25);
            this.saveButton.TabIndex = 1;
            this.saveButton.Text = "Save && Start";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);

            // selectedAppsListBox
            this.selectedAppsListBox.FormattingEnabled = true;
            this.selectedAppsListBox.Location = new Point(138, 12);
            this.selectedAppsListBox.Name = "selectedAppsListBox";
            this.selectedAppsListBox.SelectionMode = SelectionMode.MultiExtended;
            this.selectedAppsListBox.Size = new Size(350, 215);
            this.selectedAppsListBox.TabIndex = 2;

            // dividerPanel
            this.dividerPanel = new Panel();
            this.dividerPanel.BorderStyle = BorderStyle.None;
            this.dividerPanel.BackColor = Color.Gray;
            this.dividerPanel.Location = new Point(30, 165);
            this.dividerPanel.Size = new Size(80, 1);

            // changePasswordButton
            this.changePasswordButton.Location = new Point(12, 175);
            this.changePasswordButton.Name = "changePasswordButton";
            this.changePasswordButton.Size = new Size(120, 25);
            this.changePasswordButton.TabIndex = 3;
            this.changePasswordButton.Text = "Change Password";
            this.changePasswordButton.UseVisualStyleBackColor = true;
            this.changePasswordButton.Click += new System.EventHandler(this.changePasswordButton_click);

            // changeEmailButton
            this.changeEmailButton.Location = new Point(12, 200);
            this.changeEmailButton.Name = "changeEmailButton";
            this.changeEmailButton.Size = new Size(120, 25);
            this.changeEmailButton.TabIndex = 4;
            this.changeEmailButton.Text = "Set Email && Name";
            this.changeEmailButton.UseVisualStyleBackColor = true;
            this.changeEmailButton.Click += new System.EventHandler(this.changeEmailButton_click);

            // Form1
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(500, 235);
            this.BackColor = Color.LightBlue;
            this.Controls.Add(this.selectedAppsListBox);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.selectAppButton);
            this.Controls.Add(this.dividerPanel);
            this.Controls.Add(this.changePasswordButton);
            this.Controls.Add(this.changeEmailButton);
            this.Name = "Form1";
            this.Text = "QuareZa Monitoring";
            this.ResumeLayout(false);
            this.WindowState = FormWindowState.Minimized;
            this.Visible = false;
        }
    }
}
