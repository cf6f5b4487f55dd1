/*
 * Extends group boxes, panels and tab pages with two properties, CheckAtLeastOne and
 * ValidateContainedControls. Each of the three ValidateOn entry points either runs the container's
 * CustomValidator alone or calls ValidateControl with the matching Opertunities_Enum flag.
 * ValidateControl walks the direct children. A checked CheckBox or RadioButton ends the scan with
 * success, and a nested container is handed to ValidateContainedControl. Other children that have
 * validator properties are validated by their own validators when ValidateContainedControls is on.
 * Errors are shown on the container through ErrorProvider.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace EVDEVAN.Core.Forms.Validation
{
    [ProvideProperty("CheckAtLeastOne", typeof(System.Windows.Forms.Control))]
    [ProvideProperty("ValidateContainedControls", typeof(System.Windows.Forms.Control))]

    public class ValidatorGroupBox : ValidatorBase
    {
        #region construction and cleanup
        #region Designer constructors

        public ValidatorGroupBox(System.ComponentModel.IContainer container) : base(container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            InitializeComponent();
        }

        public ValidatorGroupBox()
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
            // ValidatorGroupBox
            //
        }
        #endregion
        #endregion

        #region Custom implementation

        #region ValidatorProperties interface

        [DefaultValue(true)]
        [Category("Validation")]
        public virtual bool GetCheckAtLeastOne(Control target)
        {
            ValidatorProperties VP = ManageProperties(target);

            // A target with no properties reads as true for both flags, in line with
            // DefaultValue(true).
            return VP == null || VP.CheckAtLeastOne;
        }

        [DefaultValue(true)]
        [Category("Validation")]
        public virtual bool GetValidateContainedControls(Control target)
        {
            ValidatorProperties VP = ManageProperties(target);

            return VP == null || VP.DoValidateContainedControls;
        }

        [DefaultValue(true)]
        [Category("Validation")]
        public virtual void SetCheckAtLeastOne(Control target, bool val)
        {
            ValidatorProperties VP = ManageProperties(target);

            // When no properties exist for the target the value is dropped.
            if (VP != null)
                VP.CheckAtLeastOne = val;
        }

        [DefaultValue(true)]
        [Category("Validation")]
        public virtual void SetValidateContainedControls(Control target, bool val)
        {
            ValidatorProperties VP = ManageProperties(target);

            if (VP != null)
                VP.DoValidateContainedControls = val;
        }
        #endregion

        #region Overrides

        protected override bool IWillExtend(Control target)
        {
            // The same test picks out nested containers inside ValidateControl, so these three
            // types are the ones treated as sub-containers there.
            return (target is GroupBox || target is Panel || target is System.Windows.Forms.TabPage);
        }

        /// <summary>
        /// Leaving and Validating are tested separately, so a value carrying both flags attaches
        /// both handlers.
        /// </summary>
        protected override void SetValidationEvents(Control target, Opertunities_Enum val) 
        {
            if (Convert.ToBoolean(val & Opertunities_Enum.None)) 
            {
                target.Leave -= new EventHandler(ControlOnLeave);
                target.Validating -= new CancelEventHandler(ControlOnValidating);
            }
            if (Convert.ToBoolean(val & Opertunities_Enum.Leaving)) 
            {
                target.Leave += new EventHandler(ControlOnLeave);
            }
            if (Convert.ToBoolean(val & Opertunities_Enum.Validating)) 
            {
                target.Validating += new CancelEventHandler(ControlOnValidating);
            }
        }

        /// <summary>
        /// Validates the direct children of a nested container through each child's own validator,
        /// without the CheckAtLeastOne test. It returns true in three cases: the container has no
        /// properties, has ValidateContainedControls off, or has ValidationEvents lacking
        /// target_validation. Otherwise it returns the result of the last child checked, stopping
        /// at the first failure, and true for an empty container.
        /// </summary>
        private bool ValidateContainedControl(Control control, Opertunities_Enum target_validation) 
        {
            ValidatorProperties TempVP;
            ValidatorProperties SelectedVP;
            bool temp_worked = true;

            //VALIDATE ALL OF ITS CONTROLS
            TempVP = ManageProperties(control,false);
            if(TempVP != null)
            {
                if(TempVP.DoValidateContainedControls && Convert.ToBoolean(TempVP.ValidationEvents & target_validation))
                {
                    foreach(Control child_control in control.Controls)
                    {
                        SelectedVP = ManageProperties(child_control);

                        // When several flags are set, Form is tried first, then Leaving, then
                        // Validating, so only one validator method runs per child.
                        if (Convert.ToBoolean(target_validation & Opertunities_Enum.Form)) 
                        {
                            temp_worked = SelectedVP.Validator.ValidateOnForm(SelectedVP);
                        }
                        else if (Convert.ToBoolean(target_validation & Opertunities_Enum.Leaving)) 
                        {
                            temp_worked = SelectedVP.Validator.ValidateOnLeave(SelectedVP);
                        }
                        else if (Convert.ToBoolean(target_validation & Opertunities_Enum.Validating)) 
                        {
                            temp_worked = SelectedVP.Validator.ValidateOnValidating(SelectedVP);
                        }
                        if (!temp_worked) 
                        {
                            break;
                        }
                    }
                }
            }
            return temp_worked;
        }

        private bool ValidateControl(ValidatorProperties vp, Opertunities_Enum target_validation) 
        {
            bool WASOK = true;
            int numOfAtLeast = 0;

            // Clearing first means a message from an earlier failure does not stay when this pass
            // succeeds; a disabled container is cleared and passes without looking at its
            // children.
            ErrorProvider.SetError(vp.Target,"");

            if(vp.Target.Enabled)
            {
                //VALIDATE ALL OF ITS MEMBER CHECKBOXES
                foreach(Control CHILD in vp.Target.Controls)
                {
                    #region CheckBox
                    // Children are scanned in Controls order and the first checked box returns
                    // success at once, so later children are not validated. Example: with children
                    // CheckBox (checked) then TextBox, the TextBox validator never runs. With the
                    // TextBox first and failing, the result is false.
                    if(CHILD is CheckBox)
                    {
                        // Counted before the Checked test, so on reaching the end of the loop the
                        // count equals the unchecked boxes and option buttons seen.
                        numOfAtLeast ++;
                        
                        if(((CheckBox) CHILD).Checked)
                        {
                            return WASOK;
                        }
                    }//if control is a checkbox
                    #endregion
                
                    #region RadioButton
                    else if(CHILD is RadioButton)
                    {
                        numOfAtLeast ++;
                        
                        if(((RadioButton) CHILD).Checked)
                        {
                            return WASOK;
                        }
                    }//if control is a radio button
                    #endregion

                    #region Container
                    else if(IWillExtend(CHILD))
                    {
                        // A nested container that fails makes this one fail, and the scan of
                        // later children stops.
                        if(!ValidateContainedControl(CHILD, target_validation))
                            return false;
                    }//if control is a container
                    #endregion

                    #region other
                    else if(vp.DoValidateContainedControls)
                    {
                        // Children without validator properties are skipped and leave WASOK
                        // unchanged. A nested container is checked whatever this container's
                        // ValidateContainedControls says, because its branch comes first.
                        ValidatorProperties SelectedVP = ManageProperties(CHILD,false);

                        if(SelectedVP != null)
                        {
                            // Same flag priority as in ValidateContainedControl: Form, then
                            // Leaving, then Validating.
                            if (Convert.ToBoolean(target_validation & Opertunities_Enum.Form)) 
                            {
                                WASOK = SelectedVP.Validator.ValidateOnForm(SelectedVP);
                            }
                            else if (Convert.ToBoolean(target_validation & Opertunities_Enum.Leaving)) 
                            {
                                WASOK = SelectedVP.Validator.ValidateOnLeave(SelectedVP);
                            }
                            else if (Convert.ToBoolean(target_validation & Opertunities_Enum.Validating)) 
                            {
                                WASOK = SelectedVP.Validator.ValidateOnValidating(SelectedVP);
                            }

                            if (!WASOK) 
                            {
                                return WASOK;
                            }
                        }
                    }
                    #endregion
                }//for each control

                // Reached only when no member was checked. With CheckAtLeastOne on, any checkbox
                // or option button in the container then means failure; a container with none
                // passes.
                if (vp.CheckAtLeastOne && numOfAtLeast > 0)//if there any of the Checkedtype
                {
                    // Example: a group box holding three unchecked checkboxes arrives with
                    // numOfAtLeast 3 and fails here; with CheckAtLeastOne off it passes.
                    ErrorProvider.SetError(vp.Target,"At least one of the member checkboxes must be checked");
                    WASOK = false;
                }
            }//if enabled
            
            
            // True here means every validated child passed and no box check failed, or the
            // container is disabled.
            return WASOK;
        }

        /// <summary>
        /// A CustomValidator replaces the built-in checks completely. When it fails, its Text is
        /// shown on the container. ValidateControl is not run, so member checkboxes and child
        /// validators are ignored.
        /// </summary>
        public override bool ValidateOnForm(ValidatorProperties vp)
        {
            bool WASOK = true;

            if (vp.CustomValidator != null)
            {
                if (!vp.CustomValidator.Validate(vp))
                {
                    ErrorProvider.SetError(vp.Target,vp.CustomValidator.Text);
                    WASOK = false;
                }
            }
            else
                WASOK = ValidateControl(vp, Opertunities_Enum.Form);

            return WASOK;
        }

        /// <summary>
        /// Same shape as ValidateOnForm; only the flag given to ValidateControl differs, which
        /// makes children run ValidateOnValidating.
        /// </summary>
        public override bool ValidateOnValidating(ValidatorProperties vp)
        {
            bool WASOK = true;

            if (vp.CustomValidator != null)
            {
                if (!vp.CustomValidator.Validate(vp))
                {
                    ErrorProvider.SetError(vp.Target,vp.CustomValidator.Text);
                    WASOK = false;
                }
            }
            else
                WASOK = ValidateControl(vp, Opertunities_Enum.Validating);

            return WASOK;
        }

        /// <summary>
        /// Same shape again, with the Leaving flag, so children run ValidateOnLeave.
        /// </summary>
        public override bool ValidateOnLeave(ValidatorProperties vp)
        {
            bool WASOK = true;

            if (vp.CustomValidator != null)
            {
                if (!vp.CustomValidator.Validate(vp))
                {
                    ErrorProvider.SetError(vp.Target,vp.CustomValidator.Text);
                    WASOK = false;
                }
            }
            else
                WASOK = ValidateControl(vp, Opertunities_Enum.Leaving);

            return WASOK;
        }

        #endregion

        #endregion
    }
}
