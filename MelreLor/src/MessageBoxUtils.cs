using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MelreLor
{
    class MessageBoxUtils
    {
        [DllImport("user32.dll", EntryPoint = "MessageBoxTimeout", SetLastError = true)]
        private static extern Int32 MessageBoxTimeout(IntPtr hwnd, String text, String title, UInt32 type, Int16 wLanguageId, Int32 milliseconds);

        /// <summary>
        /// A return of 32000 is treated as the timeout and mapped to timeoutResult. Any other value
        /// is cast to DialogResult. The timeout is in milliseconds.
        /// </summary>
        public static DialogResult MessageBoxTimeout_OKCancel(IntPtr handle, string caption, string text, int timeout, DialogResult timeoutResult = DialogResult.Cancel)
        {
            var result = MessageBoxTimeout(handle, text, caption, (UInt32)MessageBoxButtons.OKCancel, 0, timeout);
            return result == 32000 ? timeoutResult : (DialogResult)result;
        }

        public static DialogResult MessageBoxTimeout_YesNo(IntPtr handle, string caption, string text, int timeout, DialogResult timeoutResult = DialogResult.No)
        {
            var result = MessageBoxTimeout(handle, text, caption, (UInt32)MessageBoxButtons.YesNo, 0, timeout);
            return result == 32000 ? timeoutResult : (DialogResult)result;
        }

        public static DialogResult MessageBoxTimeout_YesNoCancel(IntPtr handle, string caption, string text, int timeout, DialogResult timeoutResult = DialogResult.Yes)
        {
            var result = MessageBoxTimeout(handle, text, caption, (UInt32)MessageBoxButtons.YesNoCancel, 0, timeout);
            return result == 32000 ? timeoutResult : (DialogResult)result;
        }
    }
}
