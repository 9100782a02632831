namespace MelreLor
{
    partial class CANAnalyzer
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
            this.menuStripMain = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItemShowHideLog = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemMinus = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemExportToCANHacker3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemISOTPDecoder = new System.Windows.Forms.ToolStripMenuItem();
            this.panelTop = new System.Windows.Forms.Panel();
            this.buttonLoadLog = new System.Windows.Forms.Button();
            this.comboBoxFilter = new System.Windows.Forms.ComboBox();
            this.labelX21ProtocolID = new System.Windows.Forms.Label();
            this.textBoxX21ProtocolID = new System.Windows.Forms.TextBox();
            this.labelChangeLength = new System.Windows.Forms.Label();
            this.checkBoxB0 = new System.Windows.Forms.CheckBox();
            this.checkBoxB1 = new System.Windows.Forms.CheckBox();
            this.checkBoxB2 = new System.Windows.Forms.CheckBox();
            this.checkBoxB3 = new System.Windows.Forms.CheckBox();
            this.checkBoxB4 = new System.Windows.Forms.CheckBox();
            this.checkBoxB5 = new System.Windows.Forms.CheckBox();
            this.checkBoxB6 = new System.Windows.Forms.CheckBox();
            this.checkBoxB7 = new System.Windows.Forms.CheckBox();
            this.checkBoxBAll = new System.Windows.Forms.CheckBox();
            this.checkBoxOnlyValueChanges = new System.Windows.Forms.CheckBox();
            this.checkBoxUseRealTime = new System.Windows.Forms.CheckBox();
            this.checkBoxMath = new System.Windows.Forms.CheckBox();
            this.comboBoxMath = new System.Windows.Forms.ComboBox();
            this.buttonComboBoxMathAdd = new System.Windows.Forms.Button();
            this.textBoxFilter = new System.Windows.Forms.TextBox();
            this.tabControlPages = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.richTextBoxResult = new System.Windows.Forms.RichTextBox();
            this.zedGraphControlResult = new ZedGraph.ZedGraphControl();
            this.openFileDialogLog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialogCanHacker3 = new System.Windows.Forms.SaveFileDialog();
            this.saveFileDialogXMLData = new System.Windows.Forms.SaveFileDialog();
            this.menuStripMain.SuspendLayout();
            this.panelTop.SuspendLayout();
            this.tabControlPages.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStripMain
            // 
            this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.toolStripMenuItemShowHideLog, this.toolStripMenuItemMinus, this.toolStripMenuItemExportToCANHacker3, this.toolStripMenuItemISOTPDecoder });
            this.menuStripMain.Location = new System.Drawing.Point(0, 0);
            this.menuStripMain.Name = "menuStripMain";
            this.menuStripMain.Size = new System.Drawing.Size(1100, 24);
            this.menuStripMain.TabIndex = 0;
            // 
            // toolStripMenuItemShowHideLog
            // 
            this.toolStripMenuItemShowHideLog.Name = "toolStripMenuItemShowHideLog";
            this.toolStripMenuItemShowHideLog.Text = "Hide Log";
            this.toolStripMenuItemShowHideLog.Click += new System.EventHandler(this.toolStripMenuItemShowHideLog_Click);
            // 
            // toolStripMenuItemMinus
            // 
            this.toolStripMenuItemMinus.CheckOnClick = true;
            this.toolStripMenuItemMinus.Name = "toolStripMenuItemMinus";
            this.toolStripMenuItemMinus.Text = "Minus";
            this.toolStripMenuItemMinus.Click += new System.EventHandler(this.toolStripMenuItemMinus_Click);
            // 
            // toolStripMenuItemExportToCANHacker3
            // 
            this.toolStripMenuItemExportToCANHacker3.Name = "toolStripMenuItemExportToCANHacker3";
            this.toolStripMenuItemExportToCANHacker3.Text = "Export to CANHacker 3";
            this.toolStripMenuItemExportToCANHacker3.Click += new System.EventHandler(this.toolStripMenuItemExportToCANHacker3_Click);
            // 
            // toolStripMenuItemISOTPDecoder
            // 
            this.toolStripMenuItemISOTPDecoder.Name = "toolStripMenuItemISOTPDecoder";
            this.toolStripMenuItemISOTPDecoder.Text = "ISO-TP decoder";
            this.toolStripMenuItemISOTPDecoder.Click += new System.EventHandler(this.toolStripMenuItemISOTPDecoder_Click);
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.buttonLoadLog);
            this.panelTop.Controls.Add(this.comboBoxFilter);
            this.panelTop.Controls.Add(this.labelX21ProtocolID);
            this.panelTop.Controls.Add(this.textBoxX21ProtocolID);
            this.panelTop.Controls.Add(this.labelChangeLength);
            this.panelTop.Controls.Add(this.checkBoxB0);
            this.panelTop.Controls.Add(this.checkBoxB1);
            this.panelTop.Controls.Add(this.checkBoxB2);
            this.panelTop.Controls.Add(this.checkBoxB3);
            this.panelTop.Controls.Add(this.checkBoxB4);
            this.panelTop.Controls.Add(this.checkBoxB5);
            this.panelTop.Controls.Add(this.checkBoxB6);
            this.panelTop.Controls.Add(this.checkBoxB7);
            this.panelTop.Controls.Add(this.checkBoxBAll);
            this.panelTop.Controls.Add(this.checkBoxOnlyValueChanges);
            this.panelTop.Controls.Add(this.checkBoxUseRealTime);
            this.panelTop.Controls.Add(this.checkBoxMath);
            this.panelTop.Controls.Add(this.comboBoxMath);
            this.panelTop.Controls.Add(this.buttonComboBoxMathAdd);
            this.panelTop.Controls.Add(this.textBoxFilter);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 24);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(1100, 62);
            this.panelTop.TabIndex = 1;
            // 
            // buttonLoadLog
            // 
            this.buttonLoadLog.Location = new System.Drawing.Point(4, 4);
            this.buttonLoadLog.Name = "buttonLoadLog";
            this.buttonLoadLog.Size = new System.Drawing.Size(90, 24);
            this.buttonLoadLog.TabIndex = 1;
            this.buttonLoadLog.Text = "Load log...";
            this.buttonLoadLog.UseVisualStyleBackColor = true;
            this.buttonLoadLog.Click += new System.EventHandler(this.buttonLoadLog_Click);
            // 
            // comboBoxFilter
            // 
            this.comboBoxFilter.Location = new System.Drawing.Point(100, 5);
            this.comboBoxFilter.Name = "comboBoxFilter";
            this.comboBoxFilter.Size = new System.Drawing.Size(330, 21);
            this.comboBoxFilter.TabIndex = 2;
            this.comboBoxFilter.FormattingEnabled = true;
            this.comboBoxFilter.SelectedIndexChanged += new System.EventHandler(this.comboBoxFilter_SelectedIndexChanged);
            this.comboBoxFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxFilter_KeyDown);
            // 
            // labelX21ProtocolID
            // 
            this.labelX21ProtocolID.Location = new System.Drawing.Point(440, 8);
            this.labelX21ProtocolID.Name = "labelX21ProtocolID";
            this.labelX21ProtocolID.Size = new System.Drawing.Size(95, 16);
            this.labelX21ProtocolID.TabIndex = 3;
            this.labelX21ProtocolID.Text = "X21 protocol ID:";
            // 
            // textBoxX21ProtocolID
            // 
            this.textBoxX21ProtocolID.Location = new System.Drawing.Point(538, 5);
            this.textBoxX21ProtocolID.Name = "textBoxX21ProtocolID";
            this.textBoxX21ProtocolID.Size = new System.Drawing.Size(70, 20);
            this.textBoxX21ProtocolID.TabIndex = 4;
            this.textBoxX21ProtocolID.TextChanged += new System.EventHandler(this.textBoxX21ProtocolID_TextChanged);
            // 
            // labelChangeLength
            // 
            this.labelChangeLength.Location = new System.Drawing.Point(620, 8);
            this.labelChangeLength.Name = "labelChangeLength";
            this.labelChangeLength.Size = new System.Drawing.Size(160, 16);
            this.labelChangeLength.TabIndex = 5;
            this.labelChangeLength.Text = "ChangeLength=0";
            // 
            // checkBoxB0
            // 
            this.checkBoxB0.Location = new System.Drawing.Point(4, 34);
            this.checkBoxB0.Name = "checkBoxB0";
            this.checkBoxB0.Size = new System.Drawing.Size(42, 20);
            this.checkBoxB0.TabIndex = 6;
            this.checkBoxB0.Text = "B0";
            this.checkBoxB0.UseVisualStyleBackColor = true;
            this.checkBoxB0.CheckedChanged += new System.EventHandler(this.checkBoxBx_CheckedChanged);
            this.checkBoxB0.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.byteSelector_PreviewKeyDown);
            // 
            // checkBoxB1
            // 
            this.checkBoxB1.Location = new System.Drawing.Point(48, 34);
            this.checkBoxB1.Name = "checkBoxB1";
            this.checkBoxB1.Size = new System.Drawing.Size(42, 20);
            this.checkBoxB1.TabIndex = 7;
            this.checkBoxB1.Text = "B1";
            this.checkBoxB1.UseVisualStyleBackColor = true;
            this.checkBoxB1.CheckedChanged += new System.EventHandler(this.checkBoxBx_CheckedChanged);
            this.checkBoxB1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.byteSelector_PreviewKeyDown);
            // 
            // checkBoxB2
            // 
            this.checkBoxB2.Location = new System.Drawing.Point(92, 34);
            this.checkBoxB2.Name = "checkBoxB2";
            this.checkBoxB2.Size = new System.Drawing.Size(42, 20);
            this.checkBoxB2.TabIndex = 8;
            this.checkBoxB2.Text = "B2";
            this.checkBoxB2.UseVisualStyleBackColor = true;
            this.checkBoxB2.CheckedChanged += new System.EventHandler(this.checkBoxBx_CheckedChanged);
            this.checkBoxB2.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.byteSelector_PreviewKeyDown);
            // 
            // checkBoxB3
            // 
            this.checkBoxB3.Location = new System.Drawing.Point(136, 34);
            this.checkBoxB3.Name = "checkBoxB3";
            this.checkBoxB3.Size = new System.Drawing.Size(42, 20);
            this.checkBoxB3.TabIndex = 9;
            this.checkBoxB3.Text = "B3";
            this.checkBoxB3.UseVisualStyleBackColor = true;
            this.checkBoxB3.CheckedChanged += new System.EventHandler(this.checkBoxBx_CheckedChanged);
            this.checkBoxB3.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.byteSelector_PreviewKeyDown);
            // 
            // checkBoxB4
            // 
            this.checkBoxB4.Location = new System.Drawing.Point(180, 34);
            this.checkBoxB4.Name = "checkBoxB4";
            this.checkBoxB4.Size = new System.Drawing.Size(42, 20);
            this.checkBoxB4.TabIndex = 10;
            this.checkBoxB4.Text = "B4";
            this.checkBoxB4.UseVisualStyleBackColor = true;
            this.checkBoxB4.CheckedChanged += new System.EventHandler(this.checkBoxBx_CheckedChanged);
            this.checkBoxB4.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.byteSelector_PreviewKeyDown);
            // 
            // checkBoxB5
            // 
            this.checkBoxB5.Location = new System.Drawing.Point(224, 34);
            this.checkBoxB5.Name = "checkBoxB5";
            this.checkBoxB5.Size = new System.Drawing.Size(42, 20);
            this.checkBoxB5.TabIndex = 11;
            this.checkBoxB5.Text = "B5";
            this.checkBoxB5.UseVisualStyleBackColor = true;
            this.checkBoxB5.CheckedChanged += new System.EventHandler(this.checkBoxBx_CheckedChanged);
            this.checkBoxB5.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.byteSelector_PreviewKeyDown);
            // 
            // checkBoxB6
            // 
            this.checkBoxB6.Location = new System.Drawing.Point(268, 34);
            this.checkBoxB6.Name = "checkBoxB6";
            this.checkBoxB6.Size = new System.Drawing.Size(42, 20);
            this.checkBoxB6.TabIndex = 12;
            this.checkBoxB6.Text = "B6";
            this.checkBoxB6.UseVisualStyleBackColor = true;
            this.checkBoxB6.CheckedChanged += new System.EventHandler(this.checkBoxBx_CheckedChanged);
            this.checkBoxB6.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.byteSelector_PreviewKeyDown);
            // 
            // checkBoxB7
            // 
            this.checkBoxB7.Location = new System.Drawing.Point(312, 34);
            this.checkBoxB7.Name = "checkBoxB7";
            this.checkBoxB7.Size = new System.Drawing.Size(42, 20);
            this.checkBoxB7.TabIndex = 13;
            this.checkBoxB7.Text = "B7";
            this.checkBoxB7.UseVisualStyleBackColor = true;
            this.checkBoxB7.CheckedChanged += new System.EventHandler(this.checkBoxBx_CheckedChanged);
            this.checkBoxB7.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.byteSelector_PreviewKeyDown);
            // 
            // checkBoxBAll
            // 
            this.checkBoxBAll.Location = new System.Drawing.Point(356, 34);
            this.checkBoxBAll.Name = "checkBoxBAll";
            this.checkBoxBAll.Size = new System.Drawing.Size(42, 20);
            this.checkBoxBAll.TabIndex = 14;
            this.checkBoxBAll.Text = "All";
            this.checkBoxBAll.UseVisualStyleBackColor = true;
            // 
            // checkBoxOnlyValueChanges
            // 
            this.checkBoxOnlyValueChanges.Location = new System.Drawing.Point(402, 34);
            this.checkBoxOnlyValueChanges.Name = "checkBoxOnlyValueChanges";
            this.checkBoxOnlyValueChanges.Size = new System.Drawing.Size(130, 20);
            this.checkBoxOnlyValueChanges.TabIndex = 15;
            this.checkBoxOnlyValueChanges.Text = "Only value changes";
            this.checkBoxOnlyValueChanges.UseVisualStyleBackColor = true;
            this.checkBoxOnlyValueChanges.CheckedChanged += new System.EventHandler(this.checkBoxBx_CheckedChanged);
            // 
            // checkBoxUseRealTime
            // 
            this.checkBoxUseRealTime.Location = new System.Drawing.Point(536, 34);
            this.checkBoxUseRealTime.Name = "checkBoxUseRealTime";
            this.checkBoxUseRealTime.Size = new System.Drawing.Size(80, 20);
            this.checkBoxUseRealTime.TabIndex = 16;
            this.checkBoxUseRealTime.Text = "Real time";
            this.checkBoxUseRealTime.UseVisualStyleBackColor = true;
            // 
            // checkBoxMath
            // 
            this.checkBoxMath.Location = new System.Drawing.Point(620, 34);
            this.checkBoxMath.Name = "checkBoxMath";
            this.checkBoxMath.Size = new System.Drawing.Size(54, 20);
            this.checkBoxMath.TabIndex = 17;
            this.checkBoxMath.Text = "Math";
            this.checkBoxMath.UseVisualStyleBackColor = true;
            // 
            // comboBoxMath
            // 
            this.comboBoxMath.Location = new System.Drawing.Point(676, 33);
            this.comboBoxMath.Name = "comboBoxMath";
            this.comboBoxMath.Size = new System.Drawing.Size(170, 21);
            this.comboBoxMath.TabIndex = 18;
            this.comboBoxMath.FormattingEnabled = true;
            this.comboBoxMath.TextChanged += new System.EventHandler(this.comboBoxMath_TextChanged);
            this.comboBoxMath.Enter += new System.EventHandler(this.comboBoxMath_Enter);
            this.comboBoxMath.Leave += new System.EventHandler(this.comboBoxMath_Leave);
            // 
            // buttonComboBoxMathAdd
            // 
            this.buttonComboBoxMathAdd.Location = new System.Drawing.Point(850, 32);
            this.buttonComboBoxMathAdd.Name = "buttonComboBoxMathAdd";
            this.buttonComboBoxMathAdd.Size = new System.Drawing.Size(28, 23);
            this.buttonComboBoxMathAdd.TabIndex = 19;
            this.buttonComboBoxMathAdd.Text = "+";
            this.buttonComboBoxMathAdd.UseVisualStyleBackColor = true;
            this.buttonComboBoxMathAdd.Click += new System.EventHandler(this.buttonComboBoxMathAdd_Click);
            // 
            // textBoxFilter
            // 
            this.textBoxFilter.Location = new System.Drawing.Point(884, 33);
            this.textBoxFilter.Name = "textBoxFilter";
            this.textBoxFilter.Size = new System.Drawing.Size(210, 20);
            this.textBoxFilter.TabIndex = 20;
            this.textBoxFilter.Enter += new System.EventHandler(this.textBoxFilter_Enter);
            this.textBoxFilter.Leave += new System.EventHandler(this.textBoxFilter_Leave);
            // 
            // tabControlPages
            // 
            this.tabControlPages.Controls.Add(this.tabPage1);
            this.tabControlPages.Controls.Add(this.tabPage2);
            this.tabControlPages.Controls.Add(this.tabPage3);
            this.tabControlPages.Controls.Add(this.tabPage4);
            this.tabControlPages.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControlPages.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
            this.tabControlPages.ItemSize = new System.Drawing.Size(90, 20);
            this.tabControlPages.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.tabControlPages.Location = new System.Drawing.Point(0, 86);
            this.tabControlPages.Name = "tabControlPages";
            this.tabControlPages.SelectedIndex = 0;
            this.tabControlPages.Size = new System.Drawing.Size(1100, 24);
            this.tabControlPages.TabIndex = 30;
            this.tabControlPages.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.tabControlPages_DrawItem);
            this.tabControlPages.SelectedIndexChanged += new System.EventHandler(this.tabControlPages_SelectedIndexChanged);
            this.tabControlPages.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tabControlPages_MouseDown);
            this.tabControlPages.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tabControlPages_MouseUp);
            // 
            // tabPage1
            // 
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Text = "Log 1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Text = "Log 2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Text = "Log 3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // tabPage4
            // 
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Text = "Log 4";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // richTextBoxResult
            // 
            this.richTextBoxResult.Dock = System.Windows.Forms.DockStyle.Left;
            this.richTextBoxResult.Font = new System.Drawing.Font("Courier New", 9F);
            this.richTextBoxResult.Location = new System.Drawing.Point(0, 110);
            this.richTextBoxResult.Name = "richTextBoxResult";
            this.richTextBoxResult.Size = new System.Drawing.Size(430, 590);
            this.richTextBoxResult.TabIndex = 31;
            this.richTextBoxResult.WordWrap = false;
            // 
            // zedGraphControlResult
            // 
            this.zedGraphControlResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zedGraphControlResult.Location = new System.Drawing.Point(430, 110);
            this.zedGraphControlResult.Name = "zedGraphControlResult";
            this.zedGraphControlResult.Size = new System.Drawing.Size(670, 590);
            this.zedGraphControlResult.TabIndex = 32;
            // 
            // openFileDialogLog
            // 
            this.openFileDialogLog.Filter = "CAN logs (*.xmldata;*.can;*.log)|*.xmldata;*.can;*.log|All files (*.*)|*.*";
            this.openFileDialogLog.Title = "Open log";
            // 
            // saveFileDialogCanHacker3
            // 
            this.saveFileDialogCanHacker3.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            this.saveFileDialogCanHacker3.Title = "Export to CANHacker 3";
            // 
            // saveFileDialogXMLData
            // 
            this.saveFileDialogXMLData.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            this.saveFileDialogXMLData.Title = "ISO-TP decoder";
            // 
            // CANAnalyzer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1100, 700);
            this.Controls.Add(this.zedGraphControlResult);
            this.Controls.Add(this.richTextBoxResult);
            this.Controls.Add(this.tabControlPages);
            this.Controls.Add(this.panelTop);
            this.Controls.Add(this.menuStripMain);
            this.MainMenuStrip = this.menuStripMain;
            this.Name = "CANAnalyzer";
            this.Text = "CAN Analyzer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CANAnalyzer_FormClosing);
            this.menuStripMain.ResumeLayout(false);
            this.menuStripMain.PerformLayout();
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.tabControlPages.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStripMain;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemShowHideLog;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemMinus;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemExportToCANHacker3;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemISOTPDecoder;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.Button buttonLoadLog;
        private System.Windows.Forms.ComboBox comboBoxFilter;
        private System.Windows.Forms.Label labelX21ProtocolID;
        private System.Windows.Forms.TextBox textBoxX21ProtocolID;
        private System.Windows.Forms.Label labelChangeLength;
        private System.Windows.Forms.CheckBox checkBoxB0;
        private System.Windows.Forms.CheckBox checkBoxB1;
        private System.Windows.Forms.CheckBox checkBoxB2;
        private System.Windows.Forms.CheckBox checkBoxB3;
        private System.Windows.Forms.CheckBox checkBoxB4;
        private System.Windows.Forms.CheckBox checkBoxB5;
        private System.Windows.Forms.CheckBox checkBoxB6;
        private System.Windows.Forms.CheckBox checkBoxB7;
        private System.Windows.Forms.CheckBox checkBoxBAll;
        private System.Windows.Forms.CheckBox checkBoxOnlyValueChanges;
        private System.Windows.Forms.CheckBox checkBoxUseRealTime;
        private System.Windows.Forms.CheckBox checkBoxMath;
        private System.Windows.Forms.ComboBox comboBoxMath;
        private System.Windows.Forms.Button buttonComboBoxMathAdd;
        private System.Windows.Forms.TextBox textBoxFilter;
        private System.Windows.Forms.TabControl tabControlPages;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.RichTextBox richTextBoxResult;
        private ZedGraph.ZedGraphControl zedGraphControlResult;
        private System.Windows.Forms.OpenFileDialog openFileDialogLog;
        private System.Windows.Forms.SaveFileDialog saveFileDialogCanHacker3;
        private System.Windows.Forms.SaveFileDialog saveFileDialogXMLData;
    }
}
