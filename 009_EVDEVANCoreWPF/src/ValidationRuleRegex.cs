namespace EVDEVAN.Core.WPF
{
  #region Namespaces

  using System.Windows.Controls;
  using System.Globalization;
  using System;
  using System.Text.RegularExpressions;

  #endregion Namespaces

  /// <summary>
  /// Rule to validate against a regular expression
  /// </summary>
  public class ValidationRuleRegex : ValidationBase
  {
    private string vrr_regex_string;

    /// <summary>
    /// Gets or sets the regex options
    /// </summary>
    public RegexOptions RegexOptions
    {
      get { return vrr_regex_options; }
      set
      {
        // Setting options without a pattern only stores them. The regex is built once RegexString
        // is assigned.
        vrr_regex_options = value;

        // rebuilds the regular expression
        if (this.vrr_regex_string != null)
          this.vrr_regex = new System.Text.RegularExpressions.Regex(this.vrr_regex_string, this.vrr_regex_options);
      }
    }

    /// <summary>
    /// Gets or sets the regex string
    /// </summary>
    public string RegexString
    {
      get { return this.vrr_regex_string; }
      set
      {
        // If the pattern does not parse, the Regex constructor throws and the new string stays
        // stored.
        this.vrr_regex_string = value;

        // rebuilds the regular expression
        if (this.vrr_regex_string != null)
          this.vrr_regex = new System.Text.RegularExpressions.Regex(this.vrr_regex_string, this.vrr_regex_options);;
      }
    }
    
    /// <summary>
    /// These defaults apply to any pattern set before RegexOptions. ExplicitCapture means unnamed
    /// groups capture nothing.
    /// </summary>
    private RegexOptions vrr_regex_options = RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture;
    private Regex vrr_regex;

    /// <summary>
    /// Creates a new instance of ValidationRuleRegex.
    /// </summary>
    public ValidationRuleRegex()
      : base()
    {
    }

    /// <summary>
    /// Creates a new instance of ValidationRuleRegex with a given associated Control.
    /// </summary>
    /// <param name="control">Control that should be validated.</param>
    public ValidationRuleRegex(Control control) : base(control) { }

    /// <summary>
    /// Creates a new instance of ValidationRuleRegex with a given REGEX string.
    /// Uses standard error messages.
    /// </summary>
    /// <param name="regexString">REGEX string.</param>
    public ValidationRuleRegex(string regexString) : this()
    {
      this.RegexString = regexString;
    }

    /// <summary>
    /// Creates a new instance of ValidationRuleRegex with a given REGEX string and error message.
    /// </summary>
    /// <param name="regexString">REGEX string.</param>
    /// <param name="errorMessage">Error message (should be localized).</param>
    public ValidationRuleRegex(string regexString, string errorMessage)
      : this(regexString)
    {
      this.ErrorMessage = errorMessage;
    }


    /// <summary>
    /// Creates a new instance of ValidationRuleRegex with a given REGEX string, error message and REGEX options.
    /// </summary>
    /// <param name="regexString">REGEX string.</param>
    /// <param name="errorMessage">Error message (should be localized).</param>
    /// <param name="regexOptions">REGEX options to use when validating.</param>
    public ValidationRuleRegex(string regexString, string errorMessage, RegexOptions regexOptions)
      : this(regexString, errorMessage)
    {
      // Runs after the pattern was compiled with the default options, so the regex is rebuilt with
      // these.
      this.RegexOptions = regexOptions;
    }

    /// <summary>
    /// Validates against an REGEX string.
    /// </summary>
    /// <param name="value">Object that should be validated (by REGEX).</param>
    /// <param name="cultureInfo">Culture info of the current locale.</param>
    /// <returns>Represents if the provided object is valid as ValidationResult.</returns>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      ValidationResult result = ValidationResult.ValidResult;

      // A null or empty pattern accepts every value.
      if (!string.IsNullOrEmpty(this.RegexString))
      {
        // Non-string values, null included, are matched as an empty string.
        string str_value = value as string ?? string.Empty;

        // IsMatch succeeds on a match anywhere in the value unless the pattern is anchored with ^
        // and $.
        if (!vrr_regex.IsMatch(str_value))
        {
          result = new ValidationResult(false, this.ErrorMessage);
        }
      }

      // Control must be set at this point. A disabled control does not report to the aggregator,
      // but LastValidationResult is still stored.
      if (this.Control.IsEnabled)
        UpdateAggregator(result);
      this.LastValidationResult = result;

      return result;
    }
  }
}
