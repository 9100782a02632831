/*
 * Shows saved account settings in an editable dialog and hands the edited values back through
 * read-only properties. The constructor builds the controls, fills them from the application
 * settings and records the full form height. The Shown handler shrinks the form when AdminMode is
 * false. Save closes with OK only for a 7-character ID, while the tools menu entries close after
 * recording an OperationRequest. This form never writes the edited values back to the settings;
 * only the Remove-all-settings entry changes them, by resetting them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelreLor
{
    /// <summary>
    /// Account dialog. The caller reads Login, ID, the flags and OperationRequest after it closes;
    /// OperationRequest stays None unless a tools menu entry closed it.
    /// </summary>
    public class AccountSettings : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxLogin;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelUser;
        private System.Windows.Forms.TextBox textBoxID;
        private System.Windows.Forms.Label labelID;
        private System.Windows.Forms.Label labelAutoConnect;
        private System.Windows.Forms.CheckBox checkBoxAutoConnect;
        private System.Windows.Forms.MaskedTextBox textBoxPassword;

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ContextMenuStrip contextMenuStripTools;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemRemoveAllSettings;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemOpenSettingsFolder;
        private System.Windows.Forms.ToolStripMenuItem deviceRegistrationToolStripMenuItem;
        private System.Windows.Forms.CheckBox checkBoxListenOnly;
        /// <summary>
        /// Zero until the constructor stores the laid-out height, which the Shown handler restores
        /// in admin mode.
        /// </summary>
        private int adminFormHeight = 0;
        /// <summary>
        /// Backing field for OperationRequest, starting at None, the enum's first member.
        /// </summary>
        private RequestType requestType;
        private System.Windows.Forms.ComboBox comboBoxUser;
        public bool AdminMode { get; private set; } = true;
        /// <summary>
        /// Tells the caller what to open after the dialog closes; None means no tools menu entry
        /// was chosen.
        /// </summary>
        public enum RequestType
        {
            None,
            DeviceRegistration,
            MassOperations
        }
        /// <summary>
        /// Like the other getters, this reads the control directly, so it returns the edited text,
        /// not the stored setting.
        /// </summary>
        public string Login
        {
            get { return this.textBoxLogin.Text; }
        }
        public string Password
        {
            get { return this.textBoxPassword.Text; }
        }
        /// <summary>
        /// Raw, untrimmed text, so spaces count toward the 7-character check in buttonSave_Click.
        /// </summary>
        public string ID
        {
            get { return this.textBoxID.Text; }
        }
        /// <summary>
        /// Returns the combo box's display text, not the ComboBoxItem Value that LoadSettings
        /// compares with SelectedUser; it is empty when nothing is selected.
        /// </summary>
        public string User
        {
            get { return this.comboBoxUser.Text; }
        }
        public bool AutoConnect
        {
            get { return this.checkBoxAutoConnect.Checked; }
        }
        public bool ListenOnly
        {
            get { return this.checkBoxListenOnly.Checked; }
        }
        private System.Windows.Forms.ToolStripMenuItem massOperationsToolStripMenuItem;
        private System.Windows.Forms.CheckBox checkBoxNoAutoDisconnect;
        public bool NoAutoDisconnect
        {
            get { return this.checkBoxNoAutoDisconnect.Checked; }
        }
        public RequestType OperationRequest
        {
            get { return this.requestType; }
            private set { this.requestType = value; }
        }
        public AccountSettings()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it writes into the controls that call
            // creates.
            LoadSettings();
            // Captured after layout, so it is the full designed height used in admin mode.
            this.adminFormHeight = this.Height;
        }

        private void AccountSettings_Shown(object sender, EventArgs e)
        {
            // Outside admin mode the form is cut just below the listen-only checkbox, hiding the
            // no-auto-disconnect option.
            this.Height = this.AdminMode ? this.adminFormHeight : (this.checkBoxListenOnly.Bottom + 2 * SystemInformation.FrameBorderSize.Height);
        }

        private void LoadSettings()
        {
            this.textBoxLogin.Text = Properties.Settings.Default.Login;
            this.textBoxPassword.Text = Properties.Settings.Default.Password;
            this.textBoxID.Text = Properties.Settings.Default.ID;

            // Selects the entry whose Value equals the saved SelectedUser. Without a match the
            // index stays -1, which clears the selection. Every item must be a ComboBoxItem, or
            // the cast throws.
            int index = -1;
            for (int i = 0; i < this.comboBoxUser.Items.Count; i++)
            {
                if (((ComboBoxItem)this.comboBoxUser.Items[i]).Value == Properties.Settings.Default.SelectedUser)
                {
                    index = i;
                    break;
                }
            }
            this.comboBoxUser.SelectedIndex = index;

            this.checkBoxAutoConnect.Checked = Properties.Settings.Default.AutoConnect;
            this.checkBoxListenOnly.Checked = Properties.Settings.Default.ListenOnly;
            this.checkBoxNoAutoDisconnect.Checked = Properties.Settings.Default.NoAutoDisconnect;
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // The ID must be exactly 7 characters. MaxLength 7 stops longer input, so this check
            // catches shorter IDs, including an empty one.
            if (ID.Length == 7)
            {
                // On a modal dialog this makes ShowDialog return OK, which tells the caller to
                // read the properties.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                MessageBox.Show(this, @"Must be 7 characters.", @"ID", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                // With Escape swallowed, the dialog closes only through Save, a tools menu entry
                // or the close box.
                return true; // Eliminate Escape Press to close the form
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void toolStripMenuItemOpenSettingsFolder_Click(object sender, EventArgs e)
        {
            NORSAVIAViewer.OpenInternalStorageFolder();
        }

        private void toolStripMenuItemRemoveAllSettings_Click(object sender, EventArgs e)
        {
            // Both prompts are owned by this dialog, so they stay above it.
            if (MessageBox.Show(this, "This will remove all settings of the configurator.\r\n" + "\r\n" + "Do you want to clear all settings?", "Configurator settings", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Restores the default values of every setting. Answering No or Cancel keeps the
                // program running with those values.
                Properties.Settings.Default.Reset();

                if (MessageBox.Show(this, "All settings were removed.\r\n" + "\r\n" + "The application has to be restarted.\r\n" + "\r\n" + "Do you want to restart the MIB now?", "Restart", MessageBoxButtons.YesNoCancel) == DialogResult.Yes)
                {
                    // Restart exits and starts a new instance. Otherwise the dialog stays open and
                    // its controls still show the values loaded before the reset, because
                    // LoadSettings is not run again.
                    Application.Restart();
                }
            }
        }

        private void contextMenuStripTools_Opening(object sender, CancelEventArgs e)
        {
            // Both entries are re-enabled each time the menu opens, so they are available in every
            // mode.
            this.toolStripMenuItemOpenSettingsFolder.Enabled = true;
            this.toolStripMenuItemRemoveAllSettings.Enabled = true;
            // Device registration is offered only in admin mode, while mass operations always stay
            // visible.
            this.deviceRegistrationToolStripMenuItem.Visible = this.AdminMode;
        }

        private void deviceRegistrationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Set before closing so the caller sees the request once the dialog returns.
            this.OperationRequest = RequestType.DeviceRegistration;
            // Close on a modal dialog returns Cancel here, so the caller must check
            // OperationRequest rather than rely on the dialog result alone.
            this.Close();
        }

        private void massOperationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Works like device registration, but this entry can also be reached outside admin
            // mode.
            this.OperationRequest = RequestType.MassOperations;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the tools context menu, so disposing it here also releases the menu.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonSave = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxLogin = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.MaskedTextBox();
            this.labelID = new System.Windows.Forms.Label();
            this.textBoxID = new System.Windows.Forms.TextBox();
            this.labelUser = new System.Windows.Forms.Label();
            this.comboBoxUser = new System.Windows.Forms.ComboBox();
            this.labelAutoConnect = new System.Windows.Forms.Label();
            this.checkBoxAutoConnect = new System.Windows.Forms.CheckBox();
            this.checkBoxListenOnly = new System.Windows.Forms.CheckBox();
            this.checkBoxNoAutoDisconnect = new System.Windows.Forms.CheckBox();
            this.contextMenuStripTools = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemOpenSettingsFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemRemoveAllSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceRegistrationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.massOperationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Login:";
            // 
            // textBoxLogin
            // 
            this.textBoxLogin.Location = new System.Drawing.Point(110, 12);
            this.textBoxLogin.Name = "textBoxLogin";
            this.textBoxLogin.Size = new System.Drawing.Size(180, 20);
            this.textBoxLogin.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 41);
            this.label2.Name = "label2";
            this.label2.Text = "Password:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(110, 38);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(180, 20);
            this.textBoxPassword.TabIndex = 1;
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // labelID
            // 
            this.labelID.AutoSize = true;
            this.labelID.Location = new System.Drawing.Point(12, 67);
            this.labelID.Name = "labelID";
            this.labelID.Text = "ID:";
            // 
            // textBoxID
            // 
            this.textBoxID.Location = new System.Drawing.Point(110, 64);
            this.textBoxID.MaxLength = 7;
            this.textBoxID.Name = "textBoxID";
            this.textBoxID.Size = new System.Drawing.Size(180, 20);
            this.textBoxID.TabIndex = 2;
            // 
            // labelUser
            // 
            this.labelUser.AutoSize = true;
            this.labelUser.Location = new System.Drawing.Point(12, 93);
            this.labelUser.Name = "labelUser";
            this.labelUser.Text = "User:";
            // 
            // comboBoxUser
            // 
            this.comboBoxUser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxUser.FormattingEnabled = true;
            this.comboBoxUser.Location = new System.Drawing.Point(110, 90);
            this.comboBoxUser.Name = "comboBoxUser";
            this.comboBoxUser.Size = new System.Drawing.Size(180, 21);
            this.comboBoxUser.TabIndex = 3;
            // 
            // labelAutoConnect
            // 
            this.labelAutoConnect.AutoSize = true;
            this.labelAutoConnect.Location = new System.Drawing.Point(12, 119);
            this.labelAutoConnect.Name = "labelAutoConnect";
            this.labelAutoConnect.Text = "Auto connect:";
            // 
            // checkBoxAutoConnect
            // 
            this.checkBoxAutoConnect.AutoSize = true;
            this.checkBoxAutoConnect.Location = new System.Drawing.Point(110, 119);
            this.checkBoxAutoConnect.Name = "checkBoxAutoConnect";
            this.checkBoxAutoConnect.Size = new System.Drawing.Size(15, 14);
            this.checkBoxAutoConnect.TabIndex = 4;
            this.checkBoxAutoConnect.UseVisualStyleBackColor = true;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(215, 116);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.TabIndex = 7;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // checkBoxListenOnly
            // 
            this.checkBoxListenOnly.AutoSize = true;
            this.checkBoxListenOnly.Location = new System.Drawing.Point(110, 142);
            this.checkBoxListenOnly.Name = "checkBoxListenOnly";
            this.checkBoxListenOnly.TabIndex = 5;
            this.checkBoxListenOnly.Text = "Listen only";
            this.checkBoxListenOnly.UseVisualStyleBackColor = true;
            // 
            // checkBoxNoAutoDisconnect
            // 
            this.checkBoxNoAutoDisconnect.AutoSize = true;
            this.checkBoxNoAutoDisconnect.Location = new System.Drawing.Point(110, 165);
            this.checkBoxNoAutoDisconnect.Name = "checkBoxNoAutoDisconnect";
            this.checkBoxNoAutoDisconnect.TabIndex = 6;
            this.checkBoxNoAutoDisconnect.Text = "No auto disconnect";
            this.checkBoxNoAutoDisconnect.UseVisualStyleBackColor = true;
            // 
            // contextMenuStripTools
            // 
            this.contextMenuStripTools.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemOpenSettingsFolder,
            this.toolStripMenuItemRemoveAllSettings,
            this.deviceRegistrationToolStripMenuItem,
            this.massOperationsToolStripMenuItem});
            this.contextMenuStripTools.Name = "contextMenuStripTools";
            this.contextMenuStripTools.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripTools_Opening);
            // 
            // toolStripMenuItemOpenSettingsFolder
            // 
            this.toolStripMenuItemOpenSettingsFolder.Name = "toolStripMenuItemOpenSettingsFolder";
            this.toolStripMenuItemOpenSettingsFolder.Text = "Open settings folder";
            this.toolStripMenuItemOpenSettingsFolder.Click += new System.EventHandler(this.toolStripMenuItemOpenSettingsFolder_Click);
            // 
            // toolStripMenuItemRemoveAllSettings
            // 
            this.toolStripMenuItemRemoveAllSettings.Name = "toolStripMenuItemRemoveAllSettings";
            this.toolStripMenuItemRemoveAllSettings.Text = "Remove all settings";
            this.toolStripMenuItemRemoveAllSettings.Click += new System.EventHandler(this.toolStripMenuItemRemoveAllSettings_Click);
            // 
            // deviceRegistrationToolStripMenuItem
            // 
            this.deviceRegistrationToolStripMenuItem.Name = "deviceRegistrationToolStripMenuItem";
            this.deviceRegistrationToolStripMenuItem.Text = "Device registration";
            this.deviceRegistrationToolStripMenuItem.Click += new System.EventHandler(this.deviceRegistrationToolStripMenuItem_Click);
            // 
            // massOperationsToolStripMenuItem
            // 
            this.massOperationsToolStripMenuItem.Name = "massOperationsToolStripMenuItem";
            this.massOperationsToolStripMenuItem.Text = "Mass operations";
            this.massOperationsToolStripMenuItem.Click += new System.EventHandler(this.massOperationsToolStripMenuItem_Click);
            // 
            // AccountSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(302, 192);
            this.ContextMenuStrip = this.contextMenuStripTools;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxLogin);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelID);
            this.Controls.Add(this.textBoxID);
            this.Controls.Add(this.labelUser);
            this.Controls.Add(this.comboBoxUser);
            this.Controls.Add(this.labelAutoConnect);
            this.Controls.Add(this.checkBoxAutoConnect);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.checkBoxListenOnly);
            this.Controls.Add(this.checkBoxNoAutoDisconnect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AccountSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Account settings";
            this.Shown += new System.EventHandler(this.AccountSettings_Shown);
            this.contextMenuStripTools.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
