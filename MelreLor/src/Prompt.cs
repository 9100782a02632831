/*
 * Builds a fixed-size modal dialog in code with a prompt label, a text box and OK and Cancel
 * buttons, and returns the entered text when OK is pressed.
 */
using System.Windows.Forms;

namespace MelreLor
{
    public static class Prompt
    {
        /// <summary>
        /// Returns "" on Cancel or on closing the window, so an empty answer and a cancel can't be
        /// told apart. A null defaultValue leaves the box empty.
        /// </summary>
        public static string ShowDialog(string text, string caption, string defaultValue = null)
        {
            Form prompt = new Form()
            {
                Width = 600,
                Height = 200,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = caption,
                StartPosition = FormStartPosition.CenterScreen
            };
            Label textLabel = new Label() { Left = 50, Top = 15, Text = text, AutoSize = true };
            TextBox textBox = new TextBox() { Left = 50, Top = 50, Width = 500 };
            textBox.Text = defaultValue;
            // Giving this button DialogResult.OK is what lets ShowDialog report OK, and that
            // result is the only way to get the typed text back.
            Button confirmation = new Button() { Text = "Ok", Left = 350, Width = 100, Top = 120, DialogResult = DialogResult.OK };
            Button cancel = new Button() { Text = "Cancel", Left = 460, Width = 100, Top = 120, DialogResult = DialogResult.Cancel };
            confirmation.Click += (sender, e) => { prompt.Close(); };
            prompt.Controls.Add(textBox);
            prompt.Controls.Add(confirmation);
            prompt.Controls.Add(cancel);
            prompt.Controls.Add(textLabel);
            // These settings make Enter act as OK and Escape act as Cancel.
            prompt.AcceptButton = confirmation;
            prompt.CancelButton = cancel;

            // The text box is read inside the using block, after ShowDialog returns and before the
            // form is disposed.
            using (prompt) return prompt.ShowDialog() == DialogResult.OK ? textBox.Text : "";
        }
    }
}
