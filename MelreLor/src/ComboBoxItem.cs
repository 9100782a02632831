/*
 * Holds the display text, a ushort value and a Keys value for one combo box entry. ToString
 * returns only the text, which is what a WinForms ComboBox shows for an item object when no
 * DisplayMember is set.
 */
using System.Windows.Forms;

namespace MelreLor
{
    public class ComboBoxItem
    {
        private string text;
        private ushort value;
        private Keys key;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        public ushort Value
        {
            get { return value; }
            set { this.value = value; }
        }
        public Keys Key
        {
            get { return key; }
            set { key = value; }
        }

        public ComboBoxItem(string text, ushort value, Keys key)
        {
            this.text = text;
            this.value = value;
            this.key = key;
        }

        public override string ToString()
        {
            return text;
        }
    }
}
