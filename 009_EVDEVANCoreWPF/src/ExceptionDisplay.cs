using System;

namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// Shows an exception in the core's exception viewer (EVDEVAN.Core.Forms.ExceptionDisplay).
    /// </summary>
    public class ExceptionDisplay
    {
        private readonly Exception ed_exception;

        public ExceptionDisplay(Exception exception)
        {
            ed_exception = exception;
        }

        /// <summary>Opens the viewer without waiting for it to close.</summary>
        public void Show()
        {
            new EVDEVAN.Core.Forms.ExceptionDisplay { Exception = ed_exception }.Show();
        }
    }
}
