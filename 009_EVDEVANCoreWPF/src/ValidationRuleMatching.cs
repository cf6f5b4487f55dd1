namespace EVDEVAN.Core.WPF
{
    #region Imports

    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows.Controls;
    using System.Windows;
    
    #endregion

    /// <summary>
    /// The <see cref="ValidationRuleMatching"/> class validates that the value of a <see cref="Control"/> is matching the one from another <see cref="Control"/>.
    /// </summary>
    public class ValidationRuleMatching : ValidationBase
    {
        #region Private Attributes

        /// <summary>
        /// The last value that this control has validated.
        /// </summary>
        private object vrm_last_value_validated;

        /// <summary>
        /// Control to check the value against.
        /// </summary>
        private FrameworkElement vrm_source_control;

        /// <summary>
        /// Controls the property to check against in the <see cref="vrm_source_control"/>.
        /// </summary>
        private string vrm_source_property;

        /// <summary>
        /// Flag that determines if the validation ignores case sensitivity.
        /// </summary>
        private bool vrm_ignore_case;

        #endregion

        #region Public Properties

        /// <summary>
        /// Sets or gets a flag that determines if the validation ignores case sensitivity.
        /// </summary>
        public bool IgnoreCase
        {
            get
            {
                return vrm_ignore_case;
            }
            set
            {
                vrm_ignore_case = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="FrameworkElement"/> to compare the value to.
        /// </summary>
        public FrameworkElement CompareToControl
        {
            get
            {
                return vrm_source_control;
            }
            // The old control is unhooked before the new one is stored, so replacing it leaves no
            // handler behind. A control that does not implement INotifyPropertyChanged is stored
            // without any subscription.
            set
            {
                // release control
                if (vrm_source_control != null && vrm_source_control is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)vrm_source_control).PropertyChanged -= new PropertyChangedEventHandler(OnSourceChanged);
                }

                // store control
                vrm_source_control = value;

                // setup control
                if (vrm_source_control != null && vrm_source_control is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)vrm_source_control).PropertyChanged += new PropertyChangedEventHandler(OnSourceChanged); 
                }
            }
        }

        /// <summary>
        /// Sets the property of the <see cref="FrameworkElement"/> to compare the value to.
        /// </summary>
        public string CompareToPropertyName
        {
            set
            {
                vrm_source_property = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ValidationRuleMatching()
            : base()
        {
            vrm_source_control = null;
            vrm_ignore_case = false;
            // Used as the failure text in Validate unless replaced.
            ErrorMessage = "The fields do not match.";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="control"></param>
        public ValidationRuleMatching(System.Windows.Controls.Control control)
            : this()
        {
            // Goes through the base setter so the reporter is created for this control.
            Control = control;
        }

        /// <summary>
        /// Conmstructor
        /// </summary>
        /// <param name="compareToControl"></param>
        /// <param name="ignoreCase"></param>
        public ValidationRuleMatching(FrameworkElement compareToControl, bool ignoreCase) 
            : this()
        {
            // Goes through the property so any change subscription is set up. The case flag is
            // written to the field directly.
            CompareToControl = compareToControl;
            vrm_ignore_case = ignoreCase;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="compareToControl"></param>
        /// <param name="ignoreCase"></param>
        /// <param name="errorMessage"></param>
        public ValidationRuleMatching(FrameworkElement compareToControl, bool ignoreCase, string errorMessage)
            : this(compareToControl, ignoreCase)
        {
            ErrorMessage = errorMessage;
        }

        #endregion

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string controlValue;
            ValidationResult validationResult;
            string otherControlValue;
            string inputValue;

            // attempt to read what the input control has as value
            otherControlValue = null;
            // The other control is read each time validation runs. Only PasswordBox, TextBox and
            // TextBlock are read. With no control or any other type, otherControlValue stays null,
            // and since string.Equals(null, "") is false, every input fails, even an empty one.
            if (CompareToControl is PasswordBox)
            {
                // read the value of the password
                otherControlValue = ((PasswordBox)CompareToControl).Password;
            }
            else if (CompareToControl is TextBox)
            {
                // read the value of the text box
                otherControlValue = ((TextBox)CompareToControl).Text;
            }
            else if (CompareToControl is TextBlock)
            {
                // read the value of the text block
                otherControlValue = ((TextBlock)CompareToControl).Text;
            }
            
            // check that the value is a string, else - take no chance and fail test
            vrm_last_value_validated = value;
            // A null or non-string value is compared as an empty string.
            inputValue = (value as string) ?? string.Empty;
            
            // do the comparison
            validationResult = ValidationResult.ValidResult;
            if (IgnoreCase)
            {
                // For example, "Secret" and "secret" match here but not in the case-sensitive
                // branch below.
                if (!string.Equals(otherControlValue, inputValue, StringComparison.CurrentCultureIgnoreCase))
                {
                    validationResult = new ValidationResult(false, ErrorMessage);
                }
            }
            else
            {
                if (!string.Equals(otherControlValue, inputValue, StringComparison.CurrentCulture))
                {
                    validationResult = new ValidationResult(false, ErrorMessage);
                }
            }

            // update validation and inform the validator
            UpdateAggregator(validationResult);
            // Every call reports to the aggregator before returning.
            return validationResult;
        }
        
        #region Events Handler

        /// <summary>
        /// Invoked when the <see cref="Control"/> value is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #endregion
    }
}
