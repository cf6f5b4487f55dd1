namespace EVDEVAN.Core.WPF
{
    #region Imports

    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Threading;

    #endregion

    /// <summary>
    /// The <see cref="ValidatorRangeInt64"/> class validates that the value of a <see cref="Control"/> fits within some range.
    /// </summary>
    public static class ValidatorRangeInt64
    {
        #region Private Attributes

        /// <summary>
        /// <see cref="ValidationAggregator"/> attached property.
        /// </summary>
        public static readonly DependencyProperty AggregatorProperty = DependencyProperty.RegisterAttached(
            "Aggregator",
            typeof(ValidationAggregator),
            typeof(ValidatorRangeInt64),
            new UIPropertyMetadata(null, OnAttachedPropertyChanged));

        /// <summary>
        /// <see cref="String"/> attached property.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.RegisterAttached(
            "ErrorMessage",
            typeof(string),
            typeof(ValidatorRangeInt64),
            new UIPropertyMetadata(null, OnAttachedPropertyChanged));

        /// <summary>
        /// <see cref="long"/> attached property.
        /// </summary>
        public static readonly DependencyProperty MaxProperty = DependencyProperty.RegisterAttached(
            "Max",
            typeof(long),
            typeof(ValidatorRangeInt64),
            new UIPropertyMetadata(long.MaxValue, OnAttachedPropertyChanged));

        /// <summary>
        /// <see cref="long"/> attached property.
        /// </summary>
        public static readonly DependencyProperty MinProperty = DependencyProperty.RegisterAttached(
           "Min",
           typeof(long),
           typeof(ValidatorRangeInt64),
           new UIPropertyMetadata((long)0, OnAttachedPropertyChanged));

        #endregion

        #region Static Methods
        
        /// <summary>
        /// Gets the <see cref="ValidationAggregator"/> attached to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="ValidationAggregator"/> from.</param>
        /// <returns>The <see cref="ValidationAggregator"/> of the control instance.</returns>
        public static ValidationAggregator GetAggregator(Control control)
        {
            return (ValidationAggregator)control.GetValue(AggregatorProperty);
        }

        /// <summary>
        /// Sets the <see cref="ValidationAggregator"/> to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> the <see cref="Control"/> to set the <see cref="ValidationAggregator"/> of.</param>
        /// <param name="value">The <see cref="ValidationAggregator"/>.</param>
        public static void SetAggregator(Control control, ValidationAggregator value)
        {
            control.SetValue(AggregatorProperty, value);
        }

        /// <summary>
        /// Gets the <see cref="String"/> attached property of the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="String"/> attached property from.</param>
        /// <returns>The <see cref="String"/> of the control instance.</returns>
        public static string GetErrorMessage(Control control)
        {
            return (string)control.GetValue(ErrorMessageProperty);
        }

        /// <summary>
        /// Sets the <see cref="String"/> attached property to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="String"/> attached property from.</param>
        /// <param name="value">The <see cref="String"/>.</param>
        public static void SetErrorMessage(Control control, string value)
        {
            control.SetValue(ErrorMessageProperty, value);
        }

        /// <summary>
        /// Gets the <see cref="long"/> maximum value of the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="long"/> maximum from.</param>
        /// <returns>The <see cref="long"/> of the <see cref="Control"/> instance.</returns>
        public static long GetMax(Control control)
        {
            return (long)control.GetValue(MaxProperty);
        }

        /// <summary>
        /// Sets the <see cref="long"/> maximum value to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> the <see cref="Control"/> to set the <see cref="long"/> maximum value of.</param>
        /// <param name="value">The <see cref="long"/>.</param>
        public static void SetMax(Control control, long value)
        {
            control.SetValue(MaxProperty, value);
        }

        /// <summary>
        /// Gets the <see cref="long"/> minimum value of the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="long"/> minimum from.</param>
        /// <returns>The <see cref="long"/> of the <see cref="Control"/> instance.</returns>
        public static long GetMin(Control control)
        {
            return (long)control.GetValue(MinProperty);
        }

        /// <summary>
        /// Sets the <see cref="long"/> minimum value to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> the <see cref="Control"/> to set the <see cref="long"/> minimum value of.</param>
        /// <param name="value">The <see cref="long"/>.</param>
        public static void SetMin(Control control, long value)
        {
            control.SetValue(MinProperty, value);
        }

        /// <summary>
        /// Configure validation for the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to configure the validation of.</param>
        private static void ConfigureValidationRule(Control control)
        {
            ValidationRuleRangeInt64 rule;
            Binding binding;

            // ensure code only executes at runtime
            if (!DesignerProperties.GetIsInDesignMode(control))
            {
                // since we query for this value in the parent, there is no way we can get a proper validation aggregator,
                // unless if we delay the initialization until the control is loaded
                if (!control.IsLoaded)
                {
                    // Each change made before load adds another Loaded handler. Each run removes
                    // one, and the rule lookup below keeps the repeats from adding a second rule.
                    control.Loaded += new RoutedEventHandler(OnControlLoaded);
                    // Nothing is configured yet; all attached values are read when the control
                    // loads.
                    return;
                }

                // grab binding
                binding = BindingOperations.GetBinding(control, TextBox.TextProperty);
                // The binding is looked up on TextBox.TextProperty, so only a control bound on
                // that property passes. Any other control throws.
                if (binding == null)
                {
                    throw new InvalidOperationException(string.Format("Control {0} must be bound for validation to occur", control.Name));
                }

                // fecth the rule, it's strange that it's impossible to simply query for the rule via a simple look up by class, should not need this ...
                rule = null;
                // At most one range rule may sit on the binding. One declared in markup is reused,
                // and a second throws.
                foreach (ValidationRule validationRule in binding.ValidationRules)
                {
                    if (validationRule is ValidationRuleRangeInt64)
                    {
                        if (rule == null)
                        {
                            rule = (ValidationRuleRangeInt64)validationRule;
                        }
                        else
                        {
                            throw new InvalidOperationException("Only one rule of type ValidationRuleRangeInt64 is allowed in the list of validation rules for " + control.Name);
                        }
                    }
                }

                // if the rule is not found, add one to the list
                if (rule == null)
                {
                    // Created with the control so its reporter exists before the aggregator is
                    // assigned below, which lets that assignment reach the reporter.
                    rule = new ValidationRuleRangeInt64(control);
                    binding.ValidationRules.Add(rule);
                }

                // assign the properties of the rule
                rule.Aggregator = (ValidationAggregator)control.GetValue(AggregatorProperty);
                // A custom message is later passed to string.Format with Min as {0} and Max as
                // {1}, so it must be a valid format string.
                if (control.GetValue(ErrorMessageProperty) != null)
                {
                    rule.ErrorMessage = (string)control.GetValue(ErrorMessageProperty);
                }
                // Min and Max are copied without checking their order; if Min is greater than Max,
                // no value can pass. Their attached defaults, 0 and long.MaxValue, match the
                // rule's own, so negative input fails unless Min is lowered.
                rule.Max = (long)control.GetValue(MaxProperty);
                rule.Min = (long)control.GetValue(MinProperty);
            }
        }

        /// <summary>
        /// Triggered when an attached property has changed its value for a particular <see cref="DependencyObject"/>
        /// </summary>
        /// <param name="depObj"><see cref="DependencyObject"/> to attach the property to.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnAttachedPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element;

            // Only a Control may carry these attached properties; any other element throws here.
            element = depObj as Control;
            if (element == null)
            {
                throw new InvalidOperationException("Invalid FrameworkElement type for the ValidatorRangeInt64 validation rule");
            }

            // Every attached property change funnels into the same reconfiguration, so each setter
            // used in markup triggers a run.
            ConfigureValidationRule((Control)element);
        }

        /// <summary>
        /// Invoked when the <see cref="Control"/> has been loaded.
        /// </summary>
        /// <param name="sender"><see cref="Object"/> that sent the event.</param>
        /// <param name="e"><see cref="RoutedEventArgs"/> arguments.</param>
        private static void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            Control control;
 
            control = (Control)sender;
            // Removed first so this handler runs once per subscription.
            control.Loaded -= new RoutedEventHandler(OnControlLoaded);
            ConfigureValidationRule(control);
            // Leaves the Loaded event unhandled for other handlers on the route.
            e.Handled = false;
        }

        #endregion
    }
}
