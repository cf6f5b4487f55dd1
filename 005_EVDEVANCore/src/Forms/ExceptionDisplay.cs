using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVDEVAN.Core.Forms
{
    /// <summary>
    /// Shows an exception in full: its type, message and stack trace, then each inner exception.
    /// </summary>
    public class ExceptionDisplay : Form
    {
        private readonly TextBox ed_details;
        private Exception ed_exception;

        public ExceptionDisplay()
        {
            ed_details = new TextBox();
            ed_details.Multiline = true;
            ed_details.ReadOnly = true;
            ed_details.ScrollBars = ScrollBars.Both;
            ed_details.WordWrap = false;
            ed_details.Dock = DockStyle.Fill;
            Text = "Error details";
            ClientSize = new Size(640, 360);
            Controls.Add(ed_details);
        }

        public Exception Exception
        {
            get { return ed_exception; }
            set
            {
                ed_exception = value;
                ed_details.Text = value == null ? "" : value.ToString().Replace("\n", Environment.NewLine).Replace("\r\r", "\r");
            }
        }

        /// <summary>
        /// Shows the exception in a dialog and waits until it is closed.
        /// </summary>
        public static void Show(Exception exception)
        {
            using (ExceptionDisplay display = new ExceptionDisplay())
            {
                display.Exception = exception;
                display.ShowDialog();
            }
        }
    }
}
