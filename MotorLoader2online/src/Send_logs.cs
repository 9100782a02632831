using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using MotorLoader2_online.Properties;

namespace TG_sender
{
    /// <summary>
    /// Sends a user's unresolved question with the user's message to the developers' Telegram chat
    /// through the Bot API method sendMessage.
    /// </summary>
    public class Send_logs : Form
    {
        public string question;
        public string header;
        public string tg_text;
        /// <summary>"true" shows the status label with the result of sending.</summary>
        public string status_visible;
        public int id_window;
        public long tg_chat;

        private Label label_header = new Label();
        private Label label_text = new Label();
        private TextBox message = new TextBox();
        private Button btn_send = new Button();
        private Label status = new Label();

        public Send_logs()
        {
            Text = "Telegram";
            ClientSize = new Size(420, 300);
            StartPosition = FormStartPosition.CenterParent;

            label_header.Dock = DockStyle.Top;
            label_header.Height = 36;
            label_header.Font = new Font("Montserrat", 12F);
            label_header.TextAlign = ContentAlignment.MiddleLeft;
            label_text.Dock = DockStyle.Top;
            label_text.Height = 24;
            label_text.Font = new Font("Montserrat", 10F);
            message.Dock = DockStyle.Fill;
            message.Multiline = true;
            message.ScrollBars = ScrollBars.Vertical;
            message.Font = new Font("Arial", 11F);
            status.Dock = DockStyle.Bottom;
            status.Height = 24;
            btn_send.Dock = DockStyle.Bottom;
            btn_send.Height = 32;
            btn_send.Text = "Отправить";
            btn_send.Click += new EventHandler(btn_send_Click);

            Controls.Add(message);
            Controls.Add(label_text);
            Controls.Add(label_header);
            Controls.Add(btn_send);
            Controls.Add(status);
            Load += new EventHandler(Send_logs_Load);
        }

        private void Send_logs_Load(object sender, EventArgs e)
        {
            label_header.Text = header;
            label_text.Text = tg_text;
            // Two line breaks after the question leave an empty line for the user to write below
            // it. The caret is then put at the end of the text.
            message.Text = question + Environment.NewLine + Environment.NewLine;
            message.SelectionStart = message.Text.Length;
            // Any value other than "true", null included, hides the status label.
            status.Visible = status_visible == "true";
        }

        private void btn_send_Click(object sender, EventArgs e)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The text is trimmed, so the trailing line breaks added on load are not sent.
                    NameValueCollection values = new NameValueCollection
                    {
                        { "chat_id", tg_chat.ToString() },
                        { "text", message.Text.Trim() }
                    };
                    // The bot token is part of the URL path. UploadValues posts the values
                    // form-encoded and throws WebException on an HTTP error status.
                    byte[] reply = client.UploadValues(Settings.Default.TelegramApiUrl + "/bot" + Settings.Default.TelegramBotToken + "/sendMessage", values);
                    // A reply that arrives but has "ok" false is turned into an exception, so it
                    // ends in the same catch as a network error.
                    if (!(bool)JObject.Parse(Encoding.UTF8.GetString(reply))["ok"])
                    {
                        throw new WebException("sendMessage failed");
                    }
                }
                status.Text = "Сообщение отправлено.";
                // Locked only after a confirmed send, so the message cannot be sent twice. After a
                // failure the button stays enabled and the user can retry.
                btn_send.Enabled = false;
                message.ReadOnly = true;
            }
            catch (Exception ex)
            {
                status.Text = "Не удалось отправить сообщение: " + ex.Message;
            }
        }
    }
}
