/*
 * Combines the Validated flags of ValidationReporter objects into one boolean: all must be true,
 * or any one may be true, depending on RequireAllTrue. UpdateBoolean registers a reporter and only
 * marks the cached result stale. The flags are re-read lazily on the next read of
 * AggregateBoolean, so a read after a report reflects it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace EVDEVAN.Core.WPF
{
    [Serializable]
    public class ValidationAggregator
    {
        public bool AggregateBoolean
        {
            get
            {
                if(a_needs_reevaluation)
                {
                    EvaluateBoolean();
                }
                return a_boolean;
            }
        }
        public bool RequireAllTrue
        {
            get
            {
                return a_require_all_true;
            }
            set
            {
                // Only an actual change of mode marks the cached result stale.
                if (a_require_all_true != value)
                {
                    a_needs_reevaluation = true;
                }
                a_require_all_true = value;
            }
        }

        private void EvaluateBoolean()
        {
            // Starting at true means an empty reporter set yields true in both modes.
            a_boolean=true;
            foreach (ValidationReporter rep in a_reporters)
            {
                if (a_require_all_true)
                {
                    a_boolean =  a_boolean && rep.Validated;
                    if (a_boolean == false)
                    {
                        break;
                    }
                }
                else
                {
                    // In any-true mode the result is the first true found, or false once every
                    // reporter is false; e.g. flags false,true give true.
                    a_boolean =  rep.Validated;
                    if (a_boolean == true)
                    {
                        break;
                    }
                }
            }
            a_needs_reevaluation = false;
        }
        public void UpdateBoolean(ValidationReporter validationReporter)
        {
            if(!a_reporters.Contains(validationReporter))
            {
                a_reporters.Add(validationReporter);
            }
            a_needs_reevaluation=true;
        }

        private bool a_boolean=true;
        private bool a_needs_reevaluation=true;
        private bool a_require_all_true=true;

        private HashSet<ValidationReporter> a_reporters=new HashSet<ValidationReporter>();
    }

}
