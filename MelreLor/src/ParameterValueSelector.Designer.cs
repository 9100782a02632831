using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xml2CSharp;

namespace MelreLor
{
    public partial class ParameterValueSelector : UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBoxValueSelector;
        private System.Windows.Forms.Button buttonParamOK;
        private System.Windows.Forms.Button buttonParamNext;
        private System.Windows.Forms.Label labelParamIndex;
        private System.Windows.Forms.Panel panelValues;
        private System.Windows.Forms.Button buttonParamPrevious;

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
            this.components = new System.ComponentModel.Container();
            this.groupBoxValueSelector = new System.Windows.Forms.GroupBox();
            this.panelValues = new System.Windows.Forms.Panel();
            this.labelParamIndex = new System.Windows.Forms.Label();
            this.buttonParamPrevious = new System.Windows.Forms.Button();
            this.buttonParamNext = new System.Windows.Forms.Button();
            this.buttonParamOK = new System.Windows.Forms.Button();
            this.groupBoxValueSelector.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxValueSelector
            // 
            this.groupBoxValueSelector.AutoSize = true;
            this.groupBoxValueSelector.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBoxValueSelector.Controls.Add(this.labelParamIndex);
            this.groupBoxValueSelector.Controls.Add(this.buttonParamPrevious);
            this.groupBoxValueSelector.Controls.Add(this.buttonParamNext);
            this.groupBoxValueSelector.Controls.Add(this.buttonParamOK);
            this.groupBoxValueSelector.Controls.Add(this.panelValues);
            this.groupBoxValueSelector.Location = new System.Drawing.Point(0, 0);
            this.groupBoxValueSelector.ForeColor = Color.Black;
            this.groupBoxValueSelector.Name = "groupBoxValueSelector";
            this.groupBoxValueSelector.TabIndex = 0;
            this.groupBoxValueSelector.TabStop = false;
            // 
            // panelValues
            // 
            this.panelValues.AutoSize = true;
            this.panelValues.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelValues.Location = new System.Drawing.Point(0, 0);
            this.panelValues.Name = "panelValues";
            this.panelValues.TabIndex = 0;
            // 
            // labelParamIndex
            // 
            this.labelParamIndex.AutoSize = false;
            this.labelParamIndex.Location = new System.Drawing.Point(0, 0);
            this.labelParamIndex.Name = "labelParamIndex";
            this.labelParamIndex.Size = new System.Drawing.Size(60, 23);
            this.labelParamIndex.TabIndex = 1;
            this.labelParamIndex.Text = "#3/8";
            this.labelParamIndex.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonParamPrevious
            // 
            this.buttonParamPrevious.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.buttonParamPrevious.ForeColor = System.Drawing.Color.Black;
            this.buttonParamPrevious.Location = new System.Drawing.Point(0, 23);
            this.buttonParamPrevious.Name = "buttonParamPrevious";
            this.buttonParamPrevious.Size = new System.Drawing.Size(20, 20);
            this.buttonParamPrevious.TabIndex = 2;
            this.buttonParamPrevious.Text = "<";
            this.buttonParamPrevious.UseVisualStyleBackColor = false;
            this.buttonParamPrevious.Click += new System.EventHandler(this.buttonParamPrevious_Click);
            // 
            // buttonParamNext
            // 
            this.buttonParamNext.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.buttonParamNext.ForeColor = System.Drawing.Color.Black;
            this.buttonParamNext.Location = new System.Drawing.Point(23, 23);
            this.buttonParamNext.Name = "buttonParamNext";
            this.buttonParamNext.Size = new System.Drawing.Size(20, 20);
            this.buttonParamNext.TabIndex = 3;
            this.buttonParamNext.Text = ">";
            this.buttonParamNext.UseVisualStyleBackColor = false;
            this.buttonParamNext.Click += new System.EventHandler(this.buttonParamNext_Click);
            // 
            // buttonParamOK
            // 
            this.buttonParamOK.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.buttonParamOK.ForeColor = System.Drawing.Color.Black;
            this.buttonParamOK.Location = new System.Drawing.Point(40, 23);
            this.buttonParamOK.Name = "buttonParamOK";
            this.buttonParamOK.Size = new System.Drawing.Size(20, 20);
            this.buttonParamOK.TabIndex = 4;
            this.buttonParamOK.Text = "ok";
            this.buttonParamOK.UseVisualStyleBackColor = false;
            this.buttonParamOK.Click += new System.EventHandler(this.buttonParamOK_Click);
            // 
            // ParameterValueSelector
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.groupBoxValueSelector);
            this.Visible = false;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "ParameterValueSelector";
            this.groupBoxValueSelector.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
        private _OnGetValue onGetValue;
        private _OnSetValue onSetValue;
        private _OnOK onOK;
        private Params parameters;
        private bool wizardMode;
        private bool tbSelfChanged = false;
        private int parameterIndex;
        public bool WizardMode { get { return wizardMode; } }
        public Params Parameters { get { return parameters; } set { parameters = value; } }
        public int ParameterIndex { get { return parameterIndex; } }
        public delegate void _OnGetValue(EventArgs e, Param param);
        public event _OnGetValue OnGetValue { add { onGetValue += value; } remove { onGetValue -= value; } }
        public delegate void _OnSetValue(EventArgs e, Param param, Option opt);
        public event _OnSetValue OnSetValue { add { onSetValue += value; } remove { onSetValue -= value; } }
        public delegate bool _OnOK(EventArgs e, Param param);
        public event _OnOK OnOK { add { onOK += value; } remove { onOK -= value; } }
        public ParameterValueSelector() : base()
        {
            InitializeComponent();
        }
        public void ShowParameterValueSelector(int index, bool wizardMode)
        {
            this.wizardMode = wizardMode;
            this.parameterIndex = index;

            foreach (Control c in panelValues.Controls.Cast<Control>().ToArray()) c.Dispose();
            panelValues.Controls.Clear();
            Param param = parameters.Param[index];
            labelParamIndex.Text = "#" + (param.Index + 1).ToString() + "/" + this.parameters.Param.Count.ToString();
            labelParamIndex.Location = new System.Drawing.Point(0, 0);
            buttonParamPrevious.Location = new System.Drawing.Point(0, labelParamIndex.Location.Y + labelParamIndex.PreferredSize.Height);

            int left = buttonParamPrevious.Location.X + buttonParamPrevious.PreferredSize.Width;
            int top = buttonParamPrevious.Location.Y;
            buttonParamNext.Location = new System.Drawing.Point(left, top);

            left += buttonParamNext.PreferredSize.Width;
            buttonParamOK.Location = new System.Drawing.Point(left, top);

            if ((param.Option.ValueDefault > param.Option.ValueMin) && (param.Option.ValueDefault < param.Option.ValueMax))
            {
                int voffs = (param.Option.ValueMax - param.Option.ValueMin + 1) / 2 + param.Option.ValueMin;
                if (param.Option.ValueDefault > voffs)
                {
                    RadioButton rb = new RadioButton();
                    rb.Tag = new Option(Option.OPType.SPLIT, "*", param.Option.ValueMax.ToString());
                    (rb.Tag as Option).SplitListValue = param.Option.ValueMax.ToString();
                    rb.Text = rb.Tag.ToString();
                    rb.Checked = true;
                    rb.Click += rb_Click;
                    rb.Location = new System.Drawing.Point(0, top + buttonParamPrevious.PreferredSize.Height);
                    this.panelValues.Controls.Add(rb);
                    decrementPanelLocation(buttonParamPrevious.PreferredSize.Height / 3 * 2);
                    top += buttonParamPrevious.PreferredSize.Height / 3;
                    if (param.Option.ValueDefault > voffs) voffs = param.Option.ValueDefault + 1;
                }
                else
                {
                    voffs--;
                }
                for (int i = voffs - 1; i >= param.Option.ValueMin; i--)
                {
                    RadioButton rb = new RadioButton();
                    rb.Tag = new Option(Option.OPType.SPLIT, "*" + (voffs - i).ToString(), i.ToString());
                    (rb.Tag as Option).SplitListValue = (voffs - i).ToString();
                    rb.AutoSize = false;
                    rb.Size = new System.Drawing.Size(60, rb.Size.Height);
                    rb.Text = rb.Tag.ToString();
                    if (i == param.Option.ValueDefault)
                    {
                        rb.Location = new System.Drawing.Point(0, top + buttonParamPrevious.PreferredSize.Height);
                        this.panelValues.Controls.Add(rb);
                        decrementPanelLocation(buttonParamPrevious.PreferredSize.Height / 3 * 2);
                        top += buttonParamPrevious.PreferredSize.Height / 3;
                        rb.Checked = true;
                    }
                    else
                    {
                        rb.Location = new System.Drawing.Point(0, top + buttonParamPrevious.PreferredSize.Height);
                        this.panelValues.Controls.Add(rb);
                    }
                    rb.Click += rb_Click;
                }
                for (int i = voffs; i < param.Option.ValueMax + 1; i++)
                {
                    RadioButton rb = new RadioButton();
                    rb.Tag = new Option(Option.OPType.SPLIT, "*" + ((i - voffs) == 0 ? "" : "+") + (i - voffs).ToString(), i.ToString());
                    (rb.Tag as Option).SplitListValue = (i - voffs).ToString();
                    rb.AutoSize = false;
                    rb.Size = new System.Drawing.Size(60, rb.Size.Height);
                    rb.Text = rb.Tag.ToString();
                    if (i == param.Option.ValueDefault)
                    {
                        rb.Location = new System.Drawing.Point(60, top + buttonParamPrevious.PreferredSize.Height);
                        this.panelValues.Controls.Add(rb);
                        decrementPanelLocation(buttonParamPrevious.PreferredSize.Height / 3 * 2);
                        top += buttonParamPrevious.PreferredSize.Height / 3;
                        rb.Checked = true;
                    }
                    else
                    {
                        rb.Location = new System.Drawing.Point(60, top + buttonParamPrevious.PreferredSize.Height);
                        this.panelValues.Controls.Add(rb);
                    }
                    rb.Click += rb_Click;
                }
            }
            else if (param.Option.ValueMax - param.Option.ValueMin < param.Option.ValueMinMaxOptionsModeThreshold &&
                param.Option.Map.Count < param.Option.ValueMinMaxOptionsModeThreshold &&
                param.Option.OptionSubMode != Option.OptionSubModeType.CUSTOM_SELECTOR &&
                param.Option.OptionSubMode != Option.OptionSubModeType.CUSTOM_SELECTOR1)
            {
                groupBoxValueSelector.Text = param.Name;
                RadioButton rbDefault = null;
                for (int i = param.Option.ValueMin; i <= param.Option.ValueMax; i++)
                {
                    RadioButton rb = new RadioButton();
                    rb.Tag = new Option(Option.OPType.LIST, new String(' ', (Option.MaxStringValueLength - i.ToString().Length) * 2 + i.ToString().Length), i.ToString());
                    rb.Text = rb.Tag.ToString();
                    rb.Click += rb_Click;
                    rb.Location = new System.Drawing.Point(0, top + buttonParamPrevious.PreferredSize.Height);
                    this.panelValues.Controls.Add(rb);
                    decrementPanelLocation(buttonParamPrevious.PreferredSize.Height);
                    if (i == param.Option.ValueDefault)
                    {
                        rbDefault = rb;
                    }
                }
                if (rbDefault != null) rbDefault.Checked = true;
            }
            else if (param.Option.Map.Count < param.Option.ValueMinMaxOptionsModeThreshold || param.Option.GroupsMap.Count > 1)
            {
                groupBoxValueSelector.Text = param.Name;
                if (param.Option.Map.Count < param.Option.ValueMinMaxOptionsModeThreshold)
                {
                    if (param.Option.Map.Count > 0)
                    {
                        RadioButton rbDefault = null;
                        foreach (Option opt in param.Option.Map)
                        {
                            RadioButton rb = new RadioButton();
                            rb.Tag = opt;
                            rb.Text = opt.ToString();
                            rb.Click += rb_Click;
                            rb.Location = new System.Drawing.Point(0, top + buttonParamPrevious.PreferredSize.Height);
                            this.panelValues.Controls.Add(rb);

                            decrementPanelLocation(buttonParamPrevious.PreferredSize.Height);
                            if (opt.Value == param.Option.ValueDefault)
                            {
                                rbDefault = rb;
                            }
                        }
                        if (rbDefault != null) rbDefault.Checked = true;
                    }
                    else
                    {
                        for (int i = param.Option.ValueMin; i <= param.Option.ValueMax; i++)
                        {
                            RadioButton rb = new RadioButton();
                            rb.Tag = new Option(Option.OPType.LIST, i);
                            rb.Text = rb.Tag.ToString();
                            rb.Click += rb_Click;
                            rb.Location = new System.Drawing.Point(0, top + buttonParamPrevious.PreferredSize.Height);
                            this.panelValues.Controls.Add(rb);
                            decrementPanelLocation(buttonParamPrevious.PreferredSize.Height);
                            if (i == param.Option.ValueDefault)
                            {
                                rb.Checked = true;
                            }
                        }
                    }
                }
                else
                {
                    int lineTop;
                    foreach (KeyValuePair<String, List<Option>> kvp in param.Option.GroupsMap)
                    {
                        lineTop = 0;
                        GroupBox gb = new GroupBox();
                        gb.Text = kvp.Key;
                        gb.Parent = panelValues;
                        RadioButton rbDefault = null;
                        for (int i = 0; i < kvp.Value.Count; i++)
                        {
                            Option opt = kvp.Value[i];
                            RadioButton rb = new RadioButton();
                            rb.Parent = gb;
                            rb.Tag = opt;
                            rb.Text = opt.SuffixString;
                            rb.Click += rb_Click;
                            lineTop += 14;
                            rb.Location = new System.Drawing.Point(0, lineTop);
                            if (opt.Value == param.Option.ValueDefault)
                            {
                                rbDefault = rb;
                            }
                        }
                        lineTop += 14;
                        gb.Size = new System.Drawing.Size(gb.Size.Width, lineTop);
                        gb.AutoSize = true;
                        gb.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                        gb.Dock = DockStyle.Left;
                        if (rbDefault != null) rbDefault.Checked = true;
                        panelValues.Height = Math.Max(lineTop, panelValues.Height);
                    }
                    int width = 0;
                    foreach (Control c in panelValues.Controls)
                    {
                        width += c.Width;
                    }
                    panelValues.Width = width;
                    panelValues.AutoSize = true;
                    panelValues.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    panelValues.Dock = DockStyle.Left;
                }
                this.groupBoxValueSelector.Size = this.panelValues.Size;
            }
            else
            {
                labelParamIndex.Location = new System.Drawing.Point(buttonParamOK.Location.X + buttonParamOK.PreferredSize.Width, buttonParamOK.Location.Y);
                TextBox tb = new TextBox();
                foreach (Option opt in param.Option.Map)
                {
                    if (opt.TextBoxAssociated) tb.Text = opt.SplitListValue;
                    else if (opt.Text == "*") tb.Text = opt.Value.ToString();
                }
                tb.ForeColor = Color.Black;
                tb.Location = new System.Drawing.Point(0, top);
                tb.Size = new System.Drawing.Size(100, 10);
                tb.ForeColor = Color.Black;
                if (tb.Text == "") tb.Text = param.Option.ValueDefault.ToString();
                tb.TextChanged += tb_ValueChanged;
                this.panelValues.Controls.Add(tb);
            }
            groupBoxValueSelector.Text = "#" + (param.Index + 1).ToString() + ". " + param.Name;
            groupBoxValueSelector.Size = new Size(0, 0);
            Visible = false;
            if (onGetValue != null) onGetValue(new EventArgs(), param);
            Visible = true;
        }

        private void tb_ValueChanged(object sender, EventArgs e)
        {
            if (sender == null || parameters == null)
            {
                Visible = false;
                return;
            }
            if (tbSelfChanged)
            {
                tbSelfChanged = false;
                return;
            }
            uint x = 0;
            TextBox tb = (TextBox)sender;
            if (Param.IsValidNumericString(tb.Text, ref x))
            {
                if (onSetValue != null) onSetValue(new EventArgs(), parameters.Param[parameterIndex], new Option(Option.OPType.SPLIT, tb.Text, x));
            }
            else
            {
                tbSelfChanged = tb.Text != "";
                tb.Text = "";
                MessageBox.Show("Invalid input!");
            }
        }
        private void rb_Click(object sender, EventArgs e)
        {
            if (sender == null || parameters == null)
            {
                Visible = false;
                return;
            }
            RadioButton rb = (RadioButton)sender;
            if (onSetValue != null) onSetValue(new EventArgs(), parameters.Param[parameterIndex], rb.Tag as Option);
            if (wizardMode)
            {
                int newIndex = parameterIndex + 1;
                if (newIndex < parameters.Param.Count)
                {
                    ShowParameterValueSelector(newIndex, true);
                    return;
                }
            }
        }

        private void buttonParamPrevious_Click(object sender, EventArgs e)
        {
            if (parameters == null || parameterIndex <= 0) return;
            int newIndex = parameterIndex - 1;
            if (wizardMode)
            {
                if ((newIndex = GetAvailableParamBackward(newIndex)) < 0) return;
            }
            ShowParameterValueSelector(newIndex, false);
            return;
        }

        private void buttonParamNext_Click(object sender, EventArgs e)
        {
            if (parameters == null || parameterIndex >= parameters.Param.Count - 1) return;
            int newIndex = parameterIndex + 1;
            if (wizardMode)
            {
                if ((newIndex = GetAvailableParamForward(newIndex)) >= parameters.Param.Count) return;
            }
            ShowParameterValueSelector(newIndex, false);
            return;
        }

        private void buttonParamOK_Click(object sender, EventArgs e)
        {
            if (onOK != null && onOK(new EventArgs(), parameters.Param[parameterIndex])) return;
            if (parameters == null) { Visible = false; return; }
            foreach (RadioButton rb in this.panelValues.Controls.OfType<RadioButton>())
            {
                if (rb.Checked)
                {
                    Option opt = rb.Tag as Option;
                    if (opt.TextBoxAssociated) opt.Value = Utils.X2UInt32(opt.SplitListValue);
                }
            }
            Visible = false;
        }

        private int GetAvailableParamBackward(int fromIndex)
        {
            for (int i = fromIndex; i >= 0; i--)
            {
                Param param = parameters.Param[i];
                if (param.Option.OptRemap == null || parameters.Param[param.Option.OptRemap.Index].Option.OptRemapValueMap.Contains(param.Option.Value)) return i;
            }
            return -1;
        }

        private int GetAvailableParamForward(int fromIndex)
        {
            for (int i = fromIndex; i < parameters.Param.Count; i++)
            {
                Param param = parameters.Param[i];
                if (param.Option.OptRemap == null || parameters.Param[param.Option.OptRemap.Index].Option.OptRemapValueMap.Contains(param.Option.Value)) return i;
            }
            return parameters.Param.Count;
        }
    }
}
