/*
 * Holds one pass/fail flag, starting true, and pushes each change to an optional
 * ValidationAggregator. The aggregator learns of a reporter only through ReportBoolean, so an
 * aggregator set by the constructor or property does not count it until the first report.
 */
using System.Windows.Controls;

namespace EVDEVAN.Core.WPF 
{
    public class ValidationReporter 
    {
        private ValidationAggregator ar_aggregator;
        private ValidationRule ar_rule;

        private bool ar_validated;

        public bool Validated
        {
            get
            {
                return ar_validated;
            }
        }

        public ValidationAggregator ValidationAggregator
        {
            get
            {
                return ar_aggregator;
            }
            set
            {
                ar_aggregator=value;
            }
        }

        public ValidationReporter(ValidationRule rule)
        {
            ar_aggregator = null;
            ar_rule = rule;
            ar_validated = true;
        }

        public ValidationReporter(ValidationRule rule, ValidationAggregator aggregator):this(rule)
        {
            ar_aggregator = aggregator; 
        }

        public void ReportBoolean(bool newStatus)
        {
            // The flag is stored before notifying, so the aggregator reads the new value when it
            // re-evaluates.
            ar_validated=newStatus;
            if(ar_aggregator != null)
            {
                ar_aggregator.UpdateBoolean(this);
            }
        }

    }

}
