/*
 * Attaches a NativeWindow subclass to the progress bar inside a ToolStripProgressBar, so that
 * bar's window messages pass through ProgressBarHelper.WndProc. The constructor hooks the handle
 * that exists now. The HandleCreated handler hooks each handle created later, because a recreated
 * control gets a new handle. WndProc passes every message on to the default handling unchanged.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace MelreLor
{
    public class MyToolStripProgressBar : ToolStripProgressBar
    {
        // Create a native wrapper class that we can use to intercept messages from
        // the underlying progress bar control.

        public MyToolStripProgressBar()
            : base()
        {
            ProgressBarHelper controlNativeWindow = new ProgressBarHelper(this.ProgressBar);
            // Reading Handle creates the control's window if it does not exist yet, so the helper
            // is attached at once.
            controlNativeWindow.AssignHandle(this.ProgressBar.Handle);
            this.ProgressBar.HandleCreated += new EventHandler(Control_HandleCreated);
        }
        private void Control_HandleCreated(object sender, EventArgs e)
        {
            new ProgressBarHelper((ProgressBar)sender).AssignHandle(((ProgressBar)sender).Handle);
        }
    }

    public class ProgressBarHelper : NativeWindow
    {
        private ProgressBar progressBar;

        // constructor
        public ProgressBarHelper(ProgressBar progressBarControl)
        {
            this.progressBar = progressBarControl;
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
        }
    }
}
