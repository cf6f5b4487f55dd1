namespace EVDEVAN.Core.WPF
{
    #region Imports

    using System;
    using System.Windows.Controls;
    using System.Net.Sockets;
    using System.Globalization;

    #endregion

    /// <summary>
    /// The <see cref="ValidationRuleRangeInt64"/> class validates that the value of a <see cref="Control"/> fits within some long range.
    /// </summary>
    public class ValidationRuleRangeInt64 : ValidationBase
    {
        #region Private Attributes

        /// <summary>
        /// <see langword="long"/> for <see cref="Max"/>
        /// </summary>
        private long vrir_max_value;

        /// <summary>
        /// <see langword="long"/> for <see cref="Min"/>
        /// </summary>
        private long vrir_min_value;

        #endregion

        #region Public Properties

        /// <summary>
        /// <see cref="long"/> that denotes the maximum value.
        /// </summary>
        public long Max
        {
            get
            {
                return vrir_max_value;
            }
            set
            {
                vrir_max_value = value;
            }
        }

        /// <summary>
        /// <see cref="long"/> that denotes the minimum value.
        /// </summary>
        public long Min
        {
            get
            {
                return vrir_min_value;
            }
            set
            {
                vrir_min_value = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ValidationRuleRangeInt64()
            : base()
        {
            // With this default, negative numbers fail until Min is set lower.
            vrir_min_value = 0; // assumes 0 is minimum
            vrir_max_value = long.MaxValue;
            ErrorMessage = "The value must be between {0} and {1} inclusive";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="control"></param>
        public ValidationRuleRangeInt64(Control control)
            : this()
        {
            Control = control;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        public ValidationRuleRangeInt64(long minValue, long maxValue)
            : this()
        {
            vrir_max_value = maxValue;
            vrir_min_value = minValue;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <param name="errorMessage"></param>
        public ValidationRuleRangeInt64(long minValue, long maxValue, string errorMessage)
            : this(minValue, maxValue)
        {
            ErrorMessage = errorMessage;
        }

        #endregion

        /// <summary>
        /// Bounds are inclusive. With Min 1 and Max 65535, "1" and "65535" pass, while "0" and
        /// "70000" fail with the range message.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string stringValue;
            long longValue;
            ValidationResult validationResult;

            // prepare object
            validationResult = ValidationResult.ValidResult;
            // A null or non-string value becomes an empty string, which long.Parse rejects.
            stringValue = (value as string) ?? string.Empty;

            // attempt longing
            try 
            {
                // long.Parse uses the current thread culture and allows a leading sign and
                // surrounding white space. It throws on empty text, other characters or values
                // outside the long range, and all of these land in the catch as a format failure.
                longValue = long.Parse(stringValue);
                if (longValue < Min || longValue > Max)
                {
                    // ErrorMessage must be a valid format string. An exception thrown here is also
                    // caught below and reported as a format failure.
                    validationResult = new ValidationResult(false, string.Format(ErrorMessage, Min, Max));
                }
            }
            catch(Exception)
            {
                // invalid long value
                validationResult = new ValidationResult(false, "Invalid format for integer value");
            }

            // update validation result
            UpdateAggregator(validationResult);
            return validationResult;
        }
    }

}
