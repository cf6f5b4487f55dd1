using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// Interaction logic for StatusBarErrorItem.xaml.  Please see the separate
    /// interface specifier to see what can be called by consumers of this.
    /// </summary>
    public partial class StatusBarErrorItem : StatusBarItem, INotifyPropertyChanged 
    {
        // Properties
        // ----------
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setting this also shows or hides the Details text, so it must run on the UI thread.
        /// Hidden, not Collapsed, keeps the text's space in the dock layout when there is no
        /// exception.
        /// </summary>
        public Exception Details 
        { 
            get
            { 
                return stei_exception;
            }
            private set
            {
                stei_exception = value;
                if (stei_exception == null) 
                {
                    btn_Details.Visibility = Visibility.Hidden;
                }
                else
                {
                    btn_Details.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only on a real change; the XAML has no binding to this property.
        /// </summary>
        public Severity MessageSeverity
        {
            get
            {
                return stei_message_severity;
            }
            private set 
            {
                if(stei_message_severity != value)
                {
                    stei_message_severity = value;
                    FirePropertyChangedEvent("MessageSeverity");
                }
            }
        }

        /// <summary>
        /// Writes straight into tb_Message instead of going through a binding, so no
        /// PropertyChanged is raised and the setter must run on the UI thread.
        /// </summary>
        public string MessageText
        {
            get
            {
                return stei_message;
            }
            private set
            {
                stei_message = value;
                tb_Message.Text = value;
                tb_Message.InvalidateVisual();
            }
        }

        /// <summary>
        /// The four brush properties are bound in the XAML. Each set raises PropertyChanged, even
        /// when the value has not changed.
        /// </summary>
        public Brush ButtonBackground
        {
            get
            {
                return stei_button_background;
            }
            set
            {
                stei_button_background = value;
                FirePropertyChangedEvent("ButtonBackground");
            }
        }

        public Brush ButtonForeground
        {
            get
            {
                return stei_button_foreground;
            }
            set
            {
                stei_button_foreground = value;
                FirePropertyChangedEvent("ButtonForeground");
            }
        }

        public Brush TextBackground
        {
            get
            {
                return stei_text_background;
            }
            set
            {
                stei_text_background = value;
                FirePropertyChangedEvent("TextBackground");
            }
        }

        public Brush TextForeground
        {
            get
            {
                return stei_text_foreground;
            }
            set
            {
                stei_text_foreground = value;
                FirePropertyChangedEvent("TextForeground");
            }
        }

        // Fields
        // ------

        private Exception stei_exception;
        private string stei_message;
        private Severity stei_message_severity;

        private Brush stei_button_background = SystemColors.HighlightBrush;
        private Brush stei_button_foreground = SystemColors.HighlightTextBrush;

        private Brush stei_text_background = SystemColors.InfoBrush;
        private Brush stei_text_foreground = SystemColors.InfoTextBrush;

        // Constructor
        // -----------

        /// <summary>
        /// Default constructor - loads the layout and sets DataContext to this
        /// </summary>
        public StatusBarErrorItem() : base()
        {
            InitializeComponent();
            // The XAML bindings resolve their brush properties against this item, so DataContext
            // must stay this item.
            DataContext=this;
        }

        /// <summary>
        /// Basic message constructor that sets the message and presets a marker
        /// to show that this doesn't contain exceptions.
        /// </summary>
        /// <param name="message">The message to display in the status bar error item.</param>
        public StatusBarErrorItem(string message) : this()
        {
            // SetMessage clears Details, which hides the Details text. The parameterless
            // constructor alone leaves that text visible until a Set method is called.
            SetMessage(message, Severity.Information);
        }

        /// <summary>
        /// Exception constructor that sets up the display to show that it does
        /// contain exception information about a underlying error.
        /// </summary>
        /// <param name="message">The message to display in the status bar error item.</param>
        /// <param name="ex">The exception that contains the status/failure information.</param>
        public StatusBarErrorItem(string message, Exception ex) : this()
        {
            SetException(ex, message);
        }

        // Helper Functions
        // ----------------

        /// <summary>
        /// Helper function that allows us to find the containing IStatusBarErrorItem
        /// from any DependencyObject.
        /// </summary>
        /// <param name="dp">Any dependency object that has a parent - will walk
        /// the tree upwards until it finds the containing Window.</param>
        /// <returns>The containing Window if it is an IStatusBarErrorItem, or null
        /// otherwise.</returns>
        public static IStatusBarErrorItem FindContainer(DependencyObject dp)
        {
            // Returns null when there is no Window ancestor or when the Window does not implement
            // IStatusBarErrorItem.
            return Helpers.GetParentOfType<Window>(dp) as IStatusBarErrorItem;
        }

        // Event Handling
        // --------------
        public void FirePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnShowDetails(object sender, RoutedEventArgs e)
        {
            // Show is modeless, so every click opens another independent window.
            ExceptionDisplay dlg = new ExceptionDisplay(stei_exception);
            dlg.Show();
        }

        // Implementation
        // --------------

        // This is a thread safe implementation of all of the interface methods,
        // which want the messages to be sent on the main UI thread - the thread
        // safety is critical as this is a global error handler that can be
        // called from any thread, including WCF callback threads and smart
        // device threads and the like.  
        //
        // This additionally ensures that the display itself can only be changed
        // from this main thread (per occam's razor), to prevent deadlocks and
        // excess complexity with that temporal separation.


        delegate void SetExceptionDelegate(Exception ex, string message);
        delegate void SetMessageDelegate(string message, Severity severity);
        
        public void SetErrorMessage(String message)
        {
            SetMessage(message, Severity.Error);
        }

        public void SetException(Exception ex)
        {
            // ex must not be null, because ex.Message would throw a NullReferenceException before
            // any dispatching happens.
            SetException(ex, ex.Message);
        }

        public void SetException(Exception ex, string message)
        {
            // Dispatcher.Invoke is synchronous. The calling thread blocks until the UI thread has
            // re-run this method, which then takes the else branch.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(
                    new SetExceptionDelegate( SetException ),
                    new object[] { ex, message }
                );
            }
            else
            {
                // Details, MessageSeverity and MessageText are always updated together on the UI
                // thread, so the three never disagree once the call returns.
                Details = ex;
                MessageSeverity = Severity.Exception;
                MessageText = message;
            }
        }

        public void SetInfoMessage(String message)
        {
            SetMessage(message, Severity.Information);
        }

        public void SetWarningMessage(String message)
        {
            SetMessage(message, Severity.Warning);
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", 
            Justification="Cannot be static as this member has to be bound to an instance in the view.")]
        public void SetMessage(string message, Severity severity)
        {
            // The same synchronous marshalling as SetException. A worker thread waits until the UI
            // has been updated.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(
                    new SetMessageDelegate(SetMessage),
                    new object[] { message, severity }
                );
            }
            else
            {
                // Plain messages carry no exception, so the Details text is hidden.
                Details = null;
                MessageSeverity = severity;
                MessageText = message;
            }
        }

        // Enumeration
        // -----------

        public enum Severity
        {
            Information,
            Warning,
            Error,
            /// <summary>
            /// Only SetException produces this severity; SetMessage accepts any of these values.
            /// </summary>
            Exception
        }
    }
}
