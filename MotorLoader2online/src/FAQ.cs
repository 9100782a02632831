/*
 * Runs a support window with six frequently asked questions on the left and a chat panel where
 * typed questions get answers from a web service. On load it downloads the question set into a
 * local XML cache and fills the labels from the database; if that throws, it marks the window
 * offline and fills them from the cache instead. Clicking a question or sending text records it in
 * the questions list and appends a message bubble through msg_builder, whose link later reopens
 * that question in a log-sending window. Every Connect_db result lands in the shared DataTable,
 * and the status label's text doubles as the online/offline flag that btn_send_Click reads.
 */
using System;
using System.Net;
using System.Data;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TG_sender;
using System.IO;

namespace MotorLoader2_online
{
    public partial class FAQ : Form
    {
        private string response;
        private string url_web;
        private string result_web;
        /// <summary>
        /// Shared target of every Connect_db call. Row i holds question text in column 1 and answer
        /// in column 2 for the label whose Tag is i.
        /// </summary>
        DataTable table = new DataTable();
        /// <summary>
        /// Offline answers from the cached XML, indexed by the same label Tag (0 to 5) as the table
        /// rows.
        /// </summary>
        private List<string> answers = new List<string>();
        /// <summary>
        /// Every question shown in the chat, in order. A bubble's send-logs link stores the count
        /// at build time, so Tag minus one points at the question just added.
        /// </summary>
        private List<string> questions = new List<string>();
        /// <summary>
        /// Counter column names in support_faq_stat, indexed by a label's Tag; faq1 (Tag 0)
        /// increments "one".
        /// </summary>
        private List<string> faq_stat = new List<string> { "one", "two", "three", "four", "five", "six" };
        private int que_autoheight;
        /// <summary>
        /// Set before the rating is sent, so a rating counts as given even if that send fails.
        /// </summary>
        private bool rated = false;

        public FAQ()
        {
            InitializeComponent();

            // Each "export" argument runs the download; Xml_export reports success as exit code 1
            // and failure as 0.
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                if (arg == "export")
                {
                    Xml_export();
                }
            }

        }

        private void faq1_MouseMove(object sender, MouseEventArgs e)
        {
            (sender as Label).BackColor = Color.FromArgb(215, 215, 215);
        }

        private void faq1_MouseLeave(object sender, EventArgs e)
        {
            (sender as Label).BackColor = Color.Transparent;
        }

        /// <summary>
        /// Appends one bubble to panel_message: a 10 px spacer followed by a padded panel holding
        /// read-only text. Once any question exists, the bubble also gets a "question not solved"
        /// link.
        /// </summary>
        private void msg_builder(string data)
        {
            // Форматирование диалогового окна
            RichTextBox msg = new RichTextBox();
            Panel panel = new Panel();
            Label header = new Label();

            // Создание кнопки отправки логов
            if (questions.Count() != 0)
            {
                Label send_logs = new Label();
                send_logs.Text = "Вопрос не решен?";
                send_logs.Dock = DockStyle.Bottom;
                send_logs.Click += new EventHandler(Btn_TGsender_Click);
                send_logs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
                send_logs.ForeColor = System.Drawing.Color.FromArgb(0, 73, 156);
                send_logs.Font = new System.Drawing.Font("Montserrat", 10F);
                send_logs.Cursor = System.Windows.Forms.Cursors.Hand;
                // With two questions already recorded, Tag is 2 and Btn_TGsender_Click opens
                // questions[1], the latest one.
                send_logs.Tag = questions.Count;
                panel.Controls.Add(send_logs);
            }

            header.Height = 10;
            header.Dock = DockStyle.Top;
            msg.Text = data;
            msg.BorderStyle = BorderStyle.None;
            msg.ReadOnly = true;
            panel.AutoSize = true;
            panel.Padding = new Padding(10);
            panel.BackColor = Color.FromArgb(217, 237, 247);
            panel.Dock = DockStyle.Top;
            msg.BackColor = Color.FromArgb(217, 237, 247);
            msg.Font = new Font("Arial", 11F);
            msg.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            msg.Dock = DockStyle.Top;

            // Установка событий
            msg.ContentsResized += new ContentsResizedEventHandler(message_ContentsResized);
            msg.LinkClicked += new LinkClickedEventHandler(message_LinkClicked);

            // Инициализация диалогового окна
            panel.Controls.Add(msg);
            panel_message.Controls.Add(header);
            panel_message.Controls.Add(panel);
            // Top-docked controls brought to the front are laid out last, so the spacer and then
            // the bubble go below all earlier messages.
            header.BringToFront();
            panel.BringToFront();
            panel_message.ScrollToBottom();
        }

