namespace MelreLor
{
    partial class FormMain
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.toolStripDeviceSelector = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonProviderSettings = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripDropDownButtonObject = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripMenuItemObjectName = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCANAnalyzer = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonStartConnection = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabelConnectionState = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tabControlExtraDevices = new TradeWright.UI.Forms.TabControlExtra();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.panelBreadcrumbs = new System.Windows.Forms.FlowLayoutPanel();
            this.linkLabelAll = new System.Windows.Forms.LinkLabel();
            this.labelToManuf = new System.Windows.Forms.Label();
            this.linkLabelManuf = new System.Windows.Forms.LinkLabel();
            this.labelToModel = new System.Windows.Forms.Label();
            this.linkLabelModel = new System.Windows.Forms.LinkLabel();
            this.labelToModif = new System.Windows.Forms.Label();
            this.linkLabelModif = new System.Windows.Forms.LinkLabel();
            this.panelSelector = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.listViewManuf = new System.Windows.Forms.ListView();
            this.columnHeaderManuf = new System.Windows.Forms.ColumnHeader();
            this.listViewModel = new System.Windows.Forms.ListView();
            this.columnHeaderModel = new System.Windows.Forms.ColumnHeader();
            this.listViewModif = new System.Windows.Forms.ListView();
            this.columnHeaderModif = new System.Windows.Forms.ColumnHeader();
            this.panelWork = new System.Windows.Forms.Panel();
            this.panelSettings = new System.Windows.Forms.Panel();
            this.labelPanelSettings = new System.Windows.Forms.Label();
            this.buttonApplyAll = new System.Windows.Forms.Button();
            this.linkLabelService = new System.Windows.Forms.LinkLabel();
            this.statusStripTask = new System.Windows.Forms.StatusStrip();
            this.toolStripProgressBarTask = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusLabelTask = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelSeparator = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelDeviceOnlineInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.contextMenuStripTask = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemCancelTask = new System.Windows.Forms.ToolStripMenuItem();
            this.timerDeviceEvents = new System.Windows.Forms.Timer(this.components);
            this.timerTaskProgress = new System.Windows.Forms.Timer(this.components);
            this.timerHideTaskProgress = new System.Windows.Forms.Timer(this.components);
            this.toolStripDeviceSelector.SuspendLayout();
            this.tabControlExtraDevices.SuspendLayout();
            this.panelBreadcrumbs.SuspendLayout();
            this.panelSelector.SuspendLayout();
            this.panelWork.SuspendLayout();
            this.statusStripTask.SuspendLayout();
            this.contextMenuStripTask.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripDeviceSelector
            // 
            this.toolStripDeviceSelector.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonProviderSettings,
            this.toolStripSeparator1,
            this.toolStripDropDownButtonObject,
            this.toolStripSeparator2,
            this.toolStripButtonStartConnection,
            this.toolStripLabelConnectionState,
            this.toolStripSeparator3});
            this.toolStripDeviceSelector.Location = new System.Drawing.Point(0, 0);
            this.toolStripDeviceSelector.Name = "toolStripDeviceSelector";
            this.toolStripDeviceSelector.Size = new System.Drawing.Size(784, 25);
            this.toolStripDeviceSelector.TabIndex = 0;
            // 
            // toolStripButtonProviderSettings
            // 
            this.toolStripButtonProviderSettings.Name = "toolStripButtonProviderSettings";
            this.toolStripButtonProviderSettings.Text = "Account";
            this.toolStripButtonProviderSettings.Click += new System.EventHandler(this.toolStripButtonProviderSettings_Click);
            // 
            // toolStripDropDownButtonObject
            // 
            this.toolStripDropDownButtonObject.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemObjectName,
            this.toolStripMenuItemCANAnalyzer});
            this.toolStripDropDownButtonObject.Name = "toolStripDropDownButtonObject";
            this.toolStripDropDownButtonObject.Text = "Object";
            // 
            // toolStripMenuItemObjectName
            // 
            this.toolStripMenuItemObjectName.Enabled = false;
            this.toolStripMenuItemObjectName.Name = "toolStripMenuItemObjectName";
            this.toolStripMenuItemObjectName.Text = "-";
            // 
            // toolStripMenuItemCANAnalyzer
            // 
            this.toolStripMenuItemCANAnalyzer.Name = "toolStripMenuItemCANAnalyzer";
            this.toolStripMenuItemCANAnalyzer.Text = "CAN analyzer";
            this.toolStripMenuItemCANAnalyzer.Click += new System.EventHandler(this.toolStripMenuItemCANAnalyzer_Click);
            // 
            // toolStripButtonStartConnection
            // 
            this.toolStripButtonStartConnection.CheckOnClick = true;
            this.toolStripButtonStartConnection.Name = "toolStripButtonStartConnection";
            this.toolStripButtonStartConnection.Text = "Connect";
            this.toolStripButtonStartConnection.Click += new System.EventHandler(this.toolStripButtonStartConnection_Click);
            // 
            // toolStripLabelConnectionState
            // 
            this.toolStripLabelConnectionState.Name = "toolStripLabelConnectionState";
            this.toolStripLabelConnectionState.Text = "";
            // 
            // tabControlExtraDevices
            // 
            this.tabControlExtraDevices.Controls.Add(this.tabPage1);
            this.tabControlExtraDevices.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControlExtraDevices.Name = "tabControlExtraDevices";
            this.tabControlExtraDevices.SelectedIndex = 0;
            this.tabControlExtraDevices.Size = new System.Drawing.Size(784, 26);
            this.tabControlExtraDevices.TabIndex = 1;
            this.tabControlExtraDevices.SelectedIndexChanged += new System.EventHandler(this.tabControlExtraDevices_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Text = "-";
            // 
            // panelBreadcrumbs
            // 
            this.panelBreadcrumbs.AutoSize = true;
            this.panelBreadcrumbs.Controls.Add(this.linkLabelAll);
            this.panelBreadcrumbs.Controls.Add(this.labelToManuf);
            this.panelBreadcrumbs.Controls.Add(this.linkLabelManuf);
            this.panelBreadcrumbs.Controls.Add(this.labelToModel);
            this.panelBreadcrumbs.Controls.Add(this.linkLabelModel);
            this.panelBreadcrumbs.Controls.Add(this.labelToModif);
            this.panelBreadcrumbs.Controls.Add(this.linkLabelModif);
            this.panelBreadcrumbs.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelBreadcrumbs.Name = "panelBreadcrumbs";
            this.panelBreadcrumbs.Padding = new System.Windows.Forms.Padding(4);
            this.panelBreadcrumbs.TabIndex = 2;
            // 
            // linkLabelAll
            // 
            this.linkLabelAll.AutoSize = true;
            this.linkLabelAll.Name = "linkLabelAll";
            this.linkLabelAll.Text = "All";
            this.linkLabelAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelAll_LinkClicked);
            // 
            // labelToManuf
            // 
            this.labelToManuf.AutoSize = true;
            this.labelToManuf.Name = "labelToManuf";
            this.labelToManuf.Text = ">";
            // 
            // linkLabelManuf
            // 
            this.linkLabelManuf.AutoSize = true;
            this.linkLabelManuf.Name = "linkLabelManuf";
            this.linkLabelManuf.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelManuf_LinkClicked);
            // 
            // labelToModel
            // 
            this.labelToModel.AutoSize = true;
            this.labelToModel.Name = "labelToModel";
            this.labelToModel.Text = ">";
            // 
            // linkLabelModel
            // 
            this.linkLabelModel.AutoSize = true;
            this.linkLabelModel.Name = "linkLabelModel";
            this.linkLabelModel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelModel_LinkClicked);
            // 
            // labelToModif
            // 
            this.labelToModif.AutoSize = true;
            this.labelToModif.Name = "labelToModif";
            this.labelToModif.Text = ">";
            // 
            // linkLabelModif
            // 
            this.linkLabelModif.AutoSize = true;
            this.linkLabelModif.Name = "linkLabelModif";
            // 
            // panelSelector
            // 
            this.panelSelector.Controls.Add(this.listViewModif);
            this.panelSelector.Controls.Add(this.listViewModel);
            this.panelSelector.Controls.Add(this.listViewManuf);
            this.panelSelector.Controls.Add(this.label3);
            this.panelSelector.Controls.Add(this.label2);
            this.panelSelector.Controls.Add(this.label1);
            this.panelSelector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSelector.Location = new System.Drawing.Point(0, 75);
            this.panelSelector.Size = new System.Drawing.Size(784, 423);
            this.panelSelector.Name = "panelSelector";
            this.panelSelector.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 6);
            this.label1.Name = "label1";
            this.label1.Text = "Manufacturer";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(268, 6);
            this.label2.Name = "label2";
            this.label2.Text = "Model";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(528, 6);
            this.label3.Name = "label3";
            this.label3.Text = "Modification";
            // 
            // listViewManuf
            // 
            this.listViewManuf.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.listViewManuf.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderManuf});
            this.listViewManuf.FullRowSelect = true;
            this.listViewManuf.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewManuf.HideSelection = false;
            this.listViewManuf.Location = new System.Drawing.Point(8, 26);
            this.listViewManuf.MultiSelect = false;
            this.listViewManuf.Name = "listViewManuf";
            this.listViewManuf.Size = new System.Drawing.Size(250, 380);
            this.listViewManuf.TabIndex = 0;
            this.listViewManuf.View = System.Windows.Forms.View.Details;
            this.listViewManuf.ItemActivate += new System.EventHandler(this.listViewManuf_ItemActivate);
            // 
            // columnHeaderManuf
            // 
            this.columnHeaderManuf.Width = 228;
            // 
            // listViewModel
            // 
            this.listViewModel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.listViewModel.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderModel});
            this.listViewModel.FullRowSelect = true;
            this.listViewModel.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewModel.HideSelection = false;
            this.listViewModel.Location = new System.Drawing.Point(268, 26);
            this.listViewModel.MultiSelect = false;
            this.listViewModel.Name = "listViewModel";
            this.listViewModel.Size = new System.Drawing.Size(250, 380);
            this.listViewModel.TabIndex = 1;
            this.listViewModel.View = System.Windows.Forms.View.Details;
            this.listViewModel.ItemActivate += new System.EventHandler(this.listViewModel_ItemActivate);
            // 
            // columnHeaderModel
            // 
            this.columnHeaderModel.Width = 228;
            // 
            // listViewModif
            // 
            this.listViewModif.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewModif.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderModif});
            this.listViewModif.FullRowSelect = true;
            this.listViewModif.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewModif.HideSelection = false;
            this.listViewModif.Location = new System.Drawing.Point(528, 26);
            this.listViewModif.MultiSelect = false;
            this.listViewModif.Name = "listViewModif";
            this.listViewModif.Size = new System.Drawing.Size(248, 380);
            this.listViewModif.TabIndex = 2;
            this.listViewModif.View = System.Windows.Forms.View.Details;
            this.listViewModif.ItemActivate += new System.EventHandler(this.listViewModif_ItemActivate);
            // 
            // columnHeaderModif
            // 
            this.columnHeaderModif.Width = 226;
            // 
            // panelWork
            // 
            this.panelWork.Controls.Add(this.panelSettings);
            this.panelWork.Controls.Add(this.labelPanelSettings);
            this.panelWork.Controls.Add(this.buttonApplyAll);
            this.panelWork.Controls.Add(this.linkLabelService);
            this.panelWork.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelWork.Location = new System.Drawing.Point(0, 75);
            this.panelWork.Size = new System.Drawing.Size(784, 423);
            this.panelWork.Name = "panelWork";
            this.panelWork.TabIndex = 4;
            this.panelWork.Visible = false;
            // 
            // labelPanelSettings
            // 
            this.labelPanelSettings.AutoSize = true;
            this.labelPanelSettings.Location = new System.Drawing.Point(8, 6);
            this.labelPanelSettings.Name = "labelPanelSettings";
            this.labelPanelSettings.Text = "Settings";
            // 
            // panelSettings
            // 
            this.panelSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panelSettings.AutoScroll = true;
            this.panelSettings.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelSettings.Location = new System.Drawing.Point(8, 26);
            this.panelSettings.Name = "panelSettings";
            this.panelSettings.Size = new System.Drawing.Size(768, 340);
            this.panelSettings.TabIndex = 0;
            // 
            // buttonApplyAll
            // 
            this.buttonApplyAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonApplyAll.Location = new System.Drawing.Point(656, 374);
            this.buttonApplyAll.Name = "buttonApplyAll";
            this.buttonApplyAll.Size = new System.Drawing.Size(120, 28);
            this.buttonApplyAll.TabIndex = 1;
            this.buttonApplyAll.Text = "Apply";
            this.buttonApplyAll.Click += new System.EventHandler(this.buttonApplyAll_Click);
            // 
            // linkLabelService
            // 
            this.linkLabelService.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkLabelService.AutoSize = true;
            this.linkLabelService.Location = new System.Drawing.Point(8, 380);
            this.linkLabelService.Name = "linkLabelService";
            this.linkLabelService.Text = "Service";
            this.linkLabelService.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelService_LinkClicked);
            // 
            // statusStripTask
            // 
            this.statusStripTask.ContextMenuStrip = this.contextMenuStripTask;
            this.statusStripTask.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripProgressBarTask,
            this.toolStripStatusLabelTask,
            this.toolStripStatusLabelSeparator,
            this.toolStripStatusLabelDeviceOnlineInfo});
            this.statusStripTask.Name = "statusStripTask";
            this.statusStripTask.TabIndex = 5;
            this.statusStripTask.Visible = false;
            // 
            // toolStripProgressBarTask
            // 
            this.toolStripProgressBarTask.Name = "toolStripProgressBarTask";
            this.toolStripProgressBarTask.Size = new System.Drawing.Size(150, 16);
            // 
            // toolStripStatusLabelTask
            // 
            this.toolStripStatusLabelTask.Name = "toolStripStatusLabelTask";
            // 
            // toolStripStatusLabelSeparator
            // 
            this.toolStripStatusLabelSeparator.Name = "toolStripStatusLabelSeparator";
            this.toolStripStatusLabelSeparator.Spring = true;
            // 
            // toolStripStatusLabelDeviceOnlineInfo
            // 
            this.toolStripStatusLabelDeviceOnlineInfo.Name = "toolStripStatusLabelDeviceOnlineInfo";
            // 
            // contextMenuStripTask
            // 
            this.contextMenuStripTask.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemCancelTask});
            this.contextMenuStripTask.Name = "contextMenuStripTask";
            // 
            // toolStripMenuItemCancelTask
            // 
            this.toolStripMenuItemCancelTask.Name = "toolStripMenuItemCancelTask";
            this.toolStripMenuItemCancelTask.Text = "Cancel task";
            this.toolStripMenuItemCancelTask.Click += new System.EventHandler(this.toolStripMenuItemCancelTask_Click);
            // 
            // timerDeviceEvents
            // 
            this.timerDeviceEvents.Interval = 50;
            this.timerDeviceEvents.Tick += new System.EventHandler(this.timerDeviceEvents_Tick);
            // 
            // timerTaskProgress
            // 
            this.timerTaskProgress.Interval = 100;
            this.timerTaskProgress.Tick += new System.EventHandler(this.timerTaskProgress_Tick);
            // 
            // timerHideTaskProgress
            // 
            this.timerHideTaskProgress.Interval = 2000;
            this.timerHideTaskProgress.Tick += new System.EventHandler(this.timerHideTaskProgress_Tick);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 520);
            this.Controls.Add(this.panelWork);
            this.Controls.Add(this.panelSelector);
            this.Controls.Add(this.panelBreadcrumbs);
            this.Controls.Add(this.tabControlExtraDevices);
            this.Controls.Add(this.statusStripTask);
            this.Controls.Add(this.toolStripDeviceSelector);
            this.Name = "FormMain";
            this.Text = "MelreLor";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.toolStripDeviceSelector.ResumeLayout(false);
            this.toolStripDeviceSelector.PerformLayout();
            this.tabControlExtraDevices.ResumeLayout(false);
            this.panelBreadcrumbs.ResumeLayout(false);
            this.panelBreadcrumbs.PerformLayout();
            this.panelSelector.ResumeLayout(false);
            this.panelSelector.PerformLayout();
            this.panelWork.ResumeLayout(false);
            this.panelWork.PerformLayout();
            this.statusStripTask.ResumeLayout(false);
            this.statusStripTask.PerformLayout();
            this.contextMenuStripTask.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemCANAnalyzer;
    }
}
