using System.Windows.Forms;
using EVDEVAN.Core.Forms.Validation;
using Xunit;

namespace EVDEVAN.Tests
{
    public class ValidatorTests
    {
        static GroupBox Box(Control parent, params Control[] members)
        {
            var box = new GroupBox();
            box.Controls.AddRange(members);
            parent.Controls.Add(box);
            return box;
        }

        class NameRequired : CustomValidator
        {
            public override bool Validate(ValidatorProperties vp) { return vp.Target.Text != ""; }
        }

        [Fact]
        public void GroupBoxNeedsOneMemberChecked()
        {
            using (var form = new Form())
            using (var validator = new ValidatorGroupBox())
            {
                var check = new CheckBox();
                var checks = Box(form, check, new CheckBox());
                var radio = new RadioButton();
                var radios = Box(form, radio);
                validator.SetCheckAtLeastOne(checks, true);
                validator.SetCheckAtLeastOne(radios, true);
                form.Show();

                Assert.False(validator.ValidateOnForm(validator.ManageProperties(checks)));
                Assert.Equal("At least one of the member checkboxes must be checked", validator.ErrorProvider.GetError(checks));
                check.Checked = true;
                Assert.True(validator.ValidateOnForm(validator.ManageProperties(checks)));
                Assert.Equal("", validator.ErrorProvider.GetError(checks));

                Assert.False(validator.ValidateOnForm(validator.ManageProperties(radios)));
                radio.Checked = true;
                Assert.True(validator.ValidateOnForm(validator.ManageProperties(radios)));

                var empty = Box(form, new CheckBox());
                validator.SetCheckAtLeastOne(empty, false);
                Assert.True(validator.ValidateOnForm(validator.ManageProperties(empty)));
            }
        }

        [Fact]
        public void NestedFailureAndCustomRuleFailTheBox()
        {
            using (var form = new Form())
            using (var validator = new ValidatorGroupBox())
            {
                var panel = new Panel();
                var outer = Box(form, panel);
                var inner = Box(panel, new CheckBox());
                validator.SetValidateContainedControls(outer, true);
                validator.SetValidateContainedControls(panel, true);
                validator.SetCheckAtLeastOne(inner, true);
                form.Show();
                // Mono's ErrorProvider adds a window to the panel's controls, so a nested pass is
                // not tried here: the panel's scan would meet a new window at each step
                Assert.False(validator.ValidateOnForm(validator.ManageProperties(outer)));

                var named = Box(form);
                validator.ManageProperties(named).CustomValidator = new NameRequired { Text = "The box needs a name" };
                Assert.False(validator.ValidateOnForm(validator.ManageProperties(named)));
                Assert.Equal("The box needs a name", validator.ErrorProvider.GetError(named));
            }
        }

        [Fact]
        public void ValidatingButtonSetsOkOnlyWhenTheFormIsValid()
        {
            using (var form = new Form())
            using (var boxes = new ValidatorGroupBox())
            using (var buttons = new ValidatorButton())
            {
                var check = new CheckBox();
                boxes.SetCheckAtLeastOne(Box(form, check), true);
                var ok = new Button { DialogResult = DialogResult.OK };
                form.Controls.Add(ok);
                buttons.SetReturnResultOk(ok, true);
                buttons.SetInvokeContainerValidation(ok, true);
                Assert.Equal(DialogResult.None, ok.DialogResult);
                var cancel = new Button();
                form.Controls.Add(cancel);
                buttons.SetReturnResultOk(cancel, false);
                form.Show();

                cancel.PerformClick();
                Assert.Equal(DialogResult.None, form.DialogResult);
                ok.PerformClick();
                Assert.Equal(DialogResult.None, form.DialogResult);
                check.Checked = true;
                ok.PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
        }
    }
}
