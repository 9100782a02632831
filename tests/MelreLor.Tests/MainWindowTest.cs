using System;
using System.IO;
using System.Reflection;

namespace MelreLor.Tests
{
    /// <summary>
    /// A test of the program's windows in a working directory of its own, with the shipped
    /// catalogue; both are put back when it ends. Field reads a window's private field.
    /// </summary>
    public abstract class MainWindowTest : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "melrelor-test-" + Guid.NewGuid().ToString("N"));
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string oldCatalogue = Properties.Settings.Default.CommonXmlFileName;

        protected MainWindowTest()
        {
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            Properties.Settings.Default.CommonXmlFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImmoControl.xml");
        }

        public virtual void Dispose()
        {
            Properties.Settings.Default.CommonXmlFileName = oldCatalogue;
            Environment.CurrentDirectory = oldDirectory;
        }

        /// <summary>The private field of that name on owner's type or one of its base types.</summary>
        internal static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); ; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
        }
    }
}
