/*
 * Builds one row per visible param, a name label and a link that reads Licensed or Not licensed,
 * and leaves the licence answers to its subscribers. ShowLicenseParametersPanel keeps the layout
 * choices and rebuilds the rows from Parameters, which has to be set first. For each row
 * OnQueryLicense is raised before OnReadLicense is asked, so handlers can fetch licences in time.
 * OnUpdateLicense is raised only when a click reads a licence again. Each link's tag carries the
 * param index that ties the link back to its param.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization.Formatters;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xml2CSharp;

namespace MelreLor
{
    public class LicenseParametersPanel : UserControl
    {
        //--------------------------------------------------------------------------
        private class LabelParameterLicenseTag
        {
            /// <summary>
            /// Matched against Param.Index to find a param's link, and used by a click as the
            /// position in Parameters.Param.
            /// </summary>
            public int Index { get; set; }
            public byte LicenseIndex { get; set; }
            public bool Licensed { get; set; }

            public LabelParameterLicenseTag(int index, byte licenseIndex, bool licensed)
            {
                Index = index;
                LicenseIndex = licenseIndex;
                Licensed = licensed;
            }
        };
        //--------------------------------------------------------------------------
        /// <summary>Tells whether the param is licensed; the last subscriber's answer counts.</summary>
        public delegate void OnReadLicenseDelegate(Param param, byte licenseIndex, out bool licensed);
        /// <summary>Raised before a param's licence is read, so that the licences can be fetched first.</summary>
        public delegate void _OnQueryLicense(int paramIndex);
        /// <summary>
        /// Handlers get license as null by reference, and what they put there isn't read by this
        /// panel.
        /// </summary>
        public delegate void _OnUpdateLicense(ref byte[] license, LicenseParametersPanel panel);
        /// <summary>
        /// These have the same names as the ShowLicenseParametersPanel arguments, which
        /// shadow them inside that method, so assigning the fields there needs this.
        /// </summary>
        private bool valueOnNewLine;
        private int nameWidth;
        private int valueWidth;
        private bool showAsNoLicense;
        //--------------------------------------------------------------------------
        public string Header { get; set; }
        public int NameHeight { get; set; }
        public int SeparatorWidth { get; set; }
        public int SeparatorHeight { get; set; }
        public Params Parameters { get; set; }
        public event OnReadLicenseDelegate OnReadLicense;
        public event _OnQueryLicense OnQueryLicense;
        public event _OnUpdateLicense OnUpdateLicense;
        private List<LinkLabel> linkLabelValues;
        private List<Label> labelValues;
        private System.ComponentModel.IContainer components;
        //--------------------------------------------------------------------------
        public LicenseParametersPanel()
        {
            InitializeComponent();
            linkLabelValues = new List<LinkLabel>();
            labelValues = new List<Label>();
        }

        //--------------------------------------------------------------------------
        /// <summary>Shows the params again with the licences the device holds now.</summary>
        public void LoadDeviceInfo()
        {
            // Value beside the name, names as wide as the widest one measured, links 150 pixels
            // wide, and real licences shown.
            ShowLicenseParametersPanel(false, 0, 150, false);
        }

        //--------------------------------------------------------------------------
        public void ShowLicenseParametersPanel(bool valueOnNewLine, int nameWidth, int valueWidth, bool showAsNoLicense)
        {
            this.valueOnNewLine = valueOnNewLine;
            this.nameWidth = nameWidth;
            this.valueWidth = valueWidth;
            this.showAsNoLicense = showAsNoLicense;
            UpdateVisibleParameters();
        }

        //--------------------------------------------------------------------------
        /// <summary>Not licensed unless an OnReadLicense handler finds it licensed.</summary>
        public bool IsParameterLicensed(Xml2CSharp.Param param)
        {
            bool licensed = false;
            // The byte cast keeps only the low 8 bits of the index, so index 256 arrives as
            // licence index 0.
            OnReadLicense?.Invoke(param, (byte)param.Index, out licensed);
            return licensed;
        }
        //--------------------------------------------------------------------------
        public bool IsParameterLicensed(int index)
        {
            // False when Parameters is unset or the index is past the end; the index is a list
            // position here, not Param.Index.
            return Parameters != null && index < Parameters.Param.Count && IsParameterLicensed(Parameters.Param[index]);
        }
        //--------------------------------------------------------------------------
        public void SetParameterLicensed(Xml2CSharp.Param param, bool licensed, bool noFireOnUpdateValue)
        {
            // Only the first link with a matching Index is changed; a param with no link, such as
            // a hidden one, changes nothing and raises no event.
            foreach (LinkLabel ll in linkLabelValues)
            {
                LabelParameterLicenseTag tag = ll.Tag as LabelParameterLicenseTag;
                if (tag.Index == param.Index)
                {
                    tag.Licensed = licensed;
                    ll.Text = Lang.tr(licensed ? "Licensed" : "Not licensed");
                    byte[] license = null;
                    // Rebuilding passes true here so that filling in the rows reports no updates;
                    // a click passes false.
                    if (!noFireOnUpdateValue && OnUpdateLicense != null) OnUpdateLicense(ref license, this);
                    return;
                }
            }
        }
        //--------------------------------------------------------------------------
        /// <summary>A param's licence is read again when it is clicked.</summary>
        private void ll_Click(object sender, EventArgs e)
        {
            LabelParameterLicenseTag tag = (sender as LinkLabel).Tag as LabelParameterLicenseTag;
            // The query comes before the read, as in the rebuild, and showAsNoLicense is not
            // applied, so a click shows the real licence even when the panel was built to show
            // every param as not licensed.
            OnQueryLicense?.Invoke(tag.Index);
            SetParameterLicensed(Parameters.Param[tag.Index], IsParameterLicensed(tag.Index), false);
        }

        //--------------------------------------------------------------------------
        /// <summary>A row for each visible param: its name, and a link that tells its licence.</summary>
        private void UpdateVisibleParameters()
        {
            // Rows from the previous build are disposed and both lists emptied; with no Parameters
            // the panel keeps its old height and ends with no rows.
            foreach (LinkLabel ll in linkLabelValues) ll.Dispose();
            foreach (Label l in labelValues) l.Dispose();
            linkLabelValues.Clear();
            labelValues.Clear();
            if (Parameters == null) return;

            List<Param> visible = Parameters.Param.Where(IsParameterVisible).ToList();
            // A nameWidth of zero or less means the widest measured name: names of 40 and 72
            // pixels give 72, and no visible params give 0.
            int width = nameWidth > 0 ? nameWidth : visible.Select(x => TextRenderer.MeasureText(x.Name ?? "", Font).Width).DefaultIfEmpty(0).Max();
            Point pos = new Point(0, 0);
            foreach (Param param in visible)
            {
                Label lName = new Label { AutoSize = false, BackColor = Color.Transparent, ForeColor = Color.Black, Text = param.Name, TextAlign = ContentAlignment.MiddleLeft,
                    Location = pos, Size = new Size(width, NameHeight) };
                // With valueOnNewLine the link sits under the name at the same X; otherwise it
                // starts where the name column ends.
                LinkLabel ll = new LinkLabel { AutoSize = false, BackColor = Color.Transparent, LinkBehavior = LinkBehavior.NeverUnderline, TextAlign = ContentAlignment.MiddleLeft,
                    Location = valueOnNewLine ? new Point(pos.X, pos.Y + NameHeight) : new Point(pos.X + width, pos.Y), Size = new Size(valueWidth, NameHeight),
                    Tag = new LabelParameterLicenseTag(param.Index, (byte)param.Index, false) };
                ll.Click += new EventHandler(ll_Click);
                labelValues.Add(lName);
                linkLabelValues.Add(ll);
                Controls.Add(lName);
                Controls.Add(ll);

                OnQueryLicense?.Invoke(param.Index);
                // The link is already in linkLabelValues, so SetParameterLicensed finds it;
                // showAsNoLicense forces Not licensed without asking OnReadLicense, and true keeps
                // OnUpdateLicense quiet.
                SetParameterLicensed(param, !showAsNoLicense && IsParameterLicensed(param), true);
                // The next row starts below the link plus SeparatorHeight: with NameHeight 20 and
                // SeparatorHeight 4, rows start at 0, 24, 48, or at 0, 44, 88 when values go on
                // their own line.
                pos.Y = ll.Bottom + SeparatorHeight;
            }
            // Only the height follows the rows; the width is left as it was.
            Size = new Size(Size.Width, pos.Y);
        }
        //--------------------------------------------------------------------------
        private bool IsParameterVisible(Param param)
        {
            try
            {
                // A param with a remap option is shown only while the param at OptRemap.Index
                // holds a value listed in that param's OptRemapValueMap; any failure on the way,
                // such as a bad index or a missing option, hides it.
                return param.Option?.OptRemap == null || Parameters.Param[param.Option.OptRemap.Index].Option.OptRemapValueMap.Contains(Parameters.Param[param.Option.OptRemap.Index].Option.Value);
            }
            catch
            {
                return false;
            }
        }

        //--------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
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
            this.SuspendLayout();
            // 
            // LicenseParametersPanel
            // 
            this.Name = "LicenseParametersPanel";
            this.ResumeLayout(false);

        }
        #endregion

    }

}
