namespace MotorLoader2_online
{
    partial class FAQ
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FAQ));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.faq6 = new System.Windows.Forms.Label();
            this.faq5 = new System.Windows.Forms.Label();
            this.faq4 = new System.Windows.Forms.Label();
            this.faq3 = new System.Windows.Forms.Label();
            this.faq2 = new System.Windows.Forms.Label();
            this.faq1 = new System.Windows.Forms.Label();
            this.faq_header = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.connect_view = new System.Windows.Forms.Label();
            this.con_header = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.que_text = new System.Windows.Forms.RichTextBox();
            this.btn_send = new System.Windows.Forms.Button();
            this.panel_message = new System.Windows.Forms.Panel();
            this.fileSystemWatcher1 = new System.IO.FileSystemWatcher();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.AutoScroll = true;
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.splitContainer1.Panel1.Controls.Add(this.faq6);
            this.splitContainer1.Panel1.Controls.Add(this.faq5);
            this.splitContainer1.Panel1.Controls.Add(this.faq4);
            this.splitContainer1.Panel1.Controls.Add(this.faq3);
            this.splitContainer1.Panel1.Controls.Add(this.faq2);
            this.splitContainer1.Panel1.Controls.Add(this.faq1);
            this.splitContainer1.Panel1.Controls.Add(this.faq_header);
            this.splitContainer1.Panel1.Controls.Add(this.label1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.AutoScroll = true;
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.splitContainer1.Panel2.Controls.Add(this.connect_view);
            this.splitContainer1.Panel2.Controls.Add(this.con_header);
            this.splitContainer1.Panel2.Controls.Add(this.label2);
            this.splitContainer1.Panel2.Controls.Add(this.tableLayoutPanel1);
            this.splitContainer1.Panel2.Controls.Add(this.panel_message);
            this.splitContainer1.Panel2.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.splitContainer1.Size = new System.Drawing.Size(945, 588);
            this.splitContainer1.SplitterDistance = 327;
            this.splitContainer1.TabIndex = 0;
            // 
            // faq6
            // 
            this.faq6.Cursor = System.Windows.Forms.Cursors.Hand;
            this.faq6.Dock = System.Windows.Forms.DockStyle.Top;
            this.faq6.Font = new System.Drawing.Font("Montserrat", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.faq6.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.faq6.Location = new System.Drawing.Point(0, 490);
            this.faq6.Name = "faq6";
            this.faq6.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.faq6.Size = new System.Drawing.Size(327, 90);
            this.faq6.TabIndex = 9;
            this.faq6.Tag = "5";
            this.faq6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.faq6.Click += new System.EventHandler(this.faq1_Click);
            this.faq6.MouseLeave += new System.EventHandler(this.faq1_MouseLeave);
            this.faq6.MouseMove += new System.Windows.Forms.MouseEventHandler(this.faq1_MouseMove);
            // 
            // faq5
            // 
            this.faq5.Cursor = System.Windows.Forms.Cursors.Hand;
            this.faq5.Dock = System.Windows.Forms.DockStyle.Top;
            this.faq5.Font = new System.Drawing.Font("Montserrat", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.faq5.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.faq5.Location = new System.Drawing.Point(0, 400);
            this.faq5.Name = "faq5";
            this.faq5.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.faq5.Size = new System.Drawing.Size(327, 90);
            this.faq5.TabIndex = 12;
            this.faq5.Tag = "4";
            this.faq5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.faq5.Click += new System.EventHandler(this.faq1_Click);
            this.faq5.MouseLeave += new System.EventHandler(this.faq1_MouseLeave);
            this.faq5.MouseMove += new System.Windows.Forms.MouseEventHandler(this.faq1_MouseMove);
            // 
            // faq4
            // 
            this.faq4.Cursor = System.Windows.Forms.Cursors.Hand;
            this.faq4.Dock = System.Windows.Forms.DockStyle.Top;
            this.faq4.Font = new System.Drawing.Font("Montserrat", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.faq4.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.faq4.Location = new System.Drawing.Point(0, 310);
            this.faq4.Name = "faq4";
            this.faq4.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.faq4.Size = new System.Drawing.Size(327, 90);
            this.faq4.TabIndex = 11;
            this.faq4.Tag = "3";
            this.faq4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.faq4.Click += new System.EventHandler(this.faq1_Click);
            this.faq4.MouseLeave += new System.EventHandler(this.faq1_MouseLeave);
            this.faq4.MouseMove += new System.Windows.Forms.MouseEventHandler(this.faq1_MouseMove);
            // 
            // faq3
            // 
            this.faq3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.faq3.Dock = System.Windows.Forms.DockStyle.Top;
            this.faq3.Font = new System.Drawing.Font("Montserrat", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.faq3.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.faq3.Location = new System.Drawing.Point(0, 220);
            this.faq3.Name = "faq3";
            this.faq3.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.faq3.Size = new System.Drawing.Size(327, 90);
            this.faq3.TabIndex = 10;
            this.faq3.Tag = "2";
            this.faq3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.faq3.Click += new System.EventHandler(this.faq1_Click);
            this.faq3.MouseLeave += new System.EventHandler(this.faq1_MouseLeave);
            this.faq3.MouseMove += new System.Windows.Forms.MouseEventHandler(this.faq1_MouseMove);
            // 
            // faq2
            // 
            this.faq2.AccessibleDescription = "";
            this.faq2.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.faq2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.faq2.Dock = System.Windows.Forms.DockStyle.Top;
            this.faq2.Font = new System.Drawing.Font("Montserrat", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.faq2.Location = new System.Drawing.Point(0, 130);
            this.faq2.Name = "faq2";
            this.faq2.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.faq2.Size = new System.Drawing.Size(327, 90);
            this.faq2.TabIndex = 8;
            this.faq2.Tag = "1";
            this.faq2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.faq2.Click += new System.EventHandler(this.faq1_Click);
            this.faq2.MouseLeave += new System.EventHandler(this.faq1_MouseLeave);
            this.faq2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.faq1_MouseMove);
            // 
            // faq1
            // 
            this.faq1.AccessibleDescription = "";
            this.faq1.BackColor = System.Drawing.Color.Transparent;
            this.faq1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.faq1.Dock = System.Windows.Forms.DockStyle.Top;
            this.faq1.Font = new System.Drawing.Font("Montserrat", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.faq1.Location = new System.Drawing.Point(0, 40);
            this.faq1.Name = "faq1";
            this.faq1.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.faq1.Size = new System.Drawing.Size(327, 90);
            this.faq1.TabIndex = 7;
            this.faq1.Tag = "0";
            this.faq1.Text = " Не удалось загрузить частые вопросы.";
            this.faq1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.faq1.Click += new System.EventHandler(this.faq1_Click);
            this.faq1.MouseLeave += new System.EventHandler(this.faq1_MouseLeave);
            this.faq1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.faq1_MouseMove);
            // 
            // faq_header
            // 
            this.faq_header.AccessibleDescription = "";
            this.faq_header.BackColor = System.Drawing.Color.Transparent;
            this.faq_header.Cursor = System.Windows.Forms.Cursors.Hand;
            this.faq_header.Dock = System.Windows.Forms.DockStyle.Top;
            this.faq_header.Font = new System.Drawing.Font("Montserrat Medium", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.faq_header.Location = new System.Drawing.Point(0, 0);
            this.faq_header.Name = "faq_header";
            this.faq_header.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.faq_header.Size = new System.Drawing.Size(327, 40);
            this.faq_header.TabIndex = 1;
            this.faq_header.Tag = "0";
            this.faq_header.Text = "Частые вопросы";
            this.faq_header.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.faq_header.MouseLeave += new System.EventHandler(this.faq1_MouseLeave);
            this.faq_header.MouseMove += new System.Windows.Forms.MouseEventHandler(this.faq1_MouseMove);
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("Arial", 14F);
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.MaximumSize = new System.Drawing.Size(300, 0);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.label1.Size = new System.Drawing.Size(300, 0);
            this.label1.TabIndex = 0;
            this.label1.Text = "Частые вопросы";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // connect_view
            // 
            this.connect_view.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.connect_view.AutoSize = true;
            this.connect_view.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.connect_view.ForeColor = System.Drawing.Color.LimeGreen;
            this.connect_view.ImageAlign = System.Drawing.ContentAlignment.TopRight;
            this.connect_view.Location = new System.Drawing.Point(582, 9);
            this.connect_view.Name = "connect_view";
            this.connect_view.Size = new System.Drawing.Size(18, 24);
            this.connect_view.TabIndex = 13;
            this.connect_view.Text = "•";
            // 
            // con_header
            // 
            this.con_header.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.con_header.AutoSize = true;
            this.con_header.Font = new System.Drawing.Font("Montserrat", 8.999999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.con_header.Location = new System.Drawing.Point(529, 14);
            this.con_header.Name = "con_header";
            this.con_header.Size = new System.Drawing.Size(57, 16);
            this.con_header.TabIndex = 12;
            this.con_header.Text = "Онлайн";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Montserrat", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.Location = new System.Drawing.Point(15, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(156, 22);
            this.label2.TabIndex = 11;
            this.label2.Text = "Контакт-Линия";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 114F));
            this.tableLayoutPanel1.Controls.Add(this.que_text, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btn_send, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 504);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(614, 84);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // que_text
            // 
            this.que_text.AcceptsTab = true;
            this.que_text.AutoWordSelection = true;
            this.que_text.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.que_text.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.que_text.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.que_text.Font = new System.Drawing.Font("Montserrat", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.que_text.Location = new System.Drawing.Point(3, 45);
            this.que_text.Margin = new System.Windows.Forms.Padding(3, 3, 3, 8);
            this.que_text.Name = "que_text";
            this.que_text.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.que_text.Size = new System.Drawing.Size(494, 31);
            this.que_text.TabIndex = 3;
            this.que_text.Text = "";
            this.que_text.ContentsResized += new System.Windows.Forms.ContentsResizedEventHandler(this.que_text_ContentsResized);
            this.que_text.KeyDown += new System.Windows.Forms.KeyEventHandler(this.que_text_KeyDown);
            // 
            // btn_send
            // 
            this.btn_send.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_send.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(167)))), ((int)(((byte)(68)))));
            this.btn_send.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_send.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_send.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_send.Font = new System.Drawing.Font("Montserrat", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_send.ForeColor = System.Drawing.Color.White;
            this.btn_send.Location = new System.Drawing.Point(503, 45);
            this.btn_send.Margin = new System.Windows.Forms.Padding(3, 3, 3, 8);
            this.btn_send.Name = "btn_send";
            this.btn_send.Size = new System.Drawing.Size(108, 31);
            this.btn_send.TabIndex = 1;
            this.btn_send.Text = "Отправить";
            this.btn_send.UseVisualStyleBackColor = false;
            this.btn_send.Click += new System.EventHandler(this.btn_send_Click);
            // 
            // panel_message
            // 
            this.panel_message.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel_message.AutoScroll = true;
            this.panel_message.BackColor = System.Drawing.Color.Transparent;
            this.panel_message.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.panel_message.Location = new System.Drawing.Point(2, 39);
            this.panel_message.Name = "panel_message";
            this.panel_message.Padding = new System.Windows.Forms.Padding(6, 0, 10, 0);
            this.panel_message.Size = new System.Drawing.Size(612, 464);
            this.panel_message.TabIndex = 10;
            // 
            // fileSystemWatcher1
            // 
            this.fileSystemWatcher1.EnableRaisingEvents = true;
            this.fileSystemWatcher1.SynchronizingObject = this;
            // 
            // FAQ
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(945, 588);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FAQ";
            this.Text = "Часто задаваемые вопросы";
            this.Load += new System.EventHandler(this.FAQ_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label faq_header;
        private System.Windows.Forms.Button btn_send;
        private System.IO.FileSystemWatcher fileSystemWatcher1;
        private System.Windows.Forms.Panel panel_message;
        private System.Windows.Forms.RichTextBox que_text;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label connect_view;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label con_header;
        private System.Windows.Forms.Label faq6;
        private System.Windows.Forms.Label faq5;
        private System.Windows.Forms.Label faq4;
        private System.Windows.Forms.Label faq3;
        private System.Windows.Forms.Label faq2;
        private System.Windows.Forms.Label faq1;
    }
}
