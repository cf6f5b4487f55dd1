namespace EVDEVAN.Core.WPF
{
    #region Imports

    using System;
    using System.Windows.Controls;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;
    using System.Globalization;

    #endregion

    /// <summary>
    /// The <see cref="ValidationRuleIPAddress"/> class validates that an IP address is legit.
    /// </summary>
    public class ValidationRuleIPAddress : ValidationBase
    {
        #region Private Attributes

        /// <summary>
        /// Flag for <see cref="AllowAny"/>
        /// </summary>
        private bool vrip_allow_any = true;

        /// <summary>
        /// Flag for <see cref="AllowFQDN"/>
        /// </summary>
        private bool vrip_allow_fqdn = true;

        /// <summary>
        /// Flag for <see cref="AllowIPv4"/>
        /// </summary>
        private bool vrip_allow_ipv4 = true;

        /// <summary>
        /// Flag for <see cref="AllowIPv6"/>
        /// </summary>
        private bool vrip_allow_ipv6 = true;

        #endregion

        #region Public Properties

        /// <summary>
        /// Flag that determines if any address is allowed.
        /// </summary>
        public bool AllowAny
        {
            get
            {
                return vrip_allow_any;
            }
            set
            {
                vrip_allow_any = value;
            }
        }

        /// <summary>
        /// Flag that determines if FQDN is allowed.
        /// </summary>
        public bool AllowFQDN
        {
            get
            {
                return vrip_allow_fqdn;
            }
            set
            {
                vrip_allow_fqdn = value;
            }
        }

        /// <summary>
        /// Flag that determines if IPv4 is allowed.
        /// </summary>
        public bool AllowIPv4
        {
            get
            {
                return vrip_allow_ipv4;
            }
            set
            {
                vrip_allow_ipv4 = value;
            }
        }

        /// <summary>
        /// Flag that determines if IPv6 is allowed.
        /// </summary>
        public bool AllowIPv6
        {
            get
            {
                return vrip_allow_ipv6;
            }
            set
            {
                vrip_allow_ipv6 = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ValidationRuleIPAddress()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="control"></param>
        public ValidationRuleIPAddress(System.Windows.Controls.Control control)
            : base(control)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="control"></param>
        /// <param name="errorMessage"></param>
        public ValidationRuleIPAddress(System.Windows.Controls.Control control, string errorMessage)
            : this(control)
        {
            ErrorMessage = errorMessage;
        }

        #endregion

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult validationResult;
            string ipAddress;
            IPAddress checkIPAddress;
            Regex regexFQDN;
            Match checkFQDN;

            // prepare object
            validationResult = ValidationResult.ValidResult;
            // A null or non-string value is checked as an empty string. That fails both parsing
            // and the pattern and is reported as unrecognizable.
            ipAddress = (value as string) ?? string.Empty;

            // check for special iPv4 - ex. "zero address"
            if (string.Equals(ipAddress, "Any", StringComparison.CurrentCultureIgnoreCase) || string.Equals(ipAddress, "IPv4Any", StringComparison.CurrentCultureIgnoreCase))
            {
                // allow zero address?
                if (!AllowAny || !AllowIPv4)
                {
                    validationResult = new ValidationResult(false, "IPv4 ANY address is not allowed");
                }
            }
            // check for special iPv6 - ex. "zero address"
            else if (string.Equals(ipAddress, "IPv6Any", StringComparison.CurrentCultureIgnoreCase))
            {
                // allow zero address?
                if (!AllowAny || !AllowIPv6)
                {
                    validationResult = new ValidationResult(false, "IPv6 ANY address is not allowed");
                }
            }
            else
            {
                // parse the address
                try
                {
                    // parse IPv4 or IPv6
                    checkIPAddress = IPAddress.Parse(ipAddress);
                    // IPAddress.Parse also accepts short forms such as "10.1" or a bare number,
                    // which then count as IPv4 addresses.
                    if (checkIPAddress.AddressFamily == AddressFamily.InterNetwork && !AllowIPv4)
                    {
                        validationResult = new ValidationResult(false, "IPv4 formated addresses (xxx.xxx.xxx.xxx) are not allowed");
                    }
                    // Only one address family can match, so at most one of these two checks sets a
                    // failure.
                    if (checkIPAddress.AddressFamily == AddressFamily.InterNetworkV6 && !AllowIPv6)
                    {
                        validationResult = new ValidationResult(false, "IPv6 formated addresses are not allowed");
                    }
                }
                catch(Exception)
                {
                    // attempt at validating fqdn
                    regexFQDN = new Regex(@"\A([\w-]+\.)+[a-zA-Z]{2,4}\z");
                    // Each label is word characters or hyphens followed by a dot, and the last
                    // label is 2 to 4 ASCII letters. "a.example.org" matches, while "localhost"
                    // and "example.museum" do not. The pattern is anchored at both ends, so a
                    // match covers the whole text.
                    checkFQDN = regexFQDN.Match(ipAddress);
                    if (checkFQDN.Success && checkFQDN.Length == ipAddress.Length)
                    {
                        // check for fqdn addresses allow status
                        if (!AllowFQDN)
                        {
                            validationResult = new ValidationResult(false, "FQDN addresses are not allowed");
                        }
                    }
                    else
                    {
                        // invalid address
                        validationResult = new ValidationResult(false, "Address is not in a recognizable format");
                    }
                }
            }

            // update validation result
            UpdateAggregator(validationResult);
            // Every call reports to the aggregator before returning, failures included.
            return validationResult;
        }
    }
}
