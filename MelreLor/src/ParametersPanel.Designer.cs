using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Xml2CSharp;
using System.ComponentModel;

namespace MelreLor
{
    public partial class ParametersPanel : UserControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ParametersPanel
            // 
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Name = "ParametersPanel";
            this.ResumeLayout(false);

        }
        #endregion
        private String header;
        private int nameHeight;
        private int separatorWidth;
        private int separatorHeight;
        private bool valueOnNewLine = false;
        private int nameWidth;
        private int valueWidth;
        private bool skipInvisible;
        private Params parameters;
        private Params forcedParameters;
        private _OnGetValue onGetValue;
        private _OnQueryValue onQueryValue;
        private _OnUpdateValue onUpdateValue;
        private List<LinkLabel> linkLabelValues;
        private List<Label> labelValues;
        private Label headerLabel;

        private class LabelParameterValueTag
        {
            private int index;
            private bool defined;
            private UInt32 value;
            private Option option;
            public int Index { get { return index; } private set { index = value; } }
            public bool Defined { get { return defined; } private set { defined = value; } }
            public UInt32 Value { get { return value; } private set { this.value = value; } }
            public Option Option { get { return option; } set { option = value; Defined = value != null; } }
            public LabelParameterValueTag(int index) { Index = index; Defined = false; }
        }

        public String Header { get { return header; } set { header = value; } }
        public int NameHeight { get { return nameHeight; } set { nameHeight = value; } }
        public int SeparatorWidth { get { return separatorWidth; } set { separatorWidth = value; } }
        public int SeparatorHeight { get { return separatorHeight; } set { separatorHeight = value; } }
        public bool IsAllParametersDefined(ref List<String> undefinedParameters)
        {
            if (undefinedParameters == null) undefinedParameters = new List<String>();
            foreach (LinkLabel ll in linkLabelValues)
            {
                LabelParameterValueTag llDescPVTag = ll.Tag as LabelParameterValueTag;
                if (!llDescPVTag.Defined) undefinedParameters.Add(parameters.Param[llDescPVTag.Index].Name);
            }
            return undefinedParameters.Count == 0;
        }
        public Params Parameters
        {
            get { return parameters; }
            set
            {
                parameters = value;
                if (forcedParameters == null) return;
                foreach (LinkLabel ll in linkLabelValues)
                {
                    LabelParameterValueTag llParamValueTag = ll.Tag as LabelParameterValueTag;
                    Option newOption = GetParameterValue(parameters.Param[llParamValueTag.Index]);
                    if (forcedParameters.Param.Count > llParamValueTag.Index && forcedParameters.Param[llParamValueTag.Index].Defined)
                    {
                        forcedParameters.Param[llParamValueTag.Index].Option = newOption;
                    }
                    else if (forcedParameters.Param.Count > llParamValueTag.Index)
                    {
                        forcedParameters.Param[llParamValueTag.Index].Option = newOption;
                    }
                    llParamValueTag.Option = newOption;
                }
            }
        }
        public Params ForcedParameters
        {
            get
            {
                return forcedParameters;
            }
            set
            {
                forcedParameters = value;
                Size = new System.Drawing.Size();
                UpdateVisibleParameters();
            }
        }
        public uint GetParameterValue(int index)
        {
            return parameters == null || index >= parameters.Param.Count || !parameters.Param[index].Defined ? 0 : parameters.Param[index].Option.Value;
        }
        public Option GetParameterValue(Param param)
        {
            return param == null || !param.Defined ? null : param.Option;
        }

        public delegate void _OnGetValue(EventArgs e, Param param);
        public event _OnGetValue OnGetValue { add { onGetValue += value; } remove { onGetValue -= value; } }

        public delegate void _OnQueryValue(EventArgs e, Param param, uint value, out String errMsg);
        public event _OnQueryValue OnQueryValue { add { onQueryValue += value; } remove { onQueryValue -= value; } }

        public delegate void _OnUpdateValue(EventArgs e, Param param);
        public event _OnUpdateValue OnUpdateValue { add { onUpdateValue += value; } remove { onUpdateValue -= value; } }

        public ParametersPanel() : base()
        {
            InitializeComponent();
            linkLabelValues = new List<LinkLabel>();
            labelValues = new List<Label>();
        }
        public void ShowParametersPanel(bool valueOnNewLine, int nameWidth, int valueWidth, bool skipInvisible)
        {
            this.valueOnNewLine = valueOnNewLine;
            this.nameWidth = nameWidth;
            this.valueWidth = valueWidth;
            this.skipInvisible = skipInvisible;

            Size = new Size();
            UpdateVisibleParameters();
        }
        public void SetParameterValue(Param param, Option opt, bool noFireOnUpdateValue)
        {
            foreach (LinkLabel ll in linkLabelValues)
            {
                LabelParameterValueTag lptag = ll.Tag as LabelParameterValueTag;
                if (lptag.Index == param.Index)
                {
                    param.Option = lptag.Option = opt;
                    ll.Text = opt.Text;
                    if (!noFireOnUpdateValue && onUpdateValue != null) onUpdateValue(new EventArgs(), param);
                    return;
                }
            }
        }
        private void ll_Click(object sender, EventArgs e)
        {
            if (sender == null || parameters == null) return;
            LinkLabel ll = sender as LinkLabel;
            LabelParameterValueTag llParamValueTag = ll.Tag as LabelParameterValueTag;
            if (!parameters.Param[llParamValueTag.Index].Configurable) return;
            ParameterValueSelector pvs = new ParameterValueSelector();
            pvs.Parameters = parameters;
            pvs.OnGetValue += delegate(EventArgs _e, Param param) { if (onGetValue != null) onGetValue(_e, param); };
            pvs.OnSetValue += delegate(EventArgs _e, Param param, Option opt) { SetParameterValue(param, opt, false); };
            pvs.OnOK += delegate(EventArgs _e, Param param) { int index = param.Index + 1; if (forcedParameters != null && forcedParameters.Param.Count > index && forcedParameters.Param[index].Defined) index++; if (index < parameters.Param.Count) { pvs.ShowParameterValueSelector(index, true); return true; } return false; };
            Controls.Add(pvs);
            pvs.BringToFront();
            pvs.ShowParameterValueSelector(llParamValueTag.Index, false);
        }
        private void UpdateVisibleParameters()
        {
            Point pos = new Point(0, 0);
            headerLabel?.Dispose();
            if (header != null && header != "")
            {
                Label hl = headerLabel = new Label();
                hl.Text = header;
                hl.Font = new System.Drawing.Font("System", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                hl.Location = pos;
                hl.ForeColor = Color.Black;
                hl.BackColor = Color.White;
                pos.Y += Utils.GetGraphics(hl).MeasureString(hl.Text, hl.Font).ToSize().Height;
                Controls.Add(hl);
                Size = new Size(Math.Max(Size.Width, hl.Bounds.Width), pos.Y);
            }
            foreach (LinkLabel ll in linkLabelValues) ll.Dispose();
            foreach (Label l in labelValues) l.Dispose();
            linkLabelValues.Clear();
            labelValues.Clear();

            int height = 0;
            int minNameWidth = 0;
            int maxNameWidth = 0;
            if (parameters != null)
            {
                if (nameWidth == 0)
                    foreach (Param param in parameters.Param)
                    {
                        if (param.Visible || !skipInvisible)
                        {
                            Label l = new Label();
                            l.ForeColor = Color.Black;
                            l.Text = param.Name;
                            l.AutoSize = true;
                            Size size = Utils.GetGraphics(l).MeasureString(l.Text, l.Font).ToSize();
                            if (size.Width > maxNameWidth) maxNameWidth = size.Width;
                            height += size.Height;
                            l.Dispose();
                        }
                    }
                else
                {
                    Label l = new Label();
                    l.ForeColor = Color.Black;
                    l.AutoSize = true;
                    foreach (Param param in parameters.Param)
                    {
                        if (param.Visible || !skipInvisible)
                        {
                            l.Text = param.Name;
                            Size size = Utils.GetGraphics(l).MeasureString(l.Text, l.Font).ToSize();
                            if (size.Width > minNameWidth) minNameWidth = size.Width;
                            height += size.Height;
                        }
                    }
                    maxNameWidth = Math.Min(nameWidth, minNameWidth);
                    l.Dispose();
                }
                height += pos.Y;

                System.Windows.Forms.Label aName = new System.Windows.Forms.Label();
                aName.AutoSize = false;
                aName.BackColor = System.Drawing.Color.Transparent;
                aName.Location = new System.Drawing.Point(pos.X, pos.Y);
                aName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                aName.Size = new System.Drawing.Size(maxNameWidth, nameHeight);
                pos.X += maxNameWidth;

                System.Windows.Forms.LinkLabel aValue = new System.Windows.Forms.LinkLabel();
                aValue.ActiveLinkColor = System.Drawing.Color.Red;
                aValue.AutoEllipsis = false;
                aValue.AutoSize = false;
                aValue.BackColor = System.Drawing.Color.Transparent;
                aValue.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
                aValue.LinkColor = System.Drawing.Color.Blue;
                aValue.Location = new System.Drawing.Point(pos.X, pos.Y);
                aValue.Size = new System.Drawing.Size(valueWidth, nameHeight);
                aValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                aValue.VisitedLinkColor = System.Drawing.Color.Blue;
                int pnVisibleCount = 0;
                foreach (Param param in parameters.Param)
                {
                    if (param.Visible)
                    {
                        pnVisibleCount++;
                        System.Windows.Forms.Label lName = new System.Windows.Forms.Label();
                        lName.AutoSize = false;
                        lName.BackColor = System.Drawing.Color.Transparent;
                        lName.ForeColor = Color.Black;
                        lName.Text = param.Name;
                        lName.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        lName.Location = aName.Location;
                        lName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        lName.Size = aName.Size;
                        labelValues.Add(lName);
                        Controls.Add(lName);
                    }
                    else if (skipInvisible)
                        continue;

                    System.Windows.Forms.LinkLabel ll = new System.Windows.Forms.LinkLabel();
                    ll.ActiveLinkColor = System.Drawing.Color.Red;
                    ll.AutoEllipsis = false;
                    ll.AutoSize = false;
                    ll.BackColor = System.Drawing.Color.Transparent;
                    ll.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
                    ll.LinkColor = System.Drawing.Color.Blue;
                    ll.Location = aValue.Location;
                    ll.Size = aValue.Size;
                    ll.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    ll.VisitedLinkColor = System.Drawing.Color.Blue;
                    ll.Visible = param.Visible;
                    ll.Tag = new LabelParameterValueTag(param.Index);
                    if (param.Configurable) ll.Click += new EventHandler(ll_Click);
                    linkLabelValues.Add(ll);
                    Controls.Add(ll);

                    if (param.Visible)
                    {
                        param.Define();
                        if (onQueryValue != null)
                        {
                            string errmsg;
                            onQueryValue(new EventArgs(), param, param.Option.OptionValueMap[param.Option.Value], out errmsg);
                        }
                        SetParameterValue(param, param.Option, true);
                        pos.Y += nameHeight;
                        if (pnVisibleCount < this.parameters.Param.Count && separatorWidth > 0) pos.Y += separatorHeight;
                        height = pos.Y;
                    }
                    aName.Location = new System.Drawing.Point(aName.Location.X, pos.Y);
                    aValue.Location = new System.Drawing.Point(pos.X, pos.Y);
                }
            }
            Size = new Size(Size.Width, height);
        }

        private bool IsParameterVisible(Param param)
        {
            try
            {
                return param.Option.OptRemap == null || parameters.Param[param.Option.OptRemap.Index].Option.OptRemapValueMap.Contains(parameters.Param[param.Option.OptRemap.Index].Option.Value);
            }
            catch
            {
                return false;
            }
        }
    }
}
