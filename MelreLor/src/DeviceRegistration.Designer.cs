using System.ComponentModel;
using System.Windows.Forms;

namespace MelreLor
{
    partial class DeviceRegistration
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.linkLabelDevice = new System.Windows.Forms.LinkLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.richTextBoxInfo = new System.Windows.Forms.RichTextBox();
            this.buttonAction = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxLabelPath = new System.Windows.Forms.TextBox();
            this.buttonLabelBrowse = new System.Windows.Forms.Button();
            this.openFileDialogBtw = new System.Windows.Forms.OpenFileDialog();
            this.pictureBoxLabel = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.labelDeviceType = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.textBoxProductName = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.textBoxConnectionString = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.linkLabelIMSI = new System.Windows.Forms.LinkLabel();
            this.checkBoxUserSIMCard = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLabel)).BeginInit();
            this.SuspendLayout();
            // 
            // linkLabelDevice
            // 
            this.linkLabelDevice.AutoSize = true;
            this.linkLabelDevice.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabelDevice.LinkArea = new System.Windows.Forms.LinkArea(9, 15);
            this.linkLabelDevice.Location = new System.Drawing.Point(477, 9);
            this.linkLabelDevice.Name = "linkLabelDevice";
            this.linkLabelDevice.Size = new System.Drawing.Size(122, 21);
            this.linkLabelDevice.TabIndex = 0;
            this.linkLabelDevice.TabStop = true;
            this.linkLabelDevice.Text = "เบอร์โทรในเครื่อง?";
            this.linkLabelDevice.UseCompatibleTextRendering = true;
            this.linkLabelDevice.Click += new System.EventHandler(this.linkLabelDevice_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.MaximumSize = new System.Drawing.Size(235, 0);
            this.label1.MinimumSize = new System.Drawing.Size(85, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 26);
            this.label1.TabIndex = 1;
            this.label1.Text = "1. เปิดหน้าจอ ปฎิบัติการ ให้โทรศัพท์";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 313);
            this.label2.MaximumSize = new System.Drawing.Size(280, 0);
            this.label2.MinimumSize = new System.Drawing.Size(85, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(133, 52);
            this.label2.TabIndex = 3;
            this.label2.Text = "7. เสียสละติดต่อ บริษัทฯ เพื่อขอ ผลการ ลงทะเบียน หรือ รอรับป้ายจากโรงงานศูนย์";
            // 
            // richTextBoxInfo
            // 
            this.richTextBoxInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)
            | System.Windows.Forms.AnchorStyles.Bottom)));
            this.richTextBoxInfo.Location = new System.Drawing.Point(300, 36);
            this.richTextBoxInfo.Name = "richTextBoxInfo";
            this.richTextBoxInfo.Size = new System.Drawing.Size(300, 321);
            this.richTextBoxInfo.TabIndex = 6;
            this.richTextBoxInfo.Text = "";
            // 
            // buttonAction
            // 
            this.buttonAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAction.Location = new System.Drawing.Point(476, 313);
            this.buttonAction.Name = "buttonAction";
            this.buttonAction.Size = new System.Drawing.Size(124, 46);
            this.buttonAction.TabIndex = 7;
            this.buttonAction.Text = "4. ลงทะเบียน";
            this.buttonAction.UseVisualStyleBackColor = true;
            this.buttonAction.Click += new System.EventHandler(this.buttonAction_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 47);
            this.label3.MaximumSize = new System.Drawing.Size(280, 0);
            this.label3.MinimumSize = new System.Drawing.Size(85, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(116, 39);
            this.label3.TabIndex = 8;
            this.label3.Text = "2. ฝากโทรออก เบอร์นี้ แล้ว ระบบจะอ่าน เบอร์ นี้อัตโนมัติ";
            // 
            // textBoxLabelPath
            // 
            this.textBoxLabelPath.AccessibleName = "textBox11";
            this.textBoxLabelPath.Location = new System.Drawing.Point(12, 142);
            this.textBoxLabelPath.Name = "textBoxLabelPath";
            this.textBoxLabelPath.ReadOnly = true;
            this.textBoxLabelPath.Size = new System.Drawing.Size(280, 20);
            this.textBoxLabelPath.TabIndex = 14;
            // 
            // buttonLabelBrowse
            // 
            this.buttonLabelBrowse.Location = new System.Drawing.Point(12, 115);
            this.buttonLabelBrowse.Name = "buttonLabelBrowse";
            this.buttonLabelBrowse.Size = new System.Drawing.Size(115, 20);
            this.buttonLabelBrowse.TabIndex = 13;
            this.buttonLabelBrowse.Text = "ค้นหา ไฟล์ ป้าย";
            this.buttonLabelBrowse.UseVisualStyleBackColor = true;
            this.buttonLabelBrowse.Click += new System.EventHandler(this.buttonLabelBrowse_Click);
            // 
            // openFileDialogBtw
            // 
            this.openFileDialogBtw.DefaultExt = "btw";
            this.openFileDialogBtw.Filter = "BTW File (*.btw)|*.btw";
            this.openFileDialogBtw.RestoreDirectory = true;
            this.openFileDialogBtw.Title = "เลือก ไฟล์ ป้ายบันทึก";
            // 
            // pictureBoxLabel
            // 
            this.pictureBoxLabel.Location = new System.Drawing.Point(12, 168);
            this.pictureBoxLabel.Name = "pictureBoxLabel";
            this.pictureBoxLabel.Size = new System.Drawing.Size(280, 142);
            this.pictureBoxLabel.TabIndex = 15;
            this.pictureBoxLabel.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 100);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(83, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "เลือก ไฟล์ ป้าย btw";
            // 
            // labelDeviceType
            // 
            this.labelDeviceType.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelDeviceType.Location = new System.Drawing.Point(307, 360);
            this.labelDeviceType.Name = "labelDeviceType";
            this.labelDeviceType.Size = new System.Drawing.Size(293, 30);
            this.labelDeviceType.TabIndex = 17;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(9, 209);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(246, 13);
            this.label5.TabIndex = 18;
            this.label5.Text = "2. ใส่ ชื่อสินค้า (ตรงกับชื่อ สินค้า ที่กำหนดในไฟล์ ป้าย BTW)";
            // 
            // textBoxProductName
            // 
            this.textBoxProductName.Location = new System.Drawing.Point(12, 226);
            this.textBoxProductName.Name = "textBoxProductName";
            this.textBoxProductName.Size = new System.Drawing.Size(141, 20);
            this.textBoxProductName.TabIndex = 19;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(9, 252);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(141, 13);
            this.label6.TabIndex = 20;
            this.label6.Text = "3. Server Connection: URL";
            // 
            // textBoxConnectionString
            // 
            this.textBoxConnectionString.Location = new System.Drawing.Point(12, 269);
            this.textBoxConnectionString.Name = "textBoxConnectionString";
            this.textBoxConnectionString.Size = new System.Drawing.Size(280, 20);
            this.textBoxConnectionString.TabIndex = 21;
            this.textBoxConnectionString.TextChanged += new System.EventHandler(this.textBoxConnectionString_TextChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(456, 342);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(104, 13);
            this.label7.TabIndex = 22;
            this.label7.Text = "5. พิมพ์ป้ายบันทึก ให้";
            // 
            // linkLabelIMSI
            // 
            this.linkLabelIMSI.AutoSize = true;
            this.linkLabelIMSI.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabelIMSI.Location = new System.Drawing.Point(488, 9);
            this.linkLabelIMSI.Name = "linkLabelIMSI";
            this.linkLabelIMSI.Size = new System.Drawing.Size(111, 21);
            this.linkLabelIMSI.TabIndex = 23;
            this.linkLabelIMSI.TabStop = true;
            this.linkLabelIMSI.Text = "เบอร์ยูเซอร์?";
            this.linkLabelIMSI.Visible = false;
            this.linkLabelIMSI.UseCompatibleTextRendering = true;
            this.linkLabelIMSI.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelIMSI_LinkClicked);
            // 
            // checkBoxUserSIMCard
            // 
            this.checkBoxUserSIMCard.AutoSize = true;
            this.checkBoxUserSIMCard.Location = new System.Drawing.Point(273, 9);
            this.checkBoxUserSIMCard.Name = "checkBoxUserSIMCard";
            this.checkBoxUserSIMCard.Size = new System.Drawing.Size(15, 14);
            this.checkBoxUserSIMCard.TabIndex = 24;
            this.checkBoxUserSIMCard.UseVisualStyleBackColor = true;
            // 
            // DeviceRegistration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(612, 369);
            this.Controls.Add(this.checkBoxUserSIMCard);
            this.Controls.Add(this.linkLabelIMSI);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.textBoxConnectionString);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.textBoxProductName);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.labelDeviceType);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.pictureBoxLabel);
            this.Controls.Add(this.textBoxLabelPath);
            this.Controls.Add(this.buttonLabelBrowse);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonAction);
            this.Controls.Add(this.richTextBoxInfo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.linkLabelDevice);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "DeviceRegistration";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ลงทะเบียน ให้ โทรศัพท์ ของ ยูเซอร์";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DeviceRegistration_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLabel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private LinkLabel linkLabelDevice;
        private Label label1;
        private Label label2;
        private RichTextBox richTextBoxInfo;
        private Button buttonAction;
        private Label label3;
        private TextBox textBoxLabelPath;
        private Button buttonLabelBrowse;
        private OpenFileDialog openFileDialogBtw;
        private PictureBox pictureBoxLabel;
        private Label label4;
        private Label labelDeviceType;
        private Label label5;
        private TextBox textBoxProductName;
        private Label label6;
        private TextBox textBoxConnectionString;
        private Label label7;
        private LinkLabel linkLabelIMSI;
        private CheckBox checkBoxUserSIMCard;
    }
}
