/*
 * Keeps a list of labelled state rows and mirrors them into a grouped ListView. The Add methods
 * register rows, each with a data type, group, name, unit and Processor, but they create no UI.
 * ProcessState then runs for each incoming value of a data type. It creates missing items and
 * groups the first time a row is seen and writes the processed text into the second column, or it
 * removes the items when asked. The shorter Add overloads use the DataType and Group properties,
 * so those must be set before those calls.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace MelreLor
{
    public class StateInfo
    {
        /// <summary>
        /// One registered row. Item stays null until ProcessState first shows the row, and is null
        /// again after removal.
        /// </summary>
        private class State
        {
            public Device.DataType DataType;
            public string Group;
            public string Name;
            public string Unit;
            public Processor Processor;
            public Object Tag;
            public ListViewItem Item;
        }

        List<State> states = new List<State>();

        ListView listView;
        /// <summary>
        /// Yes/no rows read one bit as a float, and this table maps 0 and 1 to labels.
        /// </summary>
        Dictionary<float, string> dictYesNo = new Dictionary<float, string>() { { 0, "No" }, { 1, "Yes" } };

        Device.DataType dataType;

        public Device.DataType DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }
        string group;
        public string Group
        {
            get { return group; }
            set { group = value; }
        }

        public StateInfo(ListView listView)
        {
            this.listView = listView;
        }

        public int FullHeight
        {
            get
            {
                // Height is the number of groups times the Y position of the first item, so the
                // list must hold at least one item or the indexer throws.
                return groups.Count * listView.Items[0].Bounds.Y;
            }
        }

        public void AddYesNoState(string description, int bitIndex)
        {
            // Uses the current DataType and Group, with byte index 0.
            AddYesNoState(dataType, group, description, 0, bitIndex);
        }
        public void AddYesNoState(string description, int byteIndex, int bitIndex)
        {
            AddYesNoState(dataType, group, description, byteIndex, bitIndex);
        }
        public void AddYesNoState(Device.DataType dataType, string group, string description, int bitIndex)
        {
            AddYesNoState(dataType, group, description, 0, bitIndex);
        }
        public void AddYesNoState(Device.DataType dataType, string group, string description, int byteIndex, int bitIndex)
        {
            // The Processor reads one bit (bitLength 1) at bitIndex of a float unpacked at
            // byteIndex, so the text is Yes, No or n/a, followed by the value in parentheses.
            states.Add(new State() { DataType = dataType, Group = group, Name = description, Processor = new Processor(typeof(float), byteIndex, bitIndex, 1, dictionary: dictYesNo) });
        }
        public void AddStateData(string description, Processor processor = null, string unit = "", Object tag = null)
        {
            AddStateData(dataType, group, description, processor, unit, tag);
        }
        public void AddStateData(Device.DataType dataType, string description, Processor processor = null, string unit = "", Object tag = null)
        {
            AddStateData(dataType, group, description, processor, unit, tag);
        }

        /// <summary>
        /// Holds one ListViewGroup per group name. ProcessState creates each group the first time
        /// its name is seen and reuses it for later rows.
        /// </summary>
        private Dictionary<string, ListViewGroup> groups = new Dictionary<string, ListViewGroup>();

        public void AddStateData(Device.DataType dataType, string group, string description, Processor processor = null, string unit = "", Object tag = null)
        {
            states.Add(new State() { DataType = dataType, Group = group, Name = description, Processor = processor, Unit = unit, Tag = tag });
        }

        public void ProcessState(Device.DataType dataType, Object value, bool remove)
        {
            foreach (State s in states)
            {
                // DataType.ANY matches every row, so a single call can remove or update all rows.
                if ((dataType == Device.DataType.ANY) || (s.DataType == dataType))
                {
                    if (remove)
                    {
                        if (s.Item != null)
                        {
                            // The item is taken out of its group and the list, and Item is cleared
                            // so a later call creates it again; the group itself stays.
                            groups[s.Group].Items.Remove(s.Item);
                            listView.Items.Remove(s.Item);
                            s.Item = null;
                        }
                    }
                    else
                    {
                        if (s.Item == null)
                        {
                            if (!groups.ContainsKey(s.Group))
                            {
                                ListViewGroup lvg = new ListViewGroup(s.Group, new HorizontalAlignment());
                                groups.Add(s.Group, lvg);
                                listView.Groups.Add(lvg);
                            }
                            // The width budget is the list width minus the widths of columns 0 and
                            // 1, the scroll bar width and 4 pixels, so both columns must exist.
                            int widthDescription = listView.Size.Width - listView.Columns[0].Width - listView.Columns[1].Width - SystemInformation.VerticalScrollBarWidth - 4;
                            string text = s.Name;
                            // Trailing characters are dropped until the text fits within the
                            // budget less 25 pixels, and an ellipsis is added if anything was cut.
                            // A budget that is too small leaves only the ellipsis.
                            while ((text.Length > 0) && (TextRenderer.MeasureText(text, listView.Font).Width > (widthDescription - 25)))
                            { text = text.Substring(0, text.Length - 1); }
                            if (s.Name != text) { text += "…"; }
                            s.Item = new ListViewItem(new string[] { text, "n/a" });
                            s.Item.Group = groups[s.Group];
                            s.Item.Tag = s;
                            s.Item.ToolTipText = s.Name + "." + Environment.NewLine + s.Group + Environment.NewLine;
                            listView.Items.Add(s.Item);
                        }

                        // A null value or a missing Processor leaves the current text as it is,
                        // which is n/a for a new item.
                        if (s.Processor != null && value != null)
                        {
                            try
                            {
                                s.Item.SubItems[1].Text = s.Processor.ToString(value, s.Tag) + s.Unit;
                            }
                            catch { s.Item.SubItems[1].Text = "n/a"; }
                        }
                    }
                }
            }
        }
    }
}
