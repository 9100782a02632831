/*
 * Builds one tab for each licence panel the device supplies and shows the adapter's GUID and the
 * state of its licence file. It can also upload a new licence file to the device. LoadDeviceInfo
 * fills the header labels from device.GetLicenseInfo, or from device.ErrorCode when that call
 * fails. It then has every panel refresh and shows the purchase and upload links unless each
 * panel's entry in device.lastLicensedParameters is valid. Panels call back through OnReadLicense,
 * which answers from device.lastLicensedState, and OnQueryLicense, which asks the device for that
 * state while none is cached. An upload runs the SetLicenses operation to its end on the UI thread
 * and then calls LoadDeviceInfo again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;

namespace MelreLor
{
    /// <summary>
    /// Licence form with one tab per licence panel from the device. Refreshing is done by
    /// LoadDeviceInfo.
    /// </summary>
    public class Licensing : Form
    {
        /// <summary>
        /// Assigned once, in the constructor, and read by every handler below; the setter is
        /// private, so the form never switches devices.
        /// </summary>
        public Device device
        {
            get;
            private set;
        }
        /// <summary>
        /// Null until LicensedParameters is first set; each set builds a new dictionary.
        /// </summary>
        SortedDictionary<string, Xml2CSharp.Params> licensedParameters = null;
        TabControl licenseTabControl;
        /// <summary>
        /// Keyed by panel Name; LoadDeviceInfo walks these panels to refresh them and looks up each
        /// name in device.lastLicensedParameters.
        /// </summary>
        Dictionary<string, LicenseParametersPanel> licenseParamPanels = new Dictionary<string, LicenseParametersPanel>();
        /// <summary>
        /// The order matters: InitializeComponent must create panelScroll before
        /// CreateLicenseTabControl adds to it, and device must be set before the device's panels
        /// are read.
        /// </summary>
        public Licensing(Device device)
        {
            this.device = device;
            InitializeComponent();
            CreateLicenseTabControl();
            // Runs after InitializeComponent, so the designer's title is the text that gets
            // translated.
            this.Text = Lang.tr(this.Text);
        }
        /// <summary>
        /// Replaces any earlier set, keyed and sorted by Name. A duplicate Name makes Add throw.
        /// </summary>
        public Xml2CSharp.Params[] LicensedParameters
        {
            set
            {
                this.licensedParameters = new SortedDictionary<string, Xml2CSharp.Params>();
                foreach (Xml2CSharp.Params @params in value)
                {
                    this.licensedParameters.Add(@params.Name, @params);
                }
            }
        }
        private void CreateLicenseTabControl()
        {
            licenseTabControl = new TabControl()
            {
                Dock = DockStyle.Fill
            };
            // Each panel becomes one tab whose caption is the translated panel name, and the panel
            // is moved into that tab.
            LicenseParametersPanel[] parametersPanels = device.LicenseParametersPanels;
            for (int i = 0; i < parametersPanels.Length; i++)
            {
                LicenseParametersPanel parametersPanel = parametersPanels[i];
                TabPage tabPage = new TabPage()
                {
                    Text = Lang.tr(parametersPanel.Name)
                };
                licenseTabControl.TabPages.Add(tabPage);

                parametersPanel.Parent = tabPage;
                // A panel asking whether a parameter is licensed is answered by
                // licenseParamPanel_OnGetLicense.
                parametersPanel.OnReadLicense += new LicenseParametersPanel.OnReadLicenseDelegate(licenseParamPanel_OnGetLicense);
                // parametersPanel is declared inside the loop, so each lambda captures its own
                // panel.
                parametersPanel.OnQueryLicense += (p => licenseParamPanel_OnQueryLicense(parametersPanel, Convert.ToInt32(p)));
                // Panel names must be unique, because a duplicate makes Add throw.
                licenseParamPanels.Add(parametersPanel.Name, parametersPanel);
            }
            // The tab control fills panelScroll, which scrolls beneath the fixed header panel.
            panelScroll.Controls.Add(licenseTabControl);
        }
        public void LoadDeviceInfo()
        {
            // Links and labels are reset first, so a repeated call never keeps text or links from
            // an earlier device state.
            linkLabelAllLicenses.Visible = false;
            labelAdapterGUID.Text = "";
            labelAdapterLicenseFileState.Text = "";
            linkLabelUploadLicenseFile.Visible = false;

            byte[] data = null;
            // The success path reads bytes 0 to 5 and 16 to 23, so data must hold at least 24
            // bytes.
            if (device.GetLicenseInfo(out data))
            {
                // Shows bytes 16 to 23 in reverse, with data[23] printed first as the most
                // significant byte.
                labelAdapterGUID.Text = String.Format("GUID={0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}{7:X2}", data[23], data[22], data[21], data[20], data[19], data[18], data[17], data[16]);

                // The first three bytes must match for a signature. Bytes 3 to 5 are then shown
                // dotted, for example "1.2.3".
                if (data[0x00] == 0x50 && data[0x01] == 0x4C && data[0x02] == 0x53)
                {
                    labelAdapterLicenseFileState.Text = String.Format("{0}: {1}.{2}.{3}", new object[] { Lang.tr("File signature"), data[0x03], data[0x04], data[0x05] });
                }
                else
                {
                    labelAdapterLicenseFileState.Text = Lang.tr("File signature not found");
                    linkLabelUploadLicenseFile.Visible = true;
                }
            }
            else
            {
                // Error codes 3 to 7 set the labels; any other code leaves them blank. Code 7
                // reads data[3..5], so it relies on GetLicenseInfo filling data even when it
                // returns false.
                switch (device.ErrorCode)
                {
                    case 3:
                        linkLabelUploadLicenseFile.Visible = true;
                        labelAdapterLicenseFileState.Text = Lang.tr("File signature not found");
                        break;

                    // The USB provider sets 4 when the licence info or a licence request gets no
                    // reply or an unrecognised result.
                    case 4:
                        labelAdapterGUID.Text = "";
                        labelAdapterLicenseFileState.Text = Lang.tr("File signature exchange procedure error");
                        break;

                    // The USB provider sets 5 when the module answers a licence request with
                    // ENGINE_INVALID_LICENSE_FILE_SERIAL.
                    case 5:
                        labelAdapterGUID.Text = "";
                        labelAdapterLicenseFileState.Text = Lang.tr("The file is made for another module");
                        break;

                    // The USB provider sets 6 for ENGINE_INVALID_LICENSE_FILE_TYPE and
                    // ENGINE_INVALID_LICENSE_FILE_UPDATE_INDEX.
                    case 6:
                        labelAdapterGUID.Text = "";
                        labelAdapterLicenseFileState.Text = Lang.tr("The file has an inappropriate format");
                        break;

                    // The USB provider sets 7 when the module's signature check of its licence
                    // file replies INVALID.
                    case 7:
                        labelAdapterLicenseFileState.Text = String.Format("{0}: {1}.{2}.{3}", new object[] { Lang.tr("File signature"), data[0x03], data[0x04], data[0x05] });
                        linkLabelUploadLicenseFile.Visible = true;
                        break;
                }
            }

            // Panels are refreshed before the validity check below reads lastLicensedParameters.
            foreach(LicenseParametersPanel parametersPanel in licenseParamPanels.Values)
            {
                parametersPanel.LoadDeviceInfo();
            }

            // allValid stays false with no panels or no lastLicensedParameters. Otherwise every
            // panel's entry must be valid, and a panel name missing from lastLicensedParameters
            // makes the indexer throw.
            bool allValid = false;
            if(licenseParamPanels.Count != 0)
            {
                allValid = true;
                foreach (LicenseParametersPanel parametersPanel in licenseParamPanels.Values)
                {
                    if(device.lastLicensedParameters != null)
                    {
                        // Because of &=, a single invalid entry keeps the result false. For
                        // example, panels valid, valid and invalid give true, true, then false.
                        allValid &= device.lastLicensedParameters[parametersPanel.Name].IsValid;
                    }
                    else
                    {
                        allValid = false;
                    }
                }
            }
            // Licences are bought while some are missing; a file is uploaded then too.
            linkLabelAllLicenses.Visible = !allValid;
            linkLabelUploadLicenseFile.Visible = !allValid;
        }

        /// <summary>
        /// Reports not licensed whenever no licensed state is cached.
        /// </summary>
        private void licenseParamPanel_OnGetLicense(Xml2CSharp.Param param, byte licenseIndex, out bool licensed)
        {
            // Setting licensed first gives the out parameter a value on every path.
            licensed = false;
            if (device.lastLicensedState != null)
            {
                byte[] bytes;
                // The result is also stored in param.IsValid, so the panel sees it later; the
                // bytes returned through result are not used.
                param.IsValid = device.lastLicensedState.IsLicensed(title: param.Title, result: out bytes);
                licensed = param.IsValid;
            }
            else
            {
                param.IsValid = false;
            }
        }
        private void licenseParamPanel_OnQueryLicense(LicenseParametersPanel parametersPanel, int paramIndex)
        {
            // Queries the device only when nothing is cached. paramIndex is not read.
            if (device.lastLicensedState == null)
            {
                device.QueryLicensedState();
            }
        }

        private void linkLabelAllLicenses_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Concatenating null with a string yields that string, so kitId ends up as
            // externalDeviceName, or empty if that is null.
            string kitId = null;
            kitId += device.externalDeviceName;
            OpenLicenseInBrowser(kitId);
        }
        private void OpenLicenseInBrowser(string licenseID)
        {
            // A failure to start the browser is shown in a message box instead of being thrown.
            try
            {
                // The address is built from device.lastGeneratedGUID; the licenseID argument is
                // not read.
                string url = "http://license-portal.example/Product/Subscribe?key=" + device.lastGeneratedGUID;
                // Mono opens no address through the shell, so there the system's URL handler is started.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    System.Diagnostics.Process.Start("xdg-open", "\"" + url + "\"");
                else
                    System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void linkLabelUploadLicenseFile_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Clearing FileName keeps the dialog from preselecting the last file chosen.
            openFileDialogLicenseFile.FileName = "";
            if (openFileDialogLicenseFile.ShowDialog() == DialogResult.OK)
            {
                FileInfo info = new FileInfo(openFileDialogLicenseFile.FileName);
                // The file must be exactly 1082 bytes.
                if (info.Length != 1082)
                {
                    MessageBox.Show(Lang.tr("File data not valid"), Lang.ApplicationName);
                }
                else
                {
                    // The reader wraps the stream the dialog opens, and closing the reader also
                    // closes that stream.
                    BinaryReader reader = new BinaryReader(openFileDialogLicenseFile.OpenFile());
                    reader.BaseStream.Seek(0L, SeekOrigin.Begin);
                    // 0x435 = 1077 bytes are read. Three leading zero bytes are added, making a
                    // 1080-byte buffer.
                    byte[] licenseData = reader.ReadBytes(0x435);
                    reader.Close();
                    // For example, the 1077 bytes read land at offsets 3 to 1079 of the new array,
                    // and its first three bytes stay zero. The file's last 5 bytes are never read.
                    byte[] data = new byte[licenseData.Length + 3];
                    Buffer.BlockCopy(licenseData, 0, data, 3, licenseData.Length);

                    // The buffer is staged with the device before the SetLicenses operation
                    // starts, and that operation sends it.
                    device.Set_SetLicenses(null, data);
                    device.BeginOperation(Device.OperationType.SetLicenses);
                    // Blocks the UI thread until the upload ends. LoadDeviceInfo then runs after
                    // both an upload and a size error.
                    device.WaitForEndOfOperation();
                }
                // Cancelling the dialog skips this refresh.
                LoadDeviceInfo();
            }
        }

		/// <summary> 
		/// Освободить все используемые ресурсы.
		/// </summary>
		/// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
		protected override void Dispose(bool disposing)
		{
			// Nothing in this form's InitializeComponent creates components, so it stays null and
			// only the base class disposes anything.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Код, автоматически созданный конструктором форм Windows

		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
            System.Windows.Forms.Panel panel6;
            System.Windows.Forms.Panel panel5;
            System.Windows.Forms.Panel panel4;
            System.Windows.Forms.Panel panel3;
            System.Windows.Forms.Panel panel2;
            this.label1 = new System.Windows.Forms.Label();
            this.labelAdapterLicenseFileState = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.linkLabelUploadLicenseFile = new System.Windows.Forms.LinkLabel();
            this.labelAdapterGUID = new System.Windows.Forms.Label();
            this.panelStatic = new System.Windows.Forms.Panel();
            this.linkLabelAllLicenses = new System.Windows.Forms.LinkLabel();
            this.panelScroll = new System.Windows.Forms.Panel();
            this.openFileDialogLicenseFile = new System.Windows.Forms.OpenFileDialog();
            panel6 = new System.Windows.Forms.Panel();
            panel5 = new System.Windows.Forms.Panel();
            panel4 = new System.Windows.Forms.Panel();
            panel3 = new System.Windows.Forms.Panel();
            panel2 = new System.Windows.Forms.Panel();
            this.panelStatic.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel6
            // 
            panel6.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(226)))), ((int)(((byte)(226)))));
            panel6.Dock = System.Windows.Forms.DockStyle.Top;
            panel6.Location = new System.Drawing.Point(0, 150);
            panel6.Name = "panel6";
            panel6.Size = new System.Drawing.Size(824, 1);
            panel6.TabIndex = 19;
            // 
            // panel5
            // 
            panel5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(226)))), ((int)(((byte)(226)))));
            panel5.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel5.Location = new System.Drawing.Point(0, 251);
            panel5.Name = "panel5";
            panel5.Size = new System.Drawing.Size(824, 1);
            panel5.TabIndex = 18;
            // 
            // panel4
            // 
            panel4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(226)))), ((int)(((byte)(226)))));
            panel4.Dock = System.Windows.Forms.DockStyle.Top;
            panel4.Location = new System.Drawing.Point(0, 30);
            panel4.Name = "panel4";
            panel4.Size = new System.Drawing.Size(824, 1);
            panel4.TabIndex = 17;
            // 
            // panel3
            // 
            panel3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(226)))), ((int)(((byte)(226)))));
            panel3.Dock = System.Windows.Forms.DockStyle.Right;
            panel3.Location = new System.Drawing.Point(823, 30);
            panel3.Name = "panel3";
            panel3.Size = new System.Drawing.Size(1, 221);
            panel3.TabIndex = 16;
            // 
            // panel2
            // 
            panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(226)))), ((int)(((byte)(226)))));
            panel2.Dock = System.Windows.Forms.DockStyle.Left;
            panel2.Location = new System.Drawing.Point(0, 30);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(1, 221);
            panel2.TabIndex = 15;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 42);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "GUID адаптера:";
            // 
            // labelAdapterLicenseFileState
            // 
            this.labelAdapterLicenseFileState.AutoSize = true;
            this.labelAdapterLicenseFileState.Location = new System.Drawing.Point(13, 8);
            this.labelAdapterLicenseFileState.Name = "labelAdapterLicenseFileState";
            this.labelAdapterLicenseFileState.Size = new System.Drawing.Size(123, 13);
            this.labelAdapterLicenseFileState.TabIndex = 1;
            this.labelAdapterLicenseFileState.Text = "Состояние файла лицензии:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 121);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(102, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Уровень - лицензия:";
            // 
            // linkLabelUploadLicenseFile
            // 
            this.linkLabelUploadLicenseFile.AutoSize = true;
            this.linkLabelUploadLicenseFile.Location = new System.Drawing.Point(662, 8);
            this.linkLabelUploadLicenseFile.Name = "linkLabelUploadLicenseFile";
            this.linkLabelUploadLicenseFile.Size = new System.Drawing.Size(93, 13);
            this.linkLabelUploadLicenseFile.TabIndex = 3;
            this.linkLabelUploadLicenseFile.TabStop = true;
            this.linkLabelUploadLicenseFile.Text = "Загрузить файл...";
            this.linkLabelUploadLicenseFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelUploadLicenseFile_LinkClicked);
            // 
            // labelAdapterGUID
            // 
            this.labelAdapterGUID.AutoSize = true;
            this.labelAdapterGUID.Location = new System.Drawing.Point(131, 42);
            this.labelAdapterGUID.Name = "labelAdapterGUID";
            this.labelAdapterGUID.Size = new System.Drawing.Size(10, 13);
            this.labelAdapterGUID.TabIndex = 4;
            this.labelAdapterGUID.Text = " ";
            // 
            // panelStatic
            // 
            this.panelStatic.Controls.Add(this.linkLabelAllLicenses);
            this.panelStatic.Controls.Add(panel3);
            this.panelStatic.Controls.Add(panel2);
            this.panelStatic.Controls.Add(panel4);
            this.panelStatic.Controls.Add(this.labelAdapterGUID);
            this.panelStatic.Controls.Add(this.label1);
            this.panelStatic.Controls.Add(this.label2);
            this.panelStatic.Controls.Add(panel6);
            this.panelStatic.Controls.Add(this.labelAdapterLicenseFileState);
            this.panelStatic.Controls.Add(this.linkLabelUploadLicenseFile);
            this.panelStatic.Controls.Add(panel5);
            this.panelStatic.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelStatic.Location = new System.Drawing.Point(0, 0);
            this.panelStatic.Name = "panelStatic";
            this.panelStatic.Padding = new System.Windows.Forms.Padding(0, 30, 0, 0);
            this.panelStatic.Size = new System.Drawing.Size(824, 252);
            this.panelStatic.TabIndex = 5;
            // 
            // linkLabelAllLicenses
            // 
            this.linkLabelAllLicenses.AutoSize = true;
            this.linkLabelAllLicenses.Location = new System.Drawing.Point(621, 121);
            this.linkLabelAllLicenses.Name = "linkLabelAllLicenses";
            this.linkLabelAllLicenses.Size = new System.Drawing.Size(134, 13);
            this.linkLabelAllLicenses.TabIndex = 20;
            this.linkLabelAllLicenses.TabStop = true;
            this.linkLabelAllLicenses.Text = "Приобрести все лицензии";
            this.linkLabelAllLicenses.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelAllLicenses_LinkClicked);
            // 
            // panelScroll
            // 
            this.panelScroll.AutoScroll = true;
            this.panelScroll.AutoScrollMargin = new System.Drawing.Size(0, 20);
            this.panelScroll.BackColor = System.Drawing.Color.White;
            this.panelScroll.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelScroll.Location = new System.Drawing.Point(0, 252);
            this.panelScroll.Name = "panelScroll";
            this.panelScroll.Size = new System.Drawing.Size(824, 452);
            this.panelScroll.TabIndex = 6;
            // 
            // openFileDialogLicenseFile
            // 
            this.openFileDialogLicenseFile.DefaultExt = "esm";
            this.openFileDialogLicenseFile.Filter = "ESM license file|*.ESM;*.esm";
            // 
            // Licensing
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(824, 704);
            this.Controls.Add(this.panelScroll);
            this.Controls.Add(this.panelStatic);
            this.Name = "Licensing";
            this.Text = "Лицензирование";
            this.panelStatic.ResumeLayout(false);
            this.panelStatic.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelAdapterLicenseFileState;
        private System.Windows.Forms.LinkLabel linkLabelUploadLicenseFile;
        /// <summary>
        /// Left blank by LoadDeviceInfo unless licence info is read; it then shows bytes 16 to 23
        /// as the GUID.
        /// </summary>
        private System.Windows.Forms.Label labelAdapterGUID;
        private System.Windows.Forms.Panel panelStatic;
        private System.Windows.Forms.Panel panelScroll;
        private System.Windows.Forms.OpenFileDialog openFileDialogLicenseFile;
        /// <summary>
        /// Shown by LoadDeviceInfo whenever not every panel's licence is valid, including when
        /// there are no panels.
        /// </summary>
        private System.Windows.Forms.LinkLabel linkLabelAllLicenses;

        /// <summary>
        /// Stays null here, which is why Dispose checks it before disposing.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
	}
}
