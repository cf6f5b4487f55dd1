using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace EVDEVAN.Core.Forms.Validation
{
    /// <summary>
    /// When validation runs: each value is a bit of its own, so None can be tested for as well.
    /// None asks for the handlers set before to be removed first.
    /// </summary>
    [Flags]
    public enum Opertunities_Enum
    {
        None = 1,
        Leaving = 2,
        Validating = 4,
        Form = 8
    }

    /// <summary>
    /// A rule of the program's own for one control; Text is the error shown when it fails.
    /// </summary>
    public abstract class CustomValidator
    {
        public string Text { get; set; }

        public abstract bool Validate(ValidatorProperties vp);
    }

    /// <summary>
    /// The validation settings of one extended control, and the validator that extended it.
    /// </summary>
    public class ValidatorProperties
    {
        public Control Target { get; set; }
        public ValidatorBase Validator { get; set; }
        public Opertunities_Enum ValidationEvents { get; set; } = Opertunities_Enum.Form;
        public bool DoReturnResultOk { get; set; } = true;
        public bool DoValidateContainer { get; set; }
        public bool DoValidateContainedControls { get; set; } = true;
        public bool CheckAtLeastOne { get; set; } = true;
        public CustomValidator CustomValidator { get; set; }
    }

    /// <summary>
    /// Base of the validator extenders. Every control has at most one ValidatorProperties, shared
    /// by all validators, so that one validator can validate a container whose controls another
    /// extended: each control is validated by the validator named in its properties.
    /// </summary>
    public abstract class ValidatorBase : Component, IExtenderProvider
    {
        private static readonly ConditionalWeakTable<Control, ValidatorProperties> vb_properties = new ConditionalWeakTable<Control, ValidatorProperties>();
        private readonly ErrorProvider vb_error_provider = new ErrorProvider();

        protected ValidatorBase()
        {
        }

        protected ValidatorBase(IContainer container)
        {
        }

        public ErrorProvider ErrorProvider
        {
            get { return vb_error_provider; }
        }

        public bool CanExtend(object extendee)
        {
            Control target = extendee as Control;
            return target != null && IWillExtend(target);
        }

        public ValidatorProperties ManageProperties(Control target)
        {
            return ManageProperties(target, true);
        }

        /// <summary>
        /// The control's properties; with create, they are made (with this as the validator) when
        /// it has none, and a control this validator extends gets its validation events set.
        /// </summary>
        public ValidatorProperties ManageProperties(Control target, bool create)
        {
            ValidatorProperties vp = null;
            if (target == null || vb_properties.TryGetValue(target, out vp) || !create)
                return vp;
            vp = new ValidatorProperties { Target = target, Validator = this };
            vb_properties.Add(target, vp);
            if (IWillExtend(target))
            {
                SetValidation(target, true);
                SetValidationEvents(target, Opertunities_Enum.None | vp.ValidationEvents);
            }
            return vp;
        }

        protected void ControlOnLeave(object sender, EventArgs e)
        {
            ValidatorProperties vp = ManageProperties(sender as Control, false);
            if (vp != null)
                vp.Validator.ValidateOnLeave(vp);
        }

        protected void ControlOnValidating(object sender, CancelEventArgs e)
        {
            ValidatorProperties vp = ManageProperties(sender as Control, false);
            if (vp != null && !vp.Validator.ValidateOnValidating(vp))
                e.Cancel = true;
        }

        /// <summary>
        /// Validates the container and each control in it that has properties, all of them so
        /// that every error shows; true when all pass.
        /// </summary>
        public bool ValidateContainer(Control container)
        {
            bool all_ok = true;
            ValidatorProperties vp = ManageProperties(container, false);
            if (vp != null)
                all_ok = vp.Validator.ValidateOnForm(vp);
            foreach (Control child in container.Controls)
            {
                vp = ManageProperties(child, false);
                if (vp != null && !vp.Validator.ValidateOnForm(vp))
                    all_ok = false;
            }
            return all_ok;
        }

        protected abstract bool IWillExtend(Control target);

        protected virtual void SetValidation(Control target, bool val)
        {
        }

        protected virtual void SetValidationEvents(Control target, Opertunities_Enum val)
        {
        }

        public virtual bool ValidateOnLeave(ValidatorProperties vp)
        {
            return true;
        }

        public virtual bool ValidateOnForm(ValidatorProperties vp)
        {
            return true;
        }

        public virtual bool ValidateOnValidating(ValidatorProperties vp)
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                vb_error_provider.Dispose();
            base.Dispose(disposing);
        }
    }
}
