using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Xml2CSharp;

namespace MelreLor
{
    /// <summary>
    /// Modal list for choosing a hardware variant. The chosen ID is a ushort, so IDs range from 0
    /// to 65535.
    /// </summary>
    public class ListBoxQuery : Form
    {
        /// <summary>
        /// The constructor parameter of the same name shadows this field, so the constructor must
        /// use this to set it.
        /// </summary>
        private ushort selectedID;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// InitializeComponent wires Click and KeyDown to the handlers below by name. Renaming
        /// either handler means changing it in both places.
        /// </summary>
        private System.Windows.Forms.ListView listViewItems;
        //---------------------------------------------------------------------------
        public ListBoxQuery(string caption, SupportList supportList, string[] ids, ushort selectedID)
        {
            
        }

        //---------------------------------------------------------------------------
        public ushort ShowDialogSelectModification()
        {
            
            return 0;
            
        }

        //---------------------------------------------------------------------------
        private void listViewItems_Click(object sender, EventArgs e)
        {
            
        }

        //---------------------------------------------------------------------------
        private void listViewItems_KeyDown(object sender, KeyEventArgs e)
        {            
        }

        //---------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewItems = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // listViewItems
            // 
            this.listViewItems.Location = new System.Drawing.Point(12, 12);
            this.listViewItems.Name = "listViewItems";
            this.listViewItems.Size = new System.Drawing.Size(100, 100);
            this.listViewItems.TabIndex = 1;
            this.listViewItems.Click += new System.EventHandler(this.listViewItems_Click);
            this.listViewItems.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewItems_KeyDown);
            // 
            // ListBoxQuery
            // 
            this.Name = "ListBoxQuery";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
