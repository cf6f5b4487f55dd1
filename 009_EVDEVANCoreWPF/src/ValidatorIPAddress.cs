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
    /// The <see cref="ValidatorIPAddress"/> class validates that an IP address is legit.
    /// </summary>
    public static class ValidatorIPAddress
    {
        #region Private Attributes

        /// <summary>
        /// <see cref="ValidationAggregator"/> attached property.
        /// </summary>
        public static readonly DependencyProperty AggregatorProperty = DependencyProperty.RegisterAttached(
            "Aggregator",
            typeof(ValidationAggregator),
            typeof(ValidatorIPAddress),
            new UIPropertyMetadata(null, OnAttachedPropertyChanged));

        /// <summary>
        /// <see cref="String"/> attached property.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.RegisterAttached(
            "ErrorMessage",
            typeof(string),
            typeof(ValidatorIPAddress),
            new UIPropertyMetadata(null, OnAttachedPropertyChanged));

        /// <summary>
        /// <see cref="Boolean"/> attached property that checks for any IPv4 or IPv6 addresses.
        /// </summary>
        public static readonly DependencyProperty AllowAnyProperty = DependencyProperty.RegisterAttached(
            "AllowAny",
            typeof(bool),
            typeof(ValidatorIPAddress),
            new UIPropertyMetadata(true, OnAttachedPropertyChanged));

        /// <summary>
        /// <see cref="Boolean"/> attached property that checks for a FQDN.
        /// </summary>
        public static readonly DependencyProperty AllowFQDNProperty = DependencyProperty.RegisterAttached(
            "AllowFQDN",
            typeof(bool),
            typeof(ValidatorIPAddress),
            new UIPropertyMetadata(true, OnAttachedPropertyChanged));

        /// <summary>
        /// <see cref="Boolean"/> attached property that checks for any IPv4.
        /// </summary>
        public static readonly DependencyProperty AllowIPv4Property = DependencyProperty.RegisterAttached(
            "AllowIPv4",
            typeof(bool),
            typeof(ValidatorIPAddress),
            new UIPropertyMetadata(true, OnAttachedPropertyChanged));

        /// <summary>
        /// <see cref="Boolean"/> attached property that checks for a IPv6.
        /// </summary>
        public static readonly DependencyProperty AllowIPv6Property = DependencyProperty.RegisterAttached(
            "AllowIPv6",
            typeof(bool),
            typeof(ValidatorIPAddress),
            new UIPropertyMetadata(true, OnAttachedPropertyChanged));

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
        /// Gets the <see cref="Boolean"/> attached property that checks for any IPv4 or IPv6 addresses of the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="Boolean"/> attached property from.</param>
        /// <returns>The <see cref="Boolean"/> of the control instance.</returns>
        public static bool GetAllowAny(Control control)
        {
            return (bool)control.GetValue(AllowAnyProperty);
        }

        /// <summary>
        /// Sets the <see cref="Boolean"/> attached property that checks for any IPv4 or IPv6 addresses to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="Boolean"/> attached property from.</param>
        /// <param name="value">The <see cref="Boolean"/>.</param>
        public static void SetAllowAny(Control control, bool value)
        {
            control.SetValue(AllowAnyProperty, value);
        }

        /// <summary>
        /// Gets the <see cref="Boolean"/> attached property that checks for any IPv4 of the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="Boolean"/> attached property from.</param>
        /// <returns>The <see cref="Boolean"/> of the control instance.</returns>
        public static bool GetAllowIPv4(Control control)
        {
            return (bool)control.GetValue(AllowIPv4Property);
        }

        /// <summary>
        /// Sets the <see cref="Boolean"/> attached property that checks for any IPv4 addresses to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="Boolean"/> attached property from.</param>
        /// <param name="value">The <see cref="Boolean"/>.</param>
        public static void SetAllowIPv4(Control control, bool value)
        {
            control.SetValue(AllowIPv4Property, value);
        }

        /// <summary>
        /// Gets the <see cref="Boolean"/> attached property that checks for any IPv6 addresses of the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="Boolean"/> attached property from.</param>
        /// <returns>The <see cref="Boolean"/> of the control instance.</returns>
        public static bool GetAllowIPv6(Control control)
        {
            return (bool)control.GetValue(AllowIPv6Property);
        }

        /// <summary>
        /// Sets the <see cref="Boolean"/> attached property that checks for any IPv6 addresses to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="Boolean"/> attached property from.</param>
        /// <param name="value">The <see cref="Boolean"/>.</param>
        public static void SetAllowIPv6(Control control, bool value)
        {
            control.SetValue(AllowIPv6Property, value);
        }

        /// <summary>
        /// Gets the <see cref="Boolean"/> attached FQDN property of the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="Boolean"/> attached property from.</param>
        /// <returns>The <see cref="Boolean"/> of the control instance.</returns>
        public static bool GetAllowFQDN(Control control)
        {
            return (bool)control.GetValue(AllowFQDNProperty);
        }

        /// <summary>
        /// Sets the <see cref="Boolean"/> attached FQDN property to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to apply the <see cref="Boolean"/> attached property to.</param>
        /// <param name="value">The <see cref="Boolean"/>.</param>
        public static void SetAllowFQDN(Control control, bool value)
        {
            control.SetValue(AllowFQDNProperty, value);
        }

        /// <summary>
        /// Configure validation for the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to configure the validation of.</param>
        private static void ConfigureValidationRule(Control control)
        {
            ValidationRuleIPAddress rule;
            Binding binding;

            // ensure code only executes at runtime
            if (!DesignerProperties.GetIsInDesignMode(control))
            {
                // since we query for this value in the parent, there is no way we can get a proper validation aggregator,
                // unless if we delay the initialization until the control is loaded
                if (!control.IsLoaded)
                {
                    // Each change made before load adds one more Loaded handler. Each run of
                    // OnControlLoaded removes one and reconfigures, and the rule lookup below
                    // keeps the repeats from adding a second rule.
                    control.Loaded += new RoutedEventHandler(OnControlLoaded);
                    // Nothing is configured yet; all attached values are read when the control
                    // loads.
                    return;
                }

                // grab binding
                binding = BindingOperations.GetBinding(control, TextBox.TextProperty);
                // The binding is looked up on TextBox.TextProperty, so the control must carry a
                // binding on that property. Any other control ends here with an exception.
                if (binding == null)
                {
                    throw new InvalidOperationException(string.Format("Control {0} must be bound for validation to occur", control.Name));
                }

                // fecth the rule, it's strange that it's impossible to simply query for the rule via a simple look up by class, should not need this ...
                rule = null;
                // At most one rule of this type may sit on the binding. A rule declared in markup
                // is reused and configured, and a second one throws.
                foreach (ValidationRule validationRule in binding.ValidationRules)
                {
                    if (validationRule is ValidationRuleIPAddress)
                    {
                        if (rule == null)
                        {
                            rule = (ValidationRuleIPAddress)validationRule;
                        }
                        else
                        {
                            throw new InvalidOperationException("Only one rule of type ValidationRuleIPAddress is allowed in the list of validation rules for " + control.Name);
                        }
                    }
                }

                // if the rule is not found, add one to the list
                if (rule == null)
                {
                    // Created with the control so its reporter exists before the aggregator is
                    // assigned below, which lets that assignment reach the reporter. With no
                    // attached aggregator, null is passed on.
                    rule = new ValidationRuleIPAddress(control);
                    binding.ValidationRules.Add(rule);
                }

                // assign the properties of the rule
                rule.Aggregator = (ValidationAggregator)control.GetValue(AggregatorProperty);
                // The attached message replaces the rule's own only when one was set, so null
                // leaves the existing message in place.
                if (control.GetValue(ErrorMessageProperty) != null)
                {
                    rule.ErrorMessage = (string)control.GetValue(ErrorMessageProperty);
                }
                // All four flags are copied on every run, so a change to any one attached property
                // re-applies the others too. Their attached defaults of true match the rule's own
                // field defaults.
                rule.AllowAny = GetAllowAny(control);
                rule.AllowFQDN = GetAllowFQDN(control);
                rule.AllowIPv4 = GetAllowIPv4(control);
                rule.AllowIPv6 = GetAllowIPv6(control);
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

            // Only a Control may carry these attached properties; setting one on any other element
            // throws at once.
            element = depObj as Control;
            if (element == null)
            {
                throw new InvalidOperationException("Invalid FrameworkElement type for the ValidatorIPAddress validation rule");
            }

            // Every attached property change, including the first, funnels into the same
            // reconfiguration, so this may run several times for one control.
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
            // Leaves the Loaded event unhandled so other handlers on the route still see it.
            e.Handled = false;
        }

        #endregion
    }
}
