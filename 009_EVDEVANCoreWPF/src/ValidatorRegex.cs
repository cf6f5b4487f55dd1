/*
 * Attaches a regex-based validation rule to a control's Text binding through attached properties
 * set in XAML. All five properties share one change callback, which leads into
 * ConfigureValidationRule. If the control is not loaded yet, configuration waits for its Loaded
 * event. Once loaded, the method finds or creates the single ValidationRuleRegex on the binding
 * and copies the attached values onto it, so later property changes reconfigure that same rule
 * instead of adding another.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace EVDEVAN.Core.WPF
{
    public static class ValidatorRegex
    {
        /// <summary>
        /// Each field is assigned once in the static constructor and registered with
        /// OnAttachedPropertyChanged, so any change to one of these properties re-runs
        /// configuration.
        /// </summary>
        public static readonly DependencyProperty AggregatorProperty;
        public static readonly DependencyProperty ErrorMessageProperty;
        public static readonly DependencyProperty RegexStringProperty;
        public static readonly DependencyProperty RegexOptionsProperty;
        public static readonly DependencyProperty ValidatesOnTargetUpdatedProperty;
        
        static ValidatorRegex()
        {
            ValidatorRegex.AggregatorProperty = DependencyProperty.RegisterAttached("Aggregator", typeof(ValidationAggregator), typeof(ValidatorRegex), new UIPropertyMetadata(null, new PropertyChangedCallback(OnAttachedPropertyChanged)));
            ValidatorRegex.ErrorMessageProperty = DependencyProperty.RegisterAttached("ErrorMessage", typeof(string), typeof(ValidatorRegex), new UIPropertyMetadata(null, new PropertyChangedCallback(OnAttachedPropertyChanged)));
            // The default is an empty string, which ConfigureValidationRule copies to the rule as
            // it is when no pattern is set.
            ValidatorRegex.RegexStringProperty = DependencyProperty.RegisterAttached("RegexString", typeof(string), typeof(ValidatorRegex), new UIPropertyMetadata("", new PropertyChangedCallback(OnAttachedPropertyChanged)));
            // The default is case-insensitive matching where only named groups capture; the rule
            // receives this value even if it is never set, because ConfigureValidationRule copies
            // it unconditionally.
            ValidatorRegex.RegexOptionsProperty = DependencyProperty.RegisterAttached("RegexOptions", typeof(RegexOptions), typeof(ValidatorRegex), new UIPropertyMetadata(RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture, new PropertyChangedCallback(OnAttachedPropertyChanged)));
            // The default is true, so the rule gets ValidatesOnTargetUpdated = true unless the
            // control overrides it.
            ValidatorRegex.ValidatesOnTargetUpdatedProperty = DependencyProperty.RegisterAttached("ValidatesOnTargetUpdated", typeof(bool), typeof(ValidatorRegex), new UIPropertyMetadata(true, new PropertyChangedCallback(OnAttachedPropertyChanged)));
        }

        /// <summary>
        /// The accessors take Control rather than DependencyObject, which matches the callback's
        /// rule that the target must be a Control.
        /// </summary>
        public static ValidationAggregator GetAggregator(Control control)
        {
            return (ValidationAggregator)control.GetValue(ValidatorRegex.AggregatorProperty);
        }

        public static void SetAggregator(Control control, ValidationAggregator value)
        {
            control.SetValue(ValidatorRegex.AggregatorProperty, value);
        }

        public static string GetErrorMessage(Control control)
        {
            return (string)control.GetValue(ValidatorRegex.ErrorMessageProperty);
        }

        public static void SetErrorMessage(Control control, string value)
        {
            control.SetValue(ValidatorRegex.ErrorMessageProperty, value);
        }

        public static string GetRegexString(Control control)
        {
            return control.GetValue(ValidatorRegex.RegexStringProperty) as string;
        }

        public static void SetRegexString(Control control, string value)
        {
            control.SetValue(ValidatorRegex.RegexStringProperty, value);
        }

        public static bool GetValidatesOnTargetUpdated(Control control)
        {
            return (bool)control.GetValue(ValidatorRegex.ValidatesOnTargetUpdatedProperty);
        }

        public static void SetValidatesOnTargetUpdated(Control control, bool value)
        {
            control.SetValue(ValidatorRegex.ValidatesOnTargetUpdatedProperty, value);
        }

        /// <summary>
        /// Nothing is done in design mode. After load, the control must have a Binding on
        /// TextBox.TextProperty, otherwise an InvalidOperationException naming the control is
        /// thrown.
        /// </summary>
        private static void ConfigureValidationRule(Control control)
        {
            if (!DesignerProperties.GetIsInDesignMode(control))
            {
                if (!control.IsLoaded)
                {
                    control.Loaded += new RoutedEventHandler(OnControlLoaded);
                }
                else
                {
                    // Every Control is looked up through TextBox.TextProperty, so a control
                    // without a binding on that property fails at the check below.
                    Binding bindingExpression = BindingOperations.GetBinding(control, TextBox.TextProperty);
                    if (bindingExpression == null)
                    {
                        throw new InvalidOperationException(string.Format("Control {0} must be bound for validation to occur", control.Name));
                    }
                    else
                    {
                        // This loop scans for an existing ValidationRuleRegex, and finding a
                        // second one throws, so the binding never carries two regex rules.
                        ValidationRuleRegex validationRule = null;
                        foreach (ValidationRule r in bindingExpression.ValidationRules)
                        {
                            if (r is ValidationRuleRegex)
                            {
                                if (validationRule == null)
                                {
                                    validationRule = (ValidationRuleRegex)r;
                                }
                                else
                                {
                                    throw new InvalidOperationException("Only one rule of type ValidationRuleRegex is allowed in the list of validation rules for " + control.Name);
                                }
                            }
                        }
                        // A new rule is created only on the first configuration. Later calls reuse
                        // the one found above, so changing an attached property after load updates
                        // the rule in place.
                        if (validationRule == null)
                        {
                            validationRule = new ValidationRuleRegex(control);
                            bindingExpression.ValidationRules.Add(validationRule);
                        }

                        // The Aggregator is copied even when it is null, whereas ErrorMessage is
                        // copied only when set, which leaves the rule's own message in place
                        // otherwise.
                        validationRule.Aggregator = (ValidationAggregator)control.GetValue(ValidatorRegex.AggregatorProperty);

                        if (control.GetValue(ValidatorRegex.ErrorMessageProperty) != null)
                        {
                            validationRule.ErrorMessage = (string)control.GetValue(ValidatorRegex.ErrorMessageProperty);
                        }

                        validationRule.RegexString = (string)control.GetValue(ValidatorRegex.RegexStringProperty);
                        validationRule.RegexOptions = (RegexOptions)control.GetValue(ValidatorRegex.RegexOptionsProperty);
                        validationRule.ValidatesOnTargetUpdated = (bool)control.GetValue(ValidatesOnTargetUpdatedProperty);
                    }
                }
            }
        }

        /// <summary>
        /// All five properties share this callback, so any single change reapplies every setting. A
        /// target that is not a Control throws.
        /// </summary>
        private static void OnAttachedPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (!(depObj is Control))
            {
                throw new InvalidOperationException("Invalid FrameworkElement type for the ValidatorRegex validation rule");
            }
            else
            {
                ConfigureValidationRule((Control)depObj);
            }
        }

        /// <summary>
        /// This handler unsubscribes itself first; removing a freshly created delegate works
        /// because delegates to the same static method compare equal. It then configures the
        /// control now that IsLoaded is true, and leaves the event unhandled.
        /// </summary>
        private static void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            Control control = (Control)sender;
            control.Loaded -= new RoutedEventHandler(OnControlLoaded);
            ConfigureValidationRule(control);
            e.Handled = false;
        }
    }
}
