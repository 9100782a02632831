// Stand-in for the BarTender print SDK (Seagull.BarTender.Print), which only ships with a BarTender
// install on Windows. It holds the members DeviceRegistration calls. Printing a label appends the
// printer name and the label's named substrings to "<label>.printed.txt" beside the label file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Seagull.BarTender.Print
{
    public enum Result { Success, Failure }

    public enum SaveOptions { DoNotSaveChanges }

    public class Engine
    {
        /// <summary>
        /// start is ignored in this stub. In the BarTender SDK, true starts the BarTender engine
        /// process.
        /// </summary>
        public Engine(bool start)
        {
            Documents = new Documents();
        }

        public Documents Documents { get; private set; }

        public void Stop()
        {
            Documents.CloseAll();
        }
    }

    public class Documents
    {
        readonly List<LabelFormatDocument> open = new List<LabelFormatDocument>();

        public LabelFormatDocument Open(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Label format not found", fileName);
            var document = new LabelFormatDocument(this, Path.GetFullPath(fileName));
            open.Add(document);
            return document;
        }

        internal void Closed(LabelFormatDocument document)
        {
            open.Remove(document);
        }

        internal void CloseAll()
        {
            foreach (var document in open.ToArray())
                document.Close(SaveOptions.DoNotSaveChanges);
        }
    }

    public class LabelFormatDocument
    {
        readonly Documents owner;
        readonly string fileName;

        internal LabelFormatDocument(Documents owner, string fileName)
        {
            this.owner = owner;
            this.fileName = fileName;
            SubStrings = new SubStrings();
            PrintSetup = new PrintSetup();
        }

        public SubStrings SubStrings { get; private set; }
        public PrintSetup PrintSetup { get; private set; }
        bool closed;

        public Result Print()
        {
            if (closed || string.IsNullOrEmpty(PrintSetup.PrinterName))
                return Result.Failure;

            var text = new StringBuilder("Printer=" + PrintSetup.PrinterName + Environment.NewLine);
            foreach (var subString in SubStrings.All)
                text.Append(subString.Name + "=" + subString.Value + Environment.NewLine);
            File.AppendAllText(Path.ChangeExtension(fileName, ".printed.txt"), text + Environment.NewLine);
            return Result.Success;
        }

        public void Close(SaveOptions saveOptions)
        {
            closed = true;
            owner.Closed(this);
        }
    }

    public class SubStrings
    {
        readonly List<SubString> items = new List<SubString>();

        public SubString this[string name]
        {
            get
            {
                var item = items.Find(s => s.Name == name);
                if (item == null)
                    items.Add(item = new SubString(name));
                return item;
            }
        }

        internal IEnumerable<SubString> All
        {
            get { return items; }
        }
    }

    public class SubString
    {
        internal SubString(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Value { get; set; }
    }

    public class PrintSetup
    {
        public string PrinterName { get; set; }
    }

    public class Printers
    {
        /// <summary>
        /// The one printer this engine has: the label file output.
        /// </summary>
        public Printer Default
        {
            get { return new Printer("Label file"); }
        }
    }

    public class Printer
    {
        internal Printer(string printerName)
        {
            PrinterName = printerName;
        }

        public string PrinterName { get; private set; }
    }
}
