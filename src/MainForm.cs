using System;
using System.Windows.Forms;
using Paytm;

namespace PaytmPayments
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
            // apply the window state before the handle exists: under Mono, setting ShowInTaskbar
            // in Load recreates the handle of a minimised form and hangs; the call in Load then changes nothing
            MainForm_Load(this, EventArgs.Empty);
        }

        /// <summary>
        /// Callable from IPC request threads: such calls are posted to the UI thread and return
        /// before the text has changed.
        /// </summary>
        public void AddUri(string uri)
        {
            // If this method is called from a thread other than the one on which the
            // underlying window handle was created, this will be true
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(AddUri), uri);
                return;
            }

            // When code gets to this point, it *should* be called from the UI thread
            txtOutput.Text += uri + Environment.NewLine;
           
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Only debugMode 1 shows the window; any other value keeps it minimised and out of the
            // taskbar.
            if (Program.debugMode == 1)
            {
                this.WindowState = FormWindowState.Normal;
                this.ShowInTaskbar = true;
            }
            else
            {
                this.WindowState = FormWindowState.Minimized;
                this.ShowInTaskbar = false;
            }
        }
    }
}
