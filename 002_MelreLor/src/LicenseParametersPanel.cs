using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization.Formatters;
using System.Windows.Forms;
using HwProfiles;
using Xml2CSharp;
using JsonManager;

namespace MelreLor
{
    /// <summary>
    /// Panel listing device parameters with their licence state. Fetching, querying and applying
    /// licences all go through the three events, so that part does nothing unless a handler is
    /// attached.
    /// </summary>
    public class LicenseParametersPanel : UserControl
    {
        //--------------------------------------------------------------------------
        private class LabelParameterLicenseTag
        {
            /// <summary>
            /// Per-label record. LicenseIndex is a byte, so licence numbers are limited to 0
            /// through 255, while Index is a full int.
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
        public delegate void _OnGetLicense(string parameterName, string parameterCaption, string deviceSn, ref byte[] license);
        /// <summary>
        /// ref lets a handler replace the lists outright. With several subscribers, each one
        /// receives whatever the previous handler left. Serial numbers are ints here but a string
        /// in _OnGetLicense.
        /// </summary>
        public delegate void _OnQueryLicense(ref List<string> parameterNames, ref List<int> deviceSn);
        /// <summary>
        /// The panel is passed in so one handler can serve several panels. license is ref, so the
        /// handler may swap in a different array.
        /// </summary>
        public delegate void _OnUpdateLicense(ref byte[] license, LicenseParametersPanel panel);
        /// <summary>
        /// These three have the same names as the ShowLicenseParametersPanel arguments, which
        /// shadow them inside that method, so assigning the fields there needs this.
        /// </summary>
        private bool valueOnNewLine;
        private int nameWidth;
        private int valueWidth;
        //--------------------------------------------------------------------------
        public string Header { get; set; }
        public int NameHeight { get; set; }
        public int SeparatorWidth { get; set; }
        public int SeparatorHeight { get; set; }
        public Params Parameters { get; set; }
        /// <summary>
        /// Events stay null until something subscribes, so each must be checked before it is
        /// raised.
        /// </summary>
        public event _OnGetLicense OnGetLicense;
        public event _OnQueryLicense OnQueryLicense;
        public event _OnUpdateLicense OnUpdateLicense;
        private List<LinkLabel> linkLabelValues;
        private List<Label> labelValues;
        private System.ComponentModel.IContainer components;
        //--------------------------------------------------------------------------
        public LicenseParametersPanel()
        {
            InitializeComponent();
        }

        //--------------------------------------------------------------------------
        public void ShowLicenseParametersPanel(bool valueOnNewLine, int nameWidth, int valueWidth, bool showAsNoLicense)
        {
            
        }

        //--------------------------------------------------------------------------
        public bool IsParameterLicensed(Xml2CSharp.Param param)
        {
            
            return true;
        }
        //--------------------------------------------------------------------------
        public bool IsParameterLicensed(int index)
        {
            
            return true;
        }
        //--------------------------------------------------------------------------
        public void SetParameterLicensed(Xml2CSharp.Param param, bool licensed, bool noFireOnUpdateValue)
        {
            
        }
        //--------------------------------------------------------------------------
        private void ll_Click(object sender, EventArgs e)
        {
            
        }

        //--------------------------------------------------------------------------
        private void UpdateVisibleParameters()
        {
            
        }
        //--------------------------------------------------------------------------
        private bool IsParameterVisible(Param param)
        {
            
            return true;
        }

        //--------------------------------------------------------------------------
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
