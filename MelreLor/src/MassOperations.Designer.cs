namespace MelreLor
{
    partial class MassOperations
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonAddObjects;
        private ListViewNF listViewNFObjects;
        private System.Windows.Forms.ColumnHeader Object;
        private System.Windows.Forms.ColumnHeader Info;
        private System.Windows.Forms.ColumnHeader Progress;
        private System.Windows.Forms.ColumnHeader State;
        private System.Windows.Forms.ColumnHeader UpdateFW;
        private System.Windows.Forms.ColumnHeader Note;
        private System.Windows.Forms.Button buttonStartExecution;
        private System.Windows.Forms.ColumnHeader UpdateSettings;
        private System.Windows.Forms.Timer timerCheckTasks;
        private System.Windows.Forms.ToolTip toolTipObjects;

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
            this.components = new System.ComponentModel.Container();
            this.buttonAddObjects = new System.Windows.Forms.Button();
            this.listViewNFObjects = new MelreLor.ListViewNF();
            this.Object = new System.Windows.Forms.ColumnHeader();
            this.Info = new System.Windows.Forms.ColumnHeader();
            this.Progress = new System.Windows.Forms.ColumnHeader();
            this.State = new System.Windows.Forms.ColumnHeader();
            this.UpdateFW = new System.Windows.Forms.ColumnHeader();
            this.UpdateSettings = new System.Windows.Forms.ColumnHeader();
            this.Note = new System.Windows.Forms.ColumnHeader();
            this.buttonStartExecution = new System.Windows.Forms.Button();
            this.timerCheckTasks = new System.Windows.Forms.Timer(this.components);
            this.toolTipObjects = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // buttonAddObjects
            // 
            this.buttonAddObjects.Location = new System.Drawing.Point(12, 12);
            this.buttonAddObjects.Name = "buttonAddObjects";
            this.buttonAddObjects.Size = new System.Drawing.Size(150, 23);
            this.buttonAddObjects.TabIndex = 0;
            this.buttonAddObjects.Text = "Добавить объекты";
            this.buttonAddObjects.UseVisualStyleBackColor = true;
            this.buttonAddObjects.Click += new System.EventHandler(this.buttonAddObjects_Click);
            // 
            // listViewNFObjects
            // 
            this.listViewNFObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewNFObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Object,
            this.Info,
            this.Progress,
            this.State,
            this.UpdateFW,
            this.UpdateSettings,
            this.Note});
            this.listViewNFObjects.FullRowSelect = true;
            this.listViewNFObjects.Location = new System.Drawing.Point(12, 41);
            this.listViewNFObjects.Name = "listViewNFObjects";
            this.listViewNFObjects.Size = new System.Drawing.Size(760, 380);
            this.listViewNFObjects.TabIndex = 2;
            this.listViewNFObjects.UseCompatibleStateImageBehavior = false;
            this.listViewNFObjects.View = System.Windows.Forms.View.Details;
            // 
            // Object
            // 
            this.Object.Text = "Объект";
            this.Object.Width = 120;
            // 
            // Info
            // 
            this.Info.Text = "Информация";
            this.Info.Width = 180;
            // 
            // Progress
            // 
            this.Progress.Text = "Прогресс";
            this.Progress.Width = 100;
            // 
            // State
            // 
            this.State.Text = "Состояние";
            this.State.Width = 100;
            // 
            // UpdateFW
            // 
            this.UpdateFW.Text = "Прошивка";
            this.UpdateFW.Width = 70;
            // 
            // UpdateSettings
            // 
            this.UpdateSettings.Text = "Настройки";
            this.UpdateSettings.Width = 70;
            // 
            // Note
            // 
            this.Note.Text = "Примечание";
            this.Note.Width = 110;
            // 
            // buttonStartExecution
            // 
            this.buttonStartExecution.Location = new System.Drawing.Point(168, 12);
            this.buttonStartExecution.Name = "buttonStartExecution";
            this.buttonStartExecution.Size = new System.Drawing.Size(150, 23);
            this.buttonStartExecution.TabIndex = 1;
            this.buttonStartExecution.Text = "Запустить";
            this.buttonStartExecution.UseVisualStyleBackColor = true;
            this.buttonStartExecution.Click += new System.EventHandler(this.buttonStartExecution_Click);
            // 
            // timerCheckTasks
            // 
            this.timerCheckTasks.Interval = 1000;
            this.timerCheckTasks.Tick += new System.EventHandler(this.timerCheckTasks_Tick);
            // 
            // MassOperations
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 433);
            this.Controls.Add(this.listViewNFObjects);
            this.Controls.Add(this.buttonStartExecution);
            this.Controls.Add(this.buttonAddObjects);
            this.Name = "MassOperations";
            this.Text = "MassOperations";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MassOperations_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
