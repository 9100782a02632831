/*
 * Runs a form that registers a connected phone with a web server and then prints a label for it
 * through the BarTender print engine. OnDeviceSelected loads the per-serial settings from
 * MelreLor.dat, checks the device against them, derives the user name and password, and enables
 * the action button in Register mode. Each button press posts the credentials asynchronously to
 * URL/api/login. When the server answers "OK", the completion handler either switches the button
 * to Print mode or prints the label that PrintIMEILabel has already opened. The BarTender engine
 * and the open label document are shared across calls and released when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Seagull.BarTender.Print;

namespace MelreLor
{
    public partial class DeviceRegistration : Form
    {
        /// <summary>
        /// Chooses the state of the action button: None clears the info box and disables the
        /// button, Register and Print set the button text that buttonAction_Click compares against.
        /// </summary>
        enum ActionType
        {
            None        = 0,
            Register    = 1,
            Print       = 2
        };

        /// <summary>
        /// Root of the XML in MelreLor.dat, holding the list of known devices and the named groups
        /// of check settings they refer to.
        /// </summary>
        [XmlRoot(ElementName = "RegDeviceTypeSettings")]
        public class RegDeviceTypeSettings
        {

            [XmlElement(ElementName = "RegDevices")]
            public RegDevices RegDevices { get; set; }
            [XmlElement(ElementName = "CheckSettingsList")]
            public CheckSettingsList CheckSettingsList { get; set; }
        }

        [XmlRoot(ElementName = "RegDevices")]
        public class RegDevices
        {

            [XmlElement(ElementName = "RegDevice")]
            public List<RegDevice> RegDevice { get; set; }
        }

        /// <summary>
        /// One known device, matched on Serial; CheckSettings holds the Name of a CheckSettings
        /// group, and LabelPath points to the .btw template used for its label.
        /// </summary>
        public class RegDevice
        {
            [XmlAttribute(AttributeName = "Serial")]
            public string Serial { get; set; }
            [XmlAttribute(AttributeName = "ProductName")]
            public string ProductName { get; set; }
            [XmlAttribute(AttributeName = "LabelPath")]
            public string LabelPath { get; set; }
            [XmlAttribute(AttributeName = "CheckSettings")]
            public string CheckSettings { get; set; }
        }

        [XmlRoot(ElementName = "CheckSettingsList")]
        public class CheckSettingsList
        {
            [XmlElement(ElementName = "CheckSettings")]
            public List<CheckSettings> CheckSettings { get; set; }
        }

        /// <summary>
        /// A named group of Name/Value checks; CheckDeviceSettings acts only on entries named
        /// "MinimumMemory".
        /// </summary>
        [XmlRoot(ElementName = "CheckSettings")]
        public class CheckSettings
        {
            [XmlAttribute(AttributeName = "Name")]
            public string Name { get; set; }

            [XmlElement(ElementName = "CheckSetting")]
            public List<CheckSetting> CheckSetting { get; set; }
        }

        public class CheckSetting
        {
            [XmlAttribute(AttributeName = "Name")]
            public string Name { get; set; }
            [XmlAttribute(AttributeName = "Value")]
            public string Value { get; set; }
        }

        /// <summary>
        /// Shape of the JSON returned by the login endpoint; only Status is read, and only the
        /// exact value "OK" counts as success.
        /// </summary>
        public class Response
        {
            public string Status { get; set; }
            public object Data { get; set; }
            public DateTime Date { get; set; }
        }

        /// <summary>
        /// Created on first print and reused for every later label; stopped in
        /// DeviceRegistration_FormClosing.
        /// </summary>
        Seagull.BarTender.Print.Engine btEngine = null;
        /// <summary>
        /// The label currently open in the engine. It is non-null between PrintIMEILabel and the
        /// close after a successful print, and its being set decides whether a successful reply
        /// prints or only switches to Print mode.
        /// </summary>
        LabelFormatDocument labelFormat = null;
        /// <summary>
        /// Set to a non-null string on every PrintIMEILabel call, which lets the completion handler
        /// close the label after printing.
        /// </summary>
        string lastBTWPath = null;

        /// <summary>
        /// Reloaded from MelreLor.dat on every OnDeviceSelected, so edits to the file apply to the
        /// next device that connects.
        /// </summary>
        public RegDeviceTypeSettings RegDeviceSettings { get; private set; }
        public string URL { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }
        public Device Device { get; private set; }
        public string Serial { get; private set; }
        public string IMEI { get; private set; }
        public string IMSI { get; private set; }
        public string Number { get; private set; }

        public DeviceRegistration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any failure to open or parse the file propagates to the caller, because nothing here
        /// catches it. FileShare.None stops other processes from opening the file while it is read.
        /// </summary>
        private void LoadRegDeviceSettings(string connectionString)
        {
            string path = Program.AppPath + "\\" + @"MelreLor.dat";
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
            XmlSerializer xmlFormat = new System.Xml.Serialization.XmlSerializer(typeof(RegDeviceTypeSettings), new Type[] { typeof(RegDevices) });
            RegDeviceSettings = (RegDeviceTypeSettings)xmlFormat.Deserialize(fs);
            fs.Close();
        }

        /// <summary>
        /// The literal button texts set here must stay identical to those tested in
        /// buttonAction_Click, or a click does nothing.
        /// </summary>
        private void SetActionType(ActionType actionType)
        {
            if (actionType == ActionType.Register)
            {
                buttonAction.Text = "5. ลงทะเบียน";
                buttonAction.Enabled = true;
            }
            else if (actionType == ActionType.Print)
            {
                labelDeviceType.Text = "กดพิมพ์ป้ายเรียบร้อยแล้ว";
                buttonAction.Text = "5. พิมพ์ป้ายโทรศัพท์";
                buttonAction.Enabled = true;
            }
            else if (actionType == ActionType.None)
            {
                richTextBoxInfo.Clear();
                buttonAction.Enabled = false;
            }
        }

        /// <summary>
        /// Returns false and leaves the button as it was when the settings check fails, when a
        /// reported SIM status is not "Ready", or when no ESN was read. Otherwise it stores the
        /// derived identity in the properties and returns true.
        /// </summary>
        public bool OnDeviceSelected(Device device)
        {
            Device = device;

            LoadRegDeviceSettings(textBoxConnectionString.Text);

            // An empty string means every check passed; any other value is the warning to show.
            string warning = CheckDeviceSettings(device);
            if (warning != "")
            {
                linkLabelIMSI.Visible = false;
                linkLabelDevice.Visible = true;
                ClearDeviceInfo();
                AddWarningText(warning);
                return false;
            }

            // A device that reports no SIM key skips this check entirely; only a reported status
            // other than "Ready" blocks registration.
            if (device.Properties.ContainsKey("SIM"))
            {
                string status = (string)device.Properties["SIM"];
                if (status == null || status != "Ready")
                {
                    MessageBox.Show("กรุณา เสียบ ซิมการ์ด แล้ว เชื่อมต่อเครื่อง กับคอมพิวเตอร์อีกครั้ง", "ข้อความจากระบบ", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            string serial = (string)device.Properties["Serial Number"];
            string esn = (string)device.Properties["ESN"];
            if (esn == null)
            {
                MessageBox.Show("พบ Serial เครื่อง แต่ว่า ไม่อ่าน ข้อมูลเบอร์โทรศัพท์ได้ ให้ถอดแบต แล้ว เสียบสายสื่อสารเข้าคอมพิวเตอร์อีกครั้ง", "ข้อความจากระบบ", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Removes every "A0000" and then every remaining "0000" run, wherever they occur. For
            // example, "A00001234567" becomes "1234567".
            string imei = esn.Replace("A0000", "").Replace("0000", "");
            string imsi = (string)device.Properties["MSISDN"];
            string number = (string)device.Properties["Phone Number"];

            URL         = textBoxConnectionString.Text;

            // With no MSISDN the user is empty. Otherwise the checkbox picks the MSISDN minus its
            // first three characters, or the IMEI minus its first two, so "1234567" gives "34567".
            // Either Substring throws when the string is shorter than the cut.
            User        = (imsi == null) ? "" : checkBoxUserSIMCard.Checked ? imsi.Substring(3) : imei.Substring(2);
            // A 32-character lowercase hex digest of a fixed prefix joined to the derived IMEI;
            // RegisterIMEI recomputes the same value.
            Password    = CalculateMD5Hash("NORSAVIA" + imei);

            Serial      = (string)device.Properties["Serial Number"];
            IMEI        = esn.Replace("A0000", "").Replace("0000", "");
            IMSI        = (string)device.Properties["MSISDN"];
            Number      = (string)device.Properties["Phone Number"];

            // Passing empty strings rather than null for user and date still appends "User:" and
            // "Date:" lines, with nothing after the colon.
            ShowDeviceInfo(serial, imei, imsi, number, "", "");

            AddWarningText("เช็กข้อมูลโทรศัพท์ ให้ถูกต้องเรียบร้อยแล้ว จึงคลิก ปุ่ม \"ลงทะเบียน\" หรือ หมายเลข IMEI ของโทรศัพท์ให้เรียบร้อยก่อน จึงกดคลิก ปุ่ม \"ลงทะเบียน\"");

            SetActionType(ActionType.Register);

            return true;
        }

        public void OnDeviceRemoved(Device device)
        {
            SetActionType(ActionType.None);
        }

        /// <summary>
        /// Sends the login form without waiting for the reply. registerDevice selects the
        /// "Register" or "Print" mode value, and WebClient_UploadValuesCompleted decides what
        /// happens next. Exceptions raised while building or starting the request are shown as
        /// warnings instead of being thrown.
        /// </summary>
        private void RegisterIMEI(string serial, string imei, string imsi, bool registerDevice)
        {
            try
            {
                string password = CalculateMD5Hash("NORSAVIA" + imei);
                string user = "";

                // When imsi is null the user stays empty, and the request is still sent with an
                // empty username.
                if (imsi != null)
                {
                    if (checkBoxUserSIMCard.Checked)
                        user = imsi.Substring(3);
                    else
                        user = imei.Substring(2);
                }

                // Custom format strings use the current culture's calendar, so a culture whose
                // default calendar is not Gregorian changes the year digits sent.
                string date = DateTime.Today.ToString("yyyy-MM-dd");

                var url = URL + "/api/login";

                WebClient wc = new WebClient();
                // A new WebClient is made per call, so each request has exactly one handler
                // attached.
                wc.UploadValuesCompleted += WebClient_UploadValuesCompleted;
                if (Device != null)
                    Device.Properties["Phone Name"] = "Phone";

                var parameters = new NameValueCollection();
                parameters.Add("username", user);
                parameters.Add("date", date);
                parameters.Add("Password", password);
                parameters.Add("mode", (registerDevice)?"Register":"Print");

                // Device goes along as the user token. When started from the UI thread, WebClient
                // raises the completed event back on that thread, so the handler can touch
                // controls.
                wc.UploadValuesAsync(new Uri(url), "POST", parameters, Device);

                // Appended as soon as the request is queued, before the server has answered.
                AddWarningText("อุปกรณ์ถูกล้งทะเบียน เรียบร้อยแล้ว โปรดรอพิมพ์ป้าย เดี๋ยวนี้");
            }
            catch (Exception ex)
            {
                AddWarningText(ex.Message);
            }
        }

        private void WebClient_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            bool success = false;

            try
            {
                var json = System.Text.Encoding.Default.GetString(e.Result);
                var response = JsonConvert.DeserializeObject<Response>(json);
                string message = response.Status;
                if (message == "OK")
                {
                    // A label is open here only in the Print flow, where buttonAction_Click called
                    // CreateDeviceLabel before sending. In the Register flow it is null, so the
                    // button switches to Print mode instead.
                    if (labelFormat != null)
                    {
                        labelFormat.Print();

                        AddWarningText("ลงทะเบียน และ ทำการพิมพ์ป้าย เรียบร้อยแล้ว" + "\r\n" + "แกะพลาสติกกันกระแทก แล้วเสียบซิมการ์ดกลับเข้าเครื่อง ไปเรื่อยๆ จนกว่าจะพออย่างน้อย ยูเซอร์ชุดเดิมนี้ ได้รับโทรเข้าไปที่โทรศัพท์มือถือ");

                        if (lastBTWPath != null)
                        {
                            // Closing without saving leaves the _temp.btw copy unchanged, and
                            // clearing the field makes the next print open a fresh copy.
                            labelFormat.Close(SaveOptions.DoNotSaveChanges);
                            labelFormat = null;
                        }
                    }
                    else
                        SetActionType(ActionType.Print);
                }
                else
                    AddWarningText(message);


            }
            catch (WebException ex)
            {
                AddWarningText(ex.Message);
            }
            catch (Exception ex)
            {
                AddWarningText((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Returns the digest as two lowercase hex characters per byte, 32 in all; for example,
        /// byte 0x0A becomes "0a".
        /// </summary>
        private string CalculateMD5Hash(string input)
        {
            // Create an instance of the MD5 class
            MD5 md5 = MD5.Create();

            // Convert the input string to a byte array
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);

            // Compute the hash of the input string
            byte[] hashBytes = md5.ComputeHash(inputBytes);

            // Convert the hash to a hexadecimal string
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
                stringBuilder.Append(hashBytes[i].ToString("x2"));

            // Return the hexadecimal string representation of the hash
            return stringBuilder.ToString();
        }

        private void ClearDeviceInfo()
        {
            IMEI = null;
            // Empties the clipboard, which ShowDeviceInfo fills with the IMEI.
            Clipboard.Clear();
            labelDeviceType.Text = "";
            SetActionType(ActionType.None);
        }

        /// <summary>
        /// Rebuilds the info box from scratch, starting with the product name of the matching known
        /// device or an empty line, and then appends one line for each non-null argument.
        /// Clipboard.SetText throws on a null or empty imei; OnDeviceSelected only calls this after
        /// the ESN was read.
        /// </summary>
        private void ShowDeviceInfo(string serial, string imei, string imsi, string number, string user, string date)
        {
            linkLabelDevice.Visible = false;
            Clipboard.SetText(imei);

            labelDeviceType.Text = serial;

            RegDevice regDevice = GetRegDevice(serial);
            if (regDevice != null)
                richTextBoxInfo.Text = regDevice.ProductName;
            else
                richTextBoxInfo.Text = "";

            if (imei != null)
                richTextBoxInfo.AppendText("\r\n" + "IMEI: " + imei);

            // Shows the same value that OnDeviceSelected chose as the user, following the
            // checkbox.
            if (imsi != null)
            {
                if (checkBoxUserSIMCard.Checked)
                    richTextBoxInfo.AppendText("\r\n" + "IMSI: " + imsi + " (User)");
                else
                    richTextBoxInfo.AppendText("\r\n" + "IMEI: " + imei.Substring(2) + " (User)");
            }

            if (number != null)
                richTextBoxInfo.AppendText("\r\n" + "Number: " + number);

            if (user != null)
                richTextBoxInfo.AppendText("\r\n" + "User: " + user);

            if (date != null)
                richTextBoxInfo.AppendText("\r\n" + "Date: " + date);
        }

        /// <summary>
        /// Linear search; when the file lists a serial twice, the first entry wins. Returns null
        /// when no entry matches.
        /// </summary>
        private RegDevice GetRegDevice(string serial)
        {
            foreach (RegDevice rd in RegDeviceSettings.RegDevices.RegDevice)
            {
                if (rd.Serial == serial)
                    return rd;
            }

            return null;
        }

        private void AddWarningText(string text)
        {
            richTextBoxInfo.AppendText("\r\n\r\n" + text);
            richTextBoxInfo.ScrollToCaret();
        }

        private void buttonLabelBrowse_Click(object sender, EventArgs e)
        {
            DialogResult result = openFileDialogBtw.ShowDialog(); // Show the dialog.
            if (result == DialogResult.OK) // Test result.
            {
                textBoxLabelPath.Text = openFileDialogBtw.FileName;
            }
        }

        private void buttonAction_Click(object sender, EventArgs e)
        {
            if (buttonAction.Text == "5. ลงทะเบียน")
                RegisterIMEI(Device.Serial, IMEI, IMSI, true);
            else if (buttonAction.Text == "5. พิมพ์ป้ายโทรศัพท์")
            {
                string labelPath = CreateDeviceLabel(true);
                if (labelPath != null)
                {
                    AddWarningText("อุปกรณ์ถูกส่งไปพิมพ์ป้าย เรียบร้อยแล้ว โปรดรอรับป้าย เดี๋ยวนี้");

                    RegisterIMEI(Device.Serial, IMEI, IMSI, false);
                }
            }       
        }

        /// <summary>
        /// Runs the checks in order: the serial must be known, its named check group must exist,
        /// each MinimumMemory entry must pass, then the device status. The first failure's warning
        /// is returned.
        /// </summary>
        private string CheckDeviceSettings(Device device)
        {
            RegDevice regDevice = GetRegDevice(device.Serial);
            if (regDevice == null)
            {
                return "เตือน: ลาบอนนี้ไม่เคยลงทะเบียน เบอร์โทรนี้ให้ กับทางบริษัทฯ - โปรดติดต่อ บริษัทฯ เพื่อลงทะเบียน";
            }

            CheckSettings checkSettings = GetCheckSettings(regDevice.CheckSettings);
            if (checkSettings == null)
            {
                return "เตือน: ป้ายบันทึก ของบริษัทฯ ไม่สามารถใช้ได้สำหรับ ลาบอนนี้ - โปรดติดต่อ บริษัทฯ เพื่อใช้งานลาบอนนี้";
            }

            foreach (CheckSetting checkSetting in checkSettings.CheckSetting)
            {
                if (checkSetting.Name == "MinimumMemory")
                {
                    // Memory values are expected as text like "512 MB", which becomes "512". Text
                    // that is not a whole number makes Convert.ToInt32 throw.
                    string totalMemoryNumber = ((string)device.Properties["Total Memory"]).Replace("MB", "").Trim();
                    string availableMemoryNumber = ((string)device.Properties["Available Memory"]).Replace("MB", "").Trim();
                    // With a minimum of 256, total "512 MB" passes, but available "128 MB" then
                    // returns the second warning.
                    if (Convert.ToInt32(totalMemoryNumber) < Convert.ToInt32(checkSetting.Value))
                        return "เตือน: เครื่องอาจเป็นเครื่อง Clone เพราะ หน่วยความจำ มากเกินปกติ - ให้คลิก รูป กา เพื่อขอข้อมูลรายละเอียดเพิ่มเติมจาก บริษัทฯ";
                    else if (Convert.ToInt32(availableMemoryNumber) < Convert.ToInt32(checkSetting.Value))
                        return "เตือน: ต้องมี ดุ๊กดิ๊ก ให้ว่างพอๆ กับ จำนวนหน่วยความจำ ของ ถาบอนนี้ ก่อน จึงจะสามารถ ลงทะเบียน เพื่อใช้งาน ถาบอนนี้ ได้";
                }
            }


            // A null status passes, and so do exactly two listed values; any other status blocks
            // registration.
            if (device.Status != null && device.Status != "Success" && device.Status != "ลงทะเบียน ให้ ลาบอนนี้ แล้ว")
            {
                return "เตือน: ลาบอนนี้ ไม่ได้ รายงาน การเช็ก หน่วยความจำว่าง - ให้คลิก รูป กา เพื่อขอข้อมูลรายละเอียดเพิ่มเติมจาก บริษัทฯ";
            }

            return "";
        }

        private CheckSettings GetCheckSettings(string checkSettingsName)
        {
            foreach (var checkSettings in RegDeviceSettings.CheckSettingsList.CheckSettings)
            {
                if (checkSettings.Name == checkSettingsName)
                    return checkSettings;
            }

            return null;
        }

        /// <summary>
        /// The QR/barcode link is URL + "/r.aspx?i=" + User + "&amp;p=" + Password, built from the
        /// values stored by OnDeviceSelected. Returns null when the serial is unknown, and
        /// buttonAction_Click then skips registration.
        /// </summary>
        private string CreateDeviceLabel(bool print = false)
        {
            RegDevice regDevice = GetRegDevice(Device.Serial);
            if (regDevice != null)
            {
                return PrintIMEILabel(regDevice.LabelPath, "ลาบอนนี้ " + regDevice.ProductName, IMEI, URL + "/r.aspx?i=" + User + "&p=" + Password, Number, print);
            }

            return null;
        }

        /// <summary>
        /// Works on a copy of the template so the original .btw is never opened by the engine. It
        /// returns the copy's path, or null when printing is requested but there is no default
        /// printer. It fills and prepares the label but does not print it; that happens in the
        /// upload completion handler.
        /// </summary>
        private string PrintIMEILabel(string btwPath, string productName, string productSN, string productLink, string number, bool print = false)
        {
            // Concatenating with "" turns a null path into an empty string, so lastBTWPath is
            // non-null after any call.
            lastBTWPath = btwPath + "";
            FileStream fs = new FileStream(btwPath, FileMode.Open, FileAccess.Read, FileShare.None);
            var datapacket = new byte[fs.Length];
            fs.Read(datapacket, 0, datapacket.Length);
            fs.Close();

            // For a template at dir\phone.btw the copy is dir\phone_temp.btw. FileMode.Create
            // overwrites a copy left by an earlier run.
            btwPath = Path.GetDirectoryName(btwPath) + "\\" + Path.GetFileNameWithoutExtension(btwPath) + "_temp.btw";
            fs = new FileStream(btwPath, FileMode.Create);
            fs.Write(datapacket, 0, datapacket.Length);
            fs.Close();

            // Closes the previously opened label so only one document is held by the engine at a
            // time.
            if (labelFormat != null)
            {
                labelFormat.Close(SaveOptions.DoNotSaveChanges);
            }

            if (btEngine == null)
                btEngine = new Seagull.BarTender.Print.Engine(true);

            labelFormat = btEngine.Documents.Open(btwPath);
            // These substring names have to exist as named data sources in the .btw template.
            labelFormat.SubStrings["LabonneeName"].Value = productName;

            if (productLink != null)
            {
                labelFormat.SubStrings["barcode1"].Value = productLink;
            }

            labelFormat.SubStrings["text2"].Value = productSN;

            if (number != null)
            {
                labelFormat.SubStrings["text4"].Value = Number;
            }

            if (print)
            {
                Seagull.BarTender.Print.Printers printers = new Seagull.BarTender.Print.Printers();
                Seagull.BarTender.Print.Printer printerObj = printers.Default;
                // Returning here leaves the new label open but without a printer, and
                // buttonAction_Click then does not send the request.
                if (printerObj == null)
                {
                    MessageBox.Show("ไม่พบ เครื่องพิมพ์ลาบอนนี้", "ข้อความ", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return null;
                }

                labelFormat.PrintSetup.PrinterName = printerObj.PrinterName;
            }

            return btwPath;
        }

        /// <summary>
        /// Releases the open label without saving and stops the shared engine, the only place the
        /// engine is shut down.
        /// </summary>
        private void DeviceRegistration_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (labelFormat != null)
                labelFormat.Close(SaveOptions.DoNotSaveChanges);

            if (btEngine != null)
                btEngine.Stop();
        }

        /// <summary>
        /// Keeps URL in step with the text box, so a request uses the current text even before a
        /// device was selected.
        /// </summary>
        private void textBoxConnectionString_TextChanged(object sender, EventArgs e)
        {
            URL = textBoxConnectionString.Text;
        }

        /// <summary>
        /// The two link labels sit at almost the same top-right position, and these handlers swap
        /// which one is visible.
        /// </summary>
        private void linkLabelDevice_Click(object sender, EventArgs e)
        {
            linkLabelIMSI.Visible = true;
            linkLabelDevice.Visible = false;
        }

        private void linkLabelIMSI_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            linkLabelIMSI.Visible = false;
            linkLabelDevice.Visible = true;
        }
    }
}
