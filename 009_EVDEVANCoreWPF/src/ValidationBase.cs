namespace EVDEVAN.Core.WPF
{
    #region Imports

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Globalization;

    #endregion

    /// <summary>
    /// Extends and implements the <see cref="System.Windows.Controls.ValidationRule"/> class.
    /// </summary>
    public class ValidationBase : ValidationRule
    {
        #region Private Attributes

        /// <summary>
        /// Aggregator used to agregate particular <see cref="ValidationRule"/> instances into one <see cref="ValidationAggregator"/> instance.
        /// </summary>
        private ValidationAggregator vb_aggregator;

        /// <summary>
        /// The <see cref="Control"/> to which this instance applies.
        /// </summary>
        private System.Windows.Controls.Control vb_control;

        /// <summary>
        /// A notifiyer that another <see cref="Control"/> that the validation has resulted in changes.
        /// </summary>
        private ValidationReporter vb_reporter;

        /// <summary>
        /// Error message.
        /// </summary>
        private string vb_error_message = "Content of this control is not valid";

        /// <summary>
        /// Stores the last validation result
        /// </summary>
        private ValidationResult vb_last_validation_result = ValidationResult.ValidResult;

        #endregion

        #region Public Properties

        /// <summary>
        /// Sets or gets the <see cref="ValidationAggregator"/>.
        /// </summary>
        public ValidationAggregator Aggregator
        {
            set
            {
                // The reporter may already exist when the aggregator arrives, so the new
                // aggregator is forwarded to it. If no Control is set yet, the Control setter
                // picks up this stored value instead.
                vb_aggregator = value;

                if (vb_reporter != null)
                {
                    vb_reporter.ValidationAggregator = vb_aggregator;
                }
            }
        }

        /// <summary>
        /// Sets or gets the <see cref="Control"/>.
        /// </summary>
        public System.Windows.Controls.Control Control
        {
            protected get
            {
                // Reading Control before it is assigned throws, so any code that calls this getter
                // needs a Control first.
                if (vb_control == null)
                {
                    throw new InvalidOperationException("Control not set for validation rule");
                }

                return vb_control;
            }
            set
            {
                vb_control = value;
                // The reporter is created only here, so UpdateAggregator reports nothing until a
                // Control has been assigned.
                vb_reporter = new ValidationReporter(this, vb_aggregator);
                vb_control.IsEnabledChanged += new DependencyPropertyChangedEventHandler(OnControlIsEnabledChanged);
            }
        }

        /// <summary>
        /// Sets or gets the <see cref="Control"/> error message.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return vb_error_message;
            }
            set
            {
                vb_error_message = value;
            }
        }

        /// <summary>
        /// Stores the last validation result
        /// </summary>
        protected ValidationResult LastValidationResult
        {
            get
            {
                return vb_last_validation_result;
            }
            set
            {
                vb_last_validation_result = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        protected ValidationBase()
            : base()
        {
            vb_aggregator = null;
            vb_reporter = null;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="control"></param>
        protected ValidationBase(System.Windows.Controls.Control control)
            : this()
        {
            // Going through the Control setter creates the reporter and attaches the enabled-state
            // handler. The aggregator is still null at this point and reaches the reporter later
            // through Aggregator.
            Control = control;
        }

        #endregion

        /// <summary>
        /// Invoked when the <see cref="Control"/> property value changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnControlIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A disabled control reports valid so it cannot hold the whole form invalid. Enabling
            // it again restores the last stored result.
            if (Control.IsEnabled)
            {
                UpdateAggregator(LastValidationResult);
            }
            else
            {
                UpdateAggregator(ValidationResult.ValidResult);
            }
        }

        /// <summary>
        /// Updates the <see cref="Control"/>.
        /// </summary>
        /// <param name="newStatus">Flag that denotes if the <see cref="Control"/> passed validation.</param>
        protected void UpdateAggregator(bool newStatus)
        {
            // Without a reporter the status is dropped rather than raising an error.
            if (vb_reporter != null)
            {
                vb_reporter.ReportBoolean(newStatus);
            }
        }

        /// <summary>
        /// Updates the <see cref="Control"/>.
        /// </summary>
        /// <param name="newResult">The new <see cref="ValidationResult"/> for the <see cref="Control"/>.</param>
        protected void UpdateAggregator(ValidationResult newResult)
        {
            // Any result that does not equal ValidResult is reported as false.
            UpdateAggregator(newResult == ValidationResult.ValidResult);
        }

        /// <summary>
        /// Runs when the <see cref="Control"/> is validated. This method has to be overriden to be used effectively
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <param name="cultureInfo">The current locale.</param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The default fails every value, so a subclass that does not override Validate never
            // passes.
            return new ValidationResult(false, "Validator failed to override ValidationBase.Validate");
        }
    }
}