        private void Btn_TGsender_Click(object sender, EventArgs e)
        {
            Label click = sender as Label;
            // Tag is read back as an int and shifted to a zero-based index into questions.
            var tg_sender = new Send_logs()
            {
                question = questions[Convert.ToInt32(click.Tag)-1],
                header = "Отправить вопрос разработчикам",
                tg_text = "Сообщение:",
                status_visible = "false",
                id_window = 1,
                tg_chat = 123456789,
            };
            tg_sender.Show();
            
        }

        private void message_ContentsResized(object sender, ContentsResizedEventArgs e)
        {
            RichTextBox rtb = sender as RichTextBox;

            // Fits the box to its text plus 20 px, so a 100 px text block gives a 120 px box; the
            // width follows the chat panel minus 60 px.
            rtb.Height = e.NewRectangle.Height + 20;
            rtb.Width = panel_message.Width - 60;
        }

        private void message_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Открытие ссылок в диалоговом окне
            try
            {
                // If the link cannot be started directly, it is passed as an argument to
                // explorer.exe; a failure there is not caught.
                Process.Start(e.LinkText);
            }
            catch
            {
                Process.Start("explorer.exe", e.LinkText);
            }

        }

        private void faq1_Click(object sender, EventArgs e)
        {
            Label click = sender as Label;

            // Получение вопроса из базы данных
            try
            {
                // Tag is the label's row index, 0 to 5, used for the table row, the answers list
                // and the counter column.
                int stat = Convert.ToInt32(click.Tag);

                questions.Add(click.Text); 

                // When the table has no rows (for example after an offline load), the row lookup
                // throws and control falls to the XML answers.
                msg_builder(click.Text + "\n\n" + Convert.ToString(table.Rows[Convert.ToInt32(click.Tag)][2]));

                // Runs after the message is shown, so a database failure here also lands in the
                // fallback branch.
                Connect_db("UPDATE support_faq_stat SET " + faq_stat[stat] + "=" + faq_stat[stat] + "+1 WHERE id = 0");
            }
            // Получение вопроса из xml
            catch
            {
                try
                {
                    questions.Add(click.Text);

                    msg_builder(click.Text + "\n\n" + answers[Convert.ToInt32(click.Tag)]);
                }
                catch
                {
                    msg_builder("Не удалось загрузить частые вопросы, требуется соединение с интернетом.");
                }
            }
        }

        public string GetUrl(string address)
        {
            using (var client = new WebClient())
            {
                // Sends the current Windows credentials, letting servers that require NTLM accept
                // the request.
                client.Credentials = CredentialCache.DefaultNetworkCredentials;  // для соединений с ntlm авторизацией
                return client.DownloadString(address);
            }
        }

        private void Xml_export()
        {
            try
            {
                url_web = Properties.Settings.Default.XmlDataUrl;

                result_web = GetUrl(url_web);

                // Блок кодировки
                String[] textarea_tags = { "<textarea>", "</textarea>" };
                // For "head<textarea>X</textarea>tail" the pieces are head, X and tail, so index 1
                // is the XML. Empty pieces are dropped, so a page that opens with the tag shifts
                // what sits at index 1.
                String[] divide = result_web.Split(textarea_tags, StringSplitOptions.RemoveEmptyEntries);

                XmlDocument myXml = new XmlDocument();
                // With no resolver, external DTDs and entities in the downloaded XML are not
                // fetched.
                myXml.XmlResolver = null;

                // Takes the text's bytes in the system default encoding and reads them back as
                // UTF-8.
                byte[] page_bytes = Encoding.Default.GetBytes(divide[1]);
                divide[1] = Encoding.UTF8.GetString(page_bytes);


                myXml.LoadXml(divide[1].Trim());
                // Overwrites the cache that LoadXML reads when the window is offline.
                myXml.Save(System.Environment.CurrentDirectory +  "/ofline_faq.xml");

                // Exceptions stay inside this method, so in FAQ_Load only Faq_load can trigger the
                // offline branch.
                Environment.ExitCode = 1;
            }
            catch
            {
                Environment.ExitCode = 0;
            }
            
        }

        private void Connect_db(string sql_string, params MySqlConnector.MySqlParameter[] parameters)
        {
            // Отправка данных в базу
            DB db = new DB();
            MySqlConnector.MySqlDataAdapter dataAdapter = new MySqlConnector.MySqlDataAdapter();
            MySqlConnector.MySqlCommand command = new MySqlConnector.MySqlCommand(sql_string, db.getConnection());
            command.Parameters.AddRange(parameters);
            dataAdapter.SelectCommand = command;
            // Results are added to the shared table rather than replacing it; UPDATE and INSERT
            // statements add no rows. If Fill throws, the exception propagates before
            // closeConnection runs, and callers treat it as being offline.
            dataAdapter.Fill(table);

            db.closeConnection();
        }

        private void Faq_load()
        {
            Connect_db("SELECT * FROM `support_faq`");
            List<Control> faq_list = new List<Control> { faq1, faq2, faq3, faq4, faq5, faq6 };

            // Присваивание Label'ов значениям из базы
            for (int i = 0; i < faq_list.Count; i++)
            {
                // Fewer than six rows throws IndexOutOfRangeException, which callers handle as
                // offline; labels filled before that keep their new text.
                faq_list[i].Text = Convert.ToString(table.Rows[i][1]);
            }
        }

        private void FAQ_Load(object sender, EventArgs e)
        {
            // Автовысота поля
            que_autoheight = que_text.Height;

            // Any exception from the database load switches the window to the offline status and
            // the cached XML.
            try
            {
                // Получение данных  xml-файла
                Xml_export();

                // Получение данных из датабазы
                Faq_load();

                // Установка значения статуса подключения
                con_header.Text = "Онлайн";
                connect_view.ForeColor = System.Drawing.Color.LimeGreen;
            }
            catch
            {
                // Перезапись статуса подключения интернета
                msg_builder("Извините, кажется, отсутвует соединение с интернетом :(" +
                    "\n\n" + "Вы можете посмотреть частые вопросы, но для того, чтобы задать вопрос, необходимо подключение к интернету.");
                con_header.Text = "Офлайн";
                connect_view.ForeColor = System.Drawing.Color.Red;

                LoadXML();
            }
                // The greeting follows any offline notice, so it is always the last bubble shown
                // on load.
                msg_builder( "Доброго времени суток! " + "\n\n" +
                    "Это диалоговое окно, где Вы можете задать интересующий Вас вопрос, а наш алгоритм попробует на него ответить." +
                    "\n" + "Просто напишите предложение и нажмите отправить. Можете ознакомиться с частозадаваемыми вопросами в меню слева." +
                    "\n\n" + "Также, Вы можете поставить оценку приложения, набрав число от 1 до 5. Нам важно знать Ваше мнение.");
        }

        private void LoadXML()
        {
            try
            {
                List<Control> faq_list = new List<Control> { faq1, faq2, faq3, faq4, faq5, faq6 };
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(System.Environment.CurrentDirectory + "/ofline_faq.xml");
                foreach (XmlNode xnode in xDoc.DocumentElement)
                {
                    // Each child of the root needs id, question and sentence elements; an id
                    // outside 1 to 6 throws and falls into the offline message below.
                    int id = int.Parse(xnode["id"].InnerText);
                    string question = xnode["question"].InnerText;
                    string answer = xnode["sentence"].InnerText;

                    faq_list[id - 1].Text = question;
                    // The answers list is only appended to, and each send click while offline
                    // reloads it.
                    // Entries from the first load stay at indexes 0 to 5.
                    answers.Add(answer);
                    
                }


            }
            catch
            {
                // Перезапись статуса подключения интернета
                msg_builder("Не удалось загрузить частые вопросы, требуется соединение с интернетом.");
                con_header.Text = "Офлайн";
                connect_view.ForeColor = System.Drawing.Color.Red;
            }
        }

        private void Send_msg()
        {
            // Получение ответа от сервиса
            string url_web = Properties.Settings.Default.AnswerUrl;
            
            // The text is trimmed, lowercased and URL-escaped before it goes into the query
            // string; the stored wrong question keeps its original case.
            System.IO.Stream ioStr = System.Net.WebRequest.Create(url_web + "?msg=" + Uri.EscapeDataString(que_text.Text.Trim().ToLower())).GetResponse().GetResponseStream();
            System.IO.StreamReader sReader = new System.IO.StreamReader(ioStr);

            response = sReader.ReadToEnd();
            sReader.Close();

            Console.WriteLine(response);

            // Обработка JSON
            JObject joResponse = JObject.Parse(response);
            Console.WriteLine(joResponse);
            
            string answer = (string)joResponse["Answer"];
            // A "wrong" status logs the question and increments ans_wrong; any other status
            // increments ans_right.
            if ((string)joResponse["Status"] == "wrong") 
            {
                Connect_db("INSERT INTO `support_que_wrong` (`id`, `question`) VALUES (NULL, @question)",
                    new MySqlConnector.MySqlParameter("@question", que_text.Text.Trim()));
                Connect_db("UPDATE support_app_rating SET `ans_wrong` = `ans_wrong` + 1 WHERE id = 1");
            }
            else
            {
                Connect_db("UPDATE support_app_rating SET `ans_right` = `ans_right` + 1 WHERE id = 1");
            }

            questions.Add(que_text.Text);
            msg_builder(que_text.Text + "\n\n" + answer);


            // Reloads the question labels, so a successful send also refreshes them and restores
            // the online status.
            Faq_load();
            con_header.Text = "Онлайн";
            connect_view.ForeColor = System.Drawing.Color.LimeGreen;
            

        }
        private void Get_send()
        {

            // Blank or whitespace-only input is ignored without clearing the box.
            if (que_text.Text.Trim() != "")
            {
                try
                {
                    // Отправка и получение ответа на вопрос
                    if (que_text.Text.Trim() == "1" || que_text.Text.Trim() == "2" || que_text.Text.Trim() == "3" || que_text.Text.Trim() == "4" || que_text.Text.Trim() == "5")
                    {
                        if (rated == true)
                        {
                            msg_builder("Вы уже поставили оценку нашего приложения NORSAVIA-support.");
                        }
                        else
                        {
                            rated = true;
                            Send_msg();
                        }
                    }
                    else
                    {
                        Send_msg();
                    }
                }
                catch
                {
                    // Перезапись статуса подключения интернета
                    msg_builder("Не удалось получить ответ. Возможно, отсутствует соединение с интернетом :(" +
                    "\n\n" + "Попробуйте задать вопрос еще раз или проверить соединение.");
                    con_header.Text = "Офлайн";
                    connect_view.ForeColor = System.Drawing.Color.Red;
                }
                finally
                {
                    // Очищить поле после ввода
                    que_text.Clear();
                    // Restores the one-line height that que_text starts with.
                    que_text.Height = 31;
                } 

            }
        }
        private void btn_send_Click(object sender, EventArgs e)
        {
             Get_send();
             // The status label's text is the only offline signal; this reload runs only after a
             // click, not after Enter.
             if (con_header.Text == "Офлайн")
                 LoadXML();
        }

        private void faq1_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private void que_text_KeyDown(object sender, KeyEventArgs e)
        {
            // Only KeyCode is checked, so Shift+Enter also sends.
            if (e.KeyCode == Keys.Return)
            {
                Get_send();
                e.Handled = true;
            }
        }

        private void que_text_ContentsResized(object sender, ContentsResizedEventArgs e)
        {
            RichTextBox que = sender as RichTextBox;
            // Grows the input with its text plus 10 px, so content 40 px tall gives a 50 px box,
            // until Get_send resets it.
            que.Height = e.NewRectangle.Height + 10;
        }
    }
}
