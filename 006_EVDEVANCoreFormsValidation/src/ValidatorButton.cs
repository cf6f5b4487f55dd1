/*
 * Extends button controls with two design-time validation properties and, once validation is
 * switched on for a button, hooks its Click to the base class's ControlOnLeave handler. On click,
 * ValidateOnLeave can validate the button's parent container, decides whether to report success,
 * and writes OK or None into the parent form's DialogResult. Per-button settings live in
 * ValidatorProperties objects reached through the base class's ManageProperties.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EVDEVAN.Core.Forms.Validation
{
    /// <summary>
    /// These attributes make the designer show ReturnResultOk and InvokeContainerValidation on
    /// extended controls, backed by the Get and Set method pairs below.
    /// </summary>
    [ProvideProperty("ReturnResultOk", typeof(Control))]
    [ProvideProperty("InvokeContainerValidation", typeof(Control))]

    public class ValidatorButton : ValidatorBase
    {
        #region construction and cleanup

        public ValidatorButton(System.ComponentModel.IContainer container) : base(container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            InitializeComponent();
        }

        public ValidatorButton()
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            InitializeComponent();
        
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            //
            // ValidatorButton
            //
        }
        #endregion

        #region Custom implementation

        #region ValidatorProperties interface

        [DefaultValue(true)]
        [Category("Validation"), Description("Make this button the OK button")]
        public bool GetReturnResultOk(Control target) 
        {
            // When ManageProperties returns null for the target, the getter reports true, matching
            // DefaultValue(true).
            return ManageProperties(target) == null || ManageProperties(target).DoReturnResultOk;
        }

        [DefaultValue(false)]
        [Category("Validation"), Description("Indidcates that this control will invoke container level validation")]
        public bool GetInvokeContainerValidation(Control target) 
        {
            // A null properties object yields false here, matching DefaultValue(false).
            return ManageProperties(target) != null && ManageProperties(target).DoValidateContainer;
        }

        [DefaultValue(true)]
        [Category("Validation"), Description("Make this button the OK button")]
        public void SetReturnResultOk(Control target, bool val) 
        {
            // The value is ignored when no properties object is found for the target.
            if (ManageProperties(target) != null) 
            {
                ManageProperties(target).DoReturnResultOk = val;
            }
        }

        [Category("Validation"), Description("Indidcates that this control will invoke container level validation")]
        public void SetInvokeContainerValidation(Control target, bool val) 
        {
            if (ManageProperties(target) != null) 
            {
                ManageProperties(target).DoValidateContainer = val;
            }
        }
        #endregion

        #region Overrides

        protected override bool IWillExtend(Control target)
        {
            // Only ButtonBase-derived controls are extended, so buttons, check boxes and radio
            // buttons qualify.
            return target is ButtonBase;
        }

        protected override void SetValidation(Control target, bool val) 
        {
            if (val) 
            {
                target.Click += new EventHandler(ControlOnLeave);
            } 
            else 
            {
                // Removal with a new delegate still unhooks the earlier subscription, because
                // delegates compare equal by target and method.
                target.Click -= new EventHandler(ControlOnLeave);
            }

            // With CausesValidation on, moving focus to this button raises Validating on the
            // control being left.
            target.CausesValidation = val;

            // Clearing the Button's own DialogResult stops the click from closing a modal form by
            // itself; ValidateOnLeave sets the form's result instead.
            if (val && target is Button) 
            {
                ((Button) target).DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// The value is treated as bit flags: each member is tested with &amp; and converted to
        /// bool, nonzero meaning set, so a Validating bit subscribes ControlOnValidating.
        /// </summary>
        protected override void SetValidationEvents(Control target, Opertunities_Enum val) 
        {
            if (Convert.ToBoolean(val & Opertunities_Enum.None)) 
            {
                target.Validating -= new CancelEventHandler(ControlOnValidating);
            }
            if (Convert.ToBoolean(val & Opertunities_Enum.Validating)) 
            {
                target.Validating += new CancelEventHandler(ControlOnValidating);
            }
        }
        
        /// <summary>
        /// Returns false only when container validation was requested and either the container
        /// failed or ReturnResultOk is off. The result is OK only for a button with ReturnResultOk
        /// on.
        /// </summary>
        public override bool ValidateOnLeave(ValidatorProperties vp)
        {
            // Result starts at None, so a button without ReturnResultOk writes None into the
            // form's DialogResult, which keeps a modal form open.
            DialogResult result = DialogResult.None;
            bool toReturn = true;

            if (vp.DoValidateContainer)
            {
                // ValidateContainer runs first, so the container is validated even when
                // ReturnResultOk is off; for example, a passing container with ReturnResultOk off
                // still returns false.
                if (ValidateContainer(vp.Target.Parent) && vp.DoReturnResultOk)
                    result = DialogResult.OK;
                else
                    toReturn = false;
            }
            else if (vp.DoReturnResultOk)
                result = DialogResult.OK;

            // Only a direct Form parent receives the result, so a button inside a panel or group
            // box leaves the form's DialogResult untouched.
            if (vp.Target.Parent is Form)
                ((Form)vp.Target.Parent).DialogResult = result;

            return toReturn;
        }

        #endregion

        #endregion
    }
}
