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
    /// The <see cref="ValidatorMatching"/> class validates that the value of a <see cref="Control"/> is matching the one from another <see cref="Control"/>.
    /// </summary>
    public static class ValidatorMatching
    {
        #region Private Attributes

        /// <summary>
        /// <see cref="ValidationAggregator"/> attached property.
        /// </summary>
        public static readonly DependencyProperty AggregatorProperty = DependencyProperty.RegisterAttached(
            "Aggregator",
            typeof(ValidationAggregator),
            typeof(ValidatorMatching),
            new UIPropertyMetadata(null, OnAttachedPropertyChanged));

        /// <summary>
        /// <see cref="String"/> attached property.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.RegisterAttached(
            "ErrorMessage",
            typeof(string),
            typeof(ValidatorMatching),
            new UIPropertyMetadata(null, OnAttachedPropertyChanged));

        /// <summary>
        /// <see cref="Control"/> attached property.
        /// </summary>
        public static readonly DependencyProperty CompareToControlProperty = DependencyProperty.RegisterAttached(
            "CompareToControl",
            typeof(FrameworkElement),
            typeof(ValidatorMatching),
            new UIPropertyMetadata(null, OnAttachedPropertyChanged));

        /// <summary>
        /// <see cref="String"/> attached property.
        /// </summary>
        public static readonly DependencyProperty CompareToPropertyNameProperty = DependencyProperty.RegisterAttached(
            "CompareToPropertyName",
            typeof(string),
            typeof(ValidatorMatching),
            new UIPropertyMetadata(null, OnAttachedPropertyChanged));

        /// <summary>
        /// <see cref="Boolean"/> attached property.
        /// </summary>
        public static readonly DependencyProperty IgnoreCaseProperty = DependencyProperty.RegisterAttached(
            "IgnoreCase",
            typeof(bool),
            typeof(ValidatorMatching),
            new UIPropertyMetadata(false, OnAttachedPropertyChanged));

        #endregion

        #region Static Methods

        /// <summary>
        /// Gets the <see cref="ValidationAggregator"/> attached to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="ValidationAggregator"/> from.</param>
        /// <returns>The <see cref="ValidationAggregator"/> of the <see cref="Control"/> instance.</returns>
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
        /// Gets the <see cref="Boolean"/> attached property that denotes the process to compare values is ignoring case sensitivity.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to retrieve the <see cref="Boolean"/> attached property from.</param>
        /// <returns>The <see cref="Boolean"/> that the process to compare values is ignoring case sensitivity.</returns>
        public static bool GetIgnoreCase(Control control)
        {
            return (bool)control.GetValue(IgnoreCaseProperty);
        }

        /// <summary>
        /// Sets the <see cref="Boolean"/> attached property to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to apply the <see cref="Boolean"/> attached property to.</param>
        /// <param name="value">The <see cref="Boolean"/> that the process to compare values is ignoring case sensitivity.</param>
        public static void SetIgnoreCase(Control control, bool value)
        {
            control.SetValue(IgnoreCaseProperty, value);
        }

        /// <summary>
        /// Gets the <see cref="Control"/> attached property to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to apply the <see cref="Control"/> attached property to.</param>
        /// <returns>The <see cref="Control"/> that has to match the value.</returns>
        public static FrameworkElement GetCompareToControl(Control control)
        {
            return (FrameworkElement)control.GetValue(CompareToControlProperty);
        }

        /// <summary>
        /// Sets the <see cref="Control"/> attached property to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to apply the <see cref="Control"/> attached property to.</param>
        /// <param name="value">The <see cref="FrameworkElement"/> that has to match the value.</param>
        public static void SetCompareToControl(FrameworkElement control, object value)
        {
            // The value is stored in a property typed FrameworkElement, so SetValue rejects
            // anything else.
            control.SetValue(CompareToControlProperty, value);
        }

        /// <summary>
        /// Gets the <see cref="Control"/> attached property to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to apply the <see cref="Control"/> attached property to.</param>
        /// <returns>The <see cref="String"/> of the <see cref="Control"/> that has to match the value.</returns>
        public static string GetCompareToPropertyName(Control control)
        {
            return (string)control.GetValue(CompareToPropertyNameProperty);
        }

        /// <summary>
        /// Sets the <see cref="Control"/> attached property to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to apply the <see cref="Control"/> attached property to.</param>
        /// <param name="value">The <see cref="String"/> of the <see cref="Control"/> that has to match the value.</param>
        public static void SetCompareToPropertyName(Control control, string value)
        {
            control.SetValue(CompareToPropertyNameProperty, value);
        }
       
        /// <summary>
        /// Configure validation for the <see cref="Control"/>.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to configure the validation of.</param>
        private static void ConfigureValidationRule(Control control)
        {
            ValidationRuleMatching rule;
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
                if (control is PasswordBox)
                {
                    // A PasswordBox yields no binding and so reaches the exception below, as does
                    // any control that is not a TextBox. Only a TextBox with a Text binding gets a
                    // rule.
                    binding = null;
                }
                else if (control is TextBox)
                {
                    binding = BindingOperations.GetBinding((TextBox)control, TextBox.TextProperty);
                }
                else
                {
                    binding = null;
                }

                // Also reached when a TextBox has no binding on Text.
                if (binding == null)
                {
                    throw new InvalidOperationException(string.Format("Control {0} must be bound for validation to occur", control.Name));
                }

                // fecth the rule, it's strange that it's impossible to simply query for the rule via a simple look up by class, should not need this ...
                rule = null;
                // At most one matching rule may sit on the binding. One declared in markup is
                // reused, and a second throws.
                foreach (ValidationRule validationRule in binding.ValidationRules)
                {
                    if (validationRule is ValidationRuleMatching)
                    {
                        if (rule == null)
                        {
                            rule = (ValidationRuleMatching)validationRule;
                        }
                        else
                        {
                            throw new InvalidOperationException("Only one rule of type ValidationRuleMatching is allowed in the list of validation rules for " + control.Name);
                        }
                    }
                }
                
                // if the rule is not found, add one to the list
                if (rule == null)
                {
                    // Created with the control so its reporter exists before the aggregator is
                    // assigned below, which lets that assignment reach the reporter.
                    rule = new ValidationRuleMatching(control);
                    binding.ValidationRules.Add(rule);
                }

                // assign the properties of the rule
                rule.Aggregator = (ValidationAggregator)control.GetValue(AggregatorProperty);
                // A null attached message keeps the rule's own default text.
                if (control.GetValue(ErrorMessageProperty) != null)
                {
                    rule.ErrorMessage = (string)control.GetValue(ErrorMessageProperty);
                }
                // The rule's setter unhooks the previous compare control before hooking the new
                // one, so repeated reconfiguration does not stack handlers.
                rule.CompareToControl = GetCompareToControl(control);
                // Copied as given, null included, on every run.
                rule.CompareToPropertyName = GetCompareToPropertyName(control);
                // Defaults to false, so by default the comparison is case-sensitive.
                rule.IgnoreCase = GetIgnoreCase(control);
                // Makes the rule also run when the bound source pushes a new value into the
                // control, not only when the user types.
                rule.ValidatesOnTargetUpdated = true;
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
                throw new InvalidOperationException("Invalid FrameworkElement type for the ValidatorMatching validation rule");
            }

            // Every attached property change funnels into the same reconfiguration, so setting
            // several in markup runs it several times.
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
