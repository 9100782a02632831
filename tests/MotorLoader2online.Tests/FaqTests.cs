using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using MotorLoader2_online;
using MotorLoader2_online.Properties;
using MySqlConnector;
using TG_sender;
using Xunit;

namespace MotorLoader2online.Tests
{
    /// <summary>
    /// Starts the local stand-in (stubs/faq_server.py) on port 18381; the database is the local
    /// MariaDB that .ci/run starts and seeds with MotorLoader2online/faq_schema.sql.
    /// </summary>
    public class StandIn : IDisposable
    {
        public const string Url = "http://127.0.0.1:18381";
        /// <summary>
        /// A unique file per fixture keeps records from other runs out, so the last line is always
        /// this run's latest message.
        /// </summary>
        public readonly string Record = Path.Combine(Path.GetTempPath(), "faq-telegram-" + Guid.NewGuid().ToString("N") + ".jsonl");
        public readonly string Root;
        private readonly Process server;

        public StandIn()
        {
            Root = AppContext.BaseDirectory;
            // This walks up from the test binaries to the repository root, the first folder
            // holding "stubs". Past the file-system root GetDirectoryName gives null and
            // Path.Combine throws, so the loop cannot run forever.
            while (!Directory.Exists(Path.Combine(Root, "stubs")))
            {
                Root = Path.GetDirectoryName(Root.TrimEnd('/', '\\'));
            }
            server = Process.Start(new ProcessStartInfo("python3", $"stubs/faq_server.py --port 18381 --record {Record}")
            {
                WorkingDirectory = Root,
                UseShellExecute = false
            });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 18381)) break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // These settings are changed in memory only and must be set before any FAQ window is
            // created. Tests that change them restore them in finally, because every test in the
            // process shares Settings.Default.
            Settings.Default["XmlDataUrl"] = Url + "/xml-data";
            Settings.Default["AnswerUrl"] = Url + "/norsavia-api";
            Settings.Default["TelegramApiUrl"] = Url;
        }

        public void Dispose()
        {
            // The process is waited for after Kill so the port is free before another fixture
            // starts a server on it.
            server.Kill();
            server.WaitForExit();
        }
    }

    /// <summary>
    /// xUnit shares one StandIn across all tests of this class and runs those tests one after
    /// another.
    /// </summary>
    public class FaqTests : IClassFixture<StandIn>, IDisposable
    {
        private readonly StandIn standIn;
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "faq-" + Guid.NewGuid().ToString("N"));
        private readonly List<Form> forms = new List<Form>();

        public FaqTests(StandIn standIn)
        {
            this.standIn = standIn;
            Directory.CreateDirectory(dir);
            // The form reads and writes ofline_faq.xml relative to the current directory, so each
            // test gets its own empty folder.
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            // The list is copied first because disposing a form removes it from
            // Application.OpenForms, and changing that collection while enumerating it would
            // throw.
            foreach (Form form in Application.OpenForms.Cast<Form>().Concat(forms).ToList())
            {
                form.Dispose();
            }
            Environment.CurrentDirectory = oldDirectory;
        }

        private static object Query(string sql, params MySqlParameter[] parameters)
        {
            using (var connection = new MySqlConnection(Settings.Default.DbConnection))
            {
                connection.Open();
                var command = new MySqlCommand(sql, connection);
                command.Parameters.AddRange(parameters);
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Column and table names are spliced into the SQL unescaped; every caller passes constant
        /// names from this file. The stat counters sit in row 0 and the rating counters in row 1.
        /// </summary>
        private static int Count(string column, string table = "support_app_rating", int id = 1) =>
            Convert.ToInt32(Query($"SELECT `{column}` FROM `{table}` WHERE id = @id", new MySqlParameter("@id", id)));

        private static T Get<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

        /// <summary>
        /// Calling the protected On* method raises the event as a user action would, without a
        /// message loop. The call dispatches virtually, so overrides in the control's class still
        /// run.
        /// </summary>
        private static void Invoke(Control control, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });

        private FAQ Open()
        {
            var faq = new FAQ();
            forms.Add(faq);
            faq.Show();
            // The Load handler runs on the first Show. DoEvents processes the queued messages so
            // the questions are in place before any assert.
            Application.DoEvents();
            return faq;
        }

        /// <summary>The chat bubbles' texts, newest first.</summary>
        private static List<string> Messages(FAQ faq) =>
            Get<Panel>(faq, "panel_message").Controls.OfType<Panel>().Select(p => p.Controls.OfType<RichTextBox>().First().Text).ToList();

        private static void Type(FAQ faq, string text, bool enter)
        {
            Get<RichTextBox>(faq, "que_text").Text = text;
            if (enter)
                Invoke(Get<RichTextBox>(faq, "que_text"), "OnKeyDown", new KeyEventArgs(Keys.Return));
            else
                Invoke(Get<Button>(faq, "btn_send"), "OnClick", EventArgs.Empty);
        }

        private static string[] Labels(FAQ faq) =>
            new[] { "faq1", "faq2", "faq3", "faq4", "faq5", "faq6" }.Select(n => Get<Label>(faq, n).Text).ToArray();

        [Fact]
        public void Start_ShowsTheSixQuestionsOfTheDatabaseOnline()
        {
            FAQ faq = Open();

            for (int i = 0; i < 6; i++)
            {
                Assert.Equal(Query("SELECT question FROM support_faq ORDER BY id LIMIT 1 OFFSET " + i), Labels(faq)[i]);
            }
            Assert.Equal("Онлайн", Get<Label>(faq, "con_header").Text);
            // The load also refreshes the offline file from the support site.
            Assert.Equal(Labels(faq), XDocument.Load("ofline_faq.xml").Root.Elements().Select(e => e.Element("question").Value));
        }

        [Fact]
        public void Start_WithoutDatabase_LoadsTheQuestionsFromTheSavedXmlOffline()
        {
            string connection = Settings.Default.DbConnection, xmlUrl = Settings.Default.XmlDataUrl;
            // Port 1 makes the connection fail at once instead of waiting for a timeout.
            Settings.Default["DbConnection"] = "Server=127.0.0.1;Port=1;User ID=faq;Password=faq;Database=support";
            Settings.Default["XmlDataUrl"] = "http://127.0.0.1:1/xml-data";
            try
            {
                new XElement("faq", Enumerable.Range(1, 6).Select(i => new XElement("item",
                    new XElement("id", i), new XElement("question", "Q" + i), new XElement("sentence", "A" + i)))).Save("ofline_faq.xml");
                FAQ faq = Open();

                Assert.Equal(new[] { "Q1", "Q2", "Q3", "Q4", "Q5", "Q6" }, Labels(faq));
                Assert.Equal("Офлайн", Get<Label>(faq, "con_header").Text);
                Assert.Contains(Messages(faq), m => m.StartsWith("Извините, кажется, отсутвует соединение"));

                Invoke(Get<Label>(faq, "faq4"), "OnClick", EventArgs.Empty);
                Assert.Equal("Q4\n\nA4", Messages(faq)[0]);

                // With no saved file either, the window says that it could not load the questions.
                File.Delete("ofline_faq.xml");
                faq = Open();
                Assert.Equal("Офлайн", Get<Label>(faq, "con_header").Text);
                Assert.Contains(Messages(faq), m => m.StartsWith("Не удалось загрузить частые вопросы"));
            }
            finally
            {
                Settings.Default["DbConnection"] = connection;
                Settings.Default["XmlDataUrl"] = xmlUrl;
            }
        }

        [Fact]
        public void ClickingAQuestion_ShowsItsAnswerAndCountsIt()
        {
            FAQ faq = Open();
            // Counter columns are named after the question labels, so faq3 counts in "three".
            // "one" is read to check that only the clicked counter moves.
            int three = Count("three", "support_faq_stat", 0), one = Count("one", "support_faq_stat", 0);

            Invoke(Get<Label>(faq, "faq3"), "OnClick", EventArgs.Empty);

            Assert.Equal(Labels(faq)[2] + "\n\n" + Query("SELECT answer FROM support_faq ORDER BY id LIMIT 1 OFFSET 2"), Messages(faq)[0]);
            Assert.Equal(three + 1, Count("three", "support_faq_stat", 0));
            Assert.Equal(one, Count("one", "support_faq_stat", 0));

            // The header "Частые вопросы" is no question: clicking it shows and counts nothing.
            int shown = Messages(faq).Count;
            Invoke(Get<Label>(faq, "faq_header"), "OnClick", EventArgs.Empty);
            Assert.Equal(shown, Messages(faq).Count);
            Assert.Equal(one, Count("one", "support_faq_stat", 0));
        }

        [Fact]
        public void TypedQuestion_IsAnsweredByTheServiceAndCounted()
        {
            FAQ faq = Open();
            int right = Count("ans_right"), wrong = Count("ans_wrong");

            Type(faq, "Как обновить прошивку?", enter: true);
            Assert.Equal("Как обновить прошивку?\n\n" + Query("SELECT answer FROM support_faq WHERE question LIKE '%прошивку%'"), Messages(faq)[0]);
            Assert.Equal(right + 1, Count("ans_right"));
            Assert.Equal("", Get<RichTextBox>(faq, "que_text").Text);

            // The Guid makes the question unique, so exactly one matching row exists even when the
            // database kept rows from earlier runs.
            string question = "Какая погода завтра " + Guid.NewGuid().ToString("N");
            Type(faq, question, enter: false);
            Assert.Equal(wrong + 1, Count("ans_wrong"));
            // MySqlConnector returns COUNT(*) as a long, so the expected value must be 1L for the
            // boxed values to compare equal.
            Assert.Equal(1L, Query("SELECT COUNT(*) FROM support_que_wrong WHERE question = @q", new MySqlParameter("@q", question)));
            Assert.Equal("Онлайн", Get<Label>(faq, "con_header").Text);

            // An empty question does nothing.
            int shown = Messages(faq).Count;
            Type(faq, "   ", enter: true);
            Assert.Equal(shown, Messages(faq).Count);
            Assert.Equal(right + 1, Count("ans_right"));
        }

        [Fact]
        public void Rating_IsAcceptedOncePerWindow()
        {
            FAQ faq = Open();
            int right = Count("ans_right");

            Type(faq, "5", enter: true);
            Assert.Equal(right + 1, Count("ans_right"));

            // The spaces check that a padded rating still counts as a rating, which is refused the
            // second time.
            Type(faq, " 4 ", enter: true);
            Assert.Equal("Вы уже поставили оценку нашего приложения NORSAVIA-support.", Messages(faq)[0]);
            Assert.Equal(right + 1, Count("ans_right"));
        }

        [Fact]
        public void AnswerServiceDown_SaysSoAndGoesOffline()
        {
            string answerUrl = Settings.Default.AnswerUrl;
            Settings.Default["AnswerUrl"] = "http://127.0.0.1:1/norsavia-api";
            try
            {
                FAQ faq = Open();
                Type(faq, "Как обновить прошивку?", enter: true);
                Assert.StartsWith("Не удалось получить ответ", Messages(faq)[0]);
                Assert.Equal("Офлайн", Get<Label>(faq, "con_header").Text);
            }
            finally
            {
                Settings.Default["AnswerUrl"] = answerUrl;
            }
        }

        [Fact]
        public void TypedQuestionAfterAnFaqItem_StaysOnlineAndIsTheOneNotResolvedSends()
        {
            // The offline file cannot be saved (the site is away) while the database works.
            string xmlUrl = Settings.Default.XmlDataUrl;
            Settings.Default["XmlDataUrl"] = "http://127.0.0.1:1/xml-data";
            try
            {
                FAQ faq = Open();
                Invoke(Get<Label>(faq, "faq2"), "OnClick", EventArgs.Empty);
                Type(faq, "Как обновить прошивку?", enter: false);
                Assert.Equal("Онлайн", Get<Label>(faq, "con_header").Text);
                Assert.StartsWith("Как обновить прошивку?", Messages(faq)[0]);

                // The bubble is found by its text rather than by position. Its only Label is the
                // "not resolved" link.
                Panel answer = Get<Panel>(faq, "panel_message").Controls.OfType<Panel>().First(p => p.Controls.OfType<RichTextBox>().First().Text.StartsWith("Как обновить прошивку?"));
                Invoke(answer.Controls.OfType<Label>().Single(), "OnClick", EventArgs.Empty);
                Assert.Equal("Как обновить прошивку?", Application.OpenForms.OfType<Send_logs>().Single().question);
            }
            finally
            {
                Settings.Default["XmlDataUrl"] = xmlUrl;
            }
        }

        private int Export(string xmlDataUrl)
        {
            // The program runs from a copy whose config points the support site at xmlDataUrl.
            string bin = Path.Combine(dir, "bin"), exe = Path.Combine(bin, "MotorLoader2online.exe");
            Directory.CreateDirectory(bin);
            // Only this copy reads the changed config, so the test process's own settings stay
            // untouched.
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Append(typeof(FAQ).Assembly.Location))
            {
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
            }
            XDocument config = XDocument.Load(Path.Combine(standIn.Root, "MotorLoader2online", "App.config"));
            config.Descendants("setting").Single(s => (string)s.Attribute("name") == "XmlDataUrl").Element("value").Value = xmlDataUrl;
            config.Save(exe + ".config");

            // The working directory is the test folder, so ofline_faq.xml lands where the asserts
            // look for it.
            var run = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" export") { WorkingDirectory = dir, UseShellExecute = false });
            if (!run.WaitForExit(60000))
            {
                run.Kill();
                Assert.Fail("the export did not end");
            }
            // The export run reports success with exit code 1 and failure with 0, the reverse of
            // the usual convention; the asserts below rely on exactly this.
            return run.ExitCode;
        }

        [Fact]
        public void Export_SavesTheSitesXmlAndExitsWith1()
        {
            Assert.Equal(1, Export(StandIn.Url + "/xml-data"));
            var items = XDocument.Load("ofline_faq.xml").Root.Elements().ToList();
            Assert.Equal(Enumerable.Range(1, 6).Select(i => i.ToString()), items.Select(e => e.Element("id").Value));
            Assert.Equal(Query("SELECT answer FROM support_faq ORDER BY id LIMIT 1"), items[0].Element("sentence").Value);

            // Without the site the export fails with 0 and the saved file stays.
            Assert.Equal(0, Export("http://127.0.0.1:1/xml-data"));
            Assert.Equal(6, XDocument.Load("ofline_faq.xml").Root.Elements().Count());
        }

        [Fact]
        public void NotResolved_SendsTheQuestionAndTheMessageToTheTelegramChat()
        {
            FAQ faq = Open();
            Invoke(Get<Label>(faq, "faq2"), "OnClick", EventArgs.Empty);
            Label notResolved = Get<Panel>(faq, "panel_message").Controls.OfType<Panel>().First().Controls.OfType<Label>().Single();
            Assert.Equal("Вопрос не решен?", notResolved.Text);

            Invoke(notResolved, "OnClick", EventArgs.Empty);
            Send_logs sender = Application.OpenForms.OfType<Send_logs>().Single();
            Get<TextBox>(sender, "message").AppendText("Кнопка неактивна");
            Invoke(Get<Button>(sender, "btn_send"), "OnClick", EventArgs.Empty);

            var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadLines(standIn.Record).Last());
            Assert.Equal(123456789L, (long)json["chat"]["id"]);
            // Environment.NewLine is used here, while the chat bubbles use "\n\n".
            Assert.Equal(Labels(faq)[1] + Environment.NewLine + Environment.NewLine + "Кнопка неактивна", (string)json["text"]);
        }
    }
}
