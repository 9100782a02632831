/*
 * Modal picker that lists hex-text IDs, each with its SupportList name when one matches, and hands
 * back the one picked as a ushort. The constructor fills and preselects the list;
 * ShowDialogSelectModification shows it and returns selectedID, which a click or Enter replaces
 * before the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Xml2CSharp;

namespace MelreLor
{
    public class ListBoxQuery : Form
    {
        /// <summary>
        /// Starts as the caller's ID, so closing without a pick returns that ID unchanged.
        /// </summary>
        private ushort selectedID;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView listViewItems;
        //---------------------------------------------------------------------------
        public ListBoxQuery(string caption, SupportList supportList, string[] ids, ushort selectedID)
        {
            InitializeComponent();
            this.selectedID = selectedID;
            Text = caption;
            listViewItems.View = View.Details;
            listViewItems.FullRowSelect = true;
            listViewItems.HideSelection = false;
            listViewItems.MultiSelect = false;
            listViewItems.HeaderStyle = ColumnHeaderStyle.None;
            listViewItems.Dock = DockStyle.Fill;
            listViewItems.Columns.Add(string.Empty, 400);

            // One row per ID, with the text of its SupportList entry when there is one.
            foreach (string id in ids)
            {
                // The ushort cast keeps only the low 16 bits of the converted value.
                ushort value = (ushort)Utils.X2UInt32(id);
                // Entries without an Id are skipped, and IDs are compared after the same
                // conversion; a null list or Support gives the plain ID.
                Support support = supportList?.Support?.Find(x => x.Id != null && Utils.X2UInt32(x.Id) == value);
                ListViewItem item = listViewItems.Items.Add(support != null ? $"{id}  {support.Name}" : id);
                // The Tag is what a click unboxes, so it has to stay a ushort.
                item.Tag = value;
                if (value == selectedID)
                {
                    // A matching row starts selected, so Enter alone returns it.
                    item.Selected = item.Focused = true;
                }
            }
        }

        //---------------------------------------------------------------------------
        public ushort ShowDialogSelectModification()
        {
            ShowDialog();
            return selectedID;
        }

        //---------------------------------------------------------------------------
        private void listViewItems_Click(object sender, EventArgs e)
        {
            if (listViewItems.SelectedItems.Count > 0)
            {
                selectedID = (ushort)listViewItems.SelectedItems[0].Tag;
                // Setting DialogResult on a modal form closes it.
                DialogResult = DialogResult.OK;
            }
        }

        //---------------------------------------------------------------------------
        private void listViewItems_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Enter picks the selected row like a click.
                listViewItems_Click(sender, e);
            }
        }

        //---------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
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
            this.Controls.Add(this.listViewItems);
            this.Name = "ListBoxQuery";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
