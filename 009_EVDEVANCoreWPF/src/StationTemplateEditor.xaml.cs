using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using EVDEVAN.Core.Net;

namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// Editor for use with generating a #-separated range for imaging/monitoring clients.
    /// </summary>
    public partial class StationTemplateEditor : Window
    {
        #region Private Attributes

        string ste_template = "";
        int ste_generation_count = 100;
        string ste_template_original;
        string ste_generation_count_original;
        StationTemplateGenerator.GenerationType ste_generataion_type_original;
        ValidationAggregator ste_aggregator;
        bool ste_is_modified = false;
        bool ste_valid = false;

        #endregion

        #region Public Constructors & Properties

        /// <summary>
        /// Construcst a new <code>StationTemplateEditor</code> with platform defaults.
        /// </summary>
        public StationTemplateEditor() : base()
        {
            InitializeComponent();
            ste_aggregator = (ValidationAggregator)Resources["SaveAggregator"];
            // Checking this fires the handler before Loaded. IsLoaded is still false, so the
            // dialog is not marked modified.
            rb_NumericOnly.IsChecked = true;
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseCommandExecuted, CloseCommandCanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, SaveCommandExecuted, SaveCommandCanExecute));
            
            DataContext = this;
            ste_template_original = "";
            // Originals are captured so OnClosing can restore them, for example "" and "100" with
            // platform defaults.
            ste_generation_count_original = GenerationCount;
            ste_generataion_type_original = StationTemplateGenerator.GenerationType.Numeric;
        }

        /// <summary>
        /// Creates a new <code>StationTemplateEditor</code> with the given parameters.
        /// </summary>
        /// <param name="templateBase">The template string to use.</param>
        /// <param name="generationCount">The number of items to use.</param>
        /// <param name="generationType">The generation type.</param>
        public StationTemplateEditor(string templateBase, int generationCount, StationTemplateGenerator.GenerationType generationType) : this()
        {
            StationTemplate = templateBase;
            ste_template_original = StationTemplate;
            GenerationCount = generationCount.ToString();
            ste_generation_count_original = GenerationCount;
            ste_generataion_type_original = generationType;
            switch(generationType)
            {
                case StationTemplateGenerator.GenerationType.AlphaNumeric:
                    rb_AlphaNumeric.IsChecked = true;
                    break;
                case StationTemplateGenerator.GenerationType.Alphabetical:
                    rb_AlphaOnly.IsChecked = true;
                    break;
                case StationTemplateGenerator.GenerationType.Numeric:
                    rb_NumericOnly.IsChecked = true;
                    break;
            }
            UpdateSamples();
        }

        private void CloseCommandCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CloseCommandExecuted(object target, ExecutedRoutedEventArgs e)
        {
            Close();
            e.Handled = true;
        }

        /// <summary>
        /// Determines whether the window may close, asking before unsaved changes are discarded.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs" /> instance containing the event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Call the base class's method first.
            base.OnClosing(e);

            // do we have any unsaved changes?
            if (ste_is_modified)
            {
                // Closing goes ahead only when the prompt returns true. The original values are
                // then put back.
                e.Cancel = !MessageBoxes.DiscardChanges.Show(this);
                if (!e.Cancel)
                {
                    if (ste_generation_count_original != null) GenerationCount = ste_generation_count_original;
                    if (ste_template_original != null) ste_template = ste_template_original;
                    ste_is_modified = false;
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The preview skipped while the dialog was being set up is generated now, and any
            // modified flag raised meanwhile is cleared.
            UpdateSamples();
            ste_is_modified = false;
        }
        private void SaveCommandCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            // Save needs an edit, a preview that generated successfully, and every validator in
            // the aggregator passing.
            e.CanExecute = (ste_is_modified && ste_valid && ste_aggregator.AggregateBoolean);
        }
        private void SaveCommandExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // The flag is cleared before Close so OnClosing does not ask about discarding.
            ste_is_modified = false;
            DialogResult = true;
            Close();
            e.Handled = true;
        }

        #endregion

        #region Public properties

        public string StationTemplate
        {
            get
            {
                return ste_template;
            }
            set
            {
                ste_template = value;
            }
        }

        public string GenerationCount
        {
            get
            {
                return ste_generation_count.ToString();
            }
            set
            {
                // Throws for non-numeric or out-of-range text. The count then keeps its previous
                // value.
                ste_generation_count = int.Parse(value);
            }
        }

        public StationTemplateGenerator.GenerationType GenerationType
        {
            get
            {
                // If no button is checked, the type falls back to Numeric.
                if (rb_AlphaNumeric.IsChecked.IsTrue())
                {
                    return StationTemplateGenerator.GenerationType.AlphaNumeric;
                }
                else if (rb_AlphaOnly.IsChecked.IsTrue())
                {
                    return StationTemplateGenerator.GenerationType.Alphabetical;
                }
                else
                {
                    return StationTemplateGenerator.GenerationType.Numeric;
                }
            }
        }

        public string TemplateBase
        {
            get
            {
                // Reads the text box directly rather than the bound field, and turns null into "".
                if (string.IsNullOrEmpty(tb_TemplateBase.Text))
                {
                    return "";
                }
                else return tb_TemplateBase.Text;
            }
        }

        #endregion

        #region Event Handler Wire-Ups

        /// <summary>
        /// Generates the preview examples.
        /// </summary>
        public void UpdateSamples()
        {
            // Does nothing before Loaded, so calls made during construction build no preview.
            if (!this.IsLoaded) return;
            lb_Generated.Items.Clear();
            ListBoxItem lbi;
            // Validity is tested on the last index, so a count of 100 checks index 99. The result
            // also gates Save.
            if ((ste_valid = StationTemplateGenerator.Generate(TemplateBase, ste_generation_count-1, GenerationType)!=null))
            {
                // Ten or fewer names are all listed. Otherwise the first five and the last five
                // are shown, so a count of 100 shows indexes 0–4 and 95–99.
                if (ste_generation_count<=10)
                {
                    for (int i = 0; i < Math.Min(10, ste_generation_count); i++)
                    {
                        lbi = new ListBoxItem();
                        lbi.Content = StationTemplateGenerator.Generate(TemplateBase, i, GenerationType);
                        lb_Generated.Items.Add(lbi);
                    }
                }
                else
                {
                    for (int i = 0; i < Math.Min(5, ste_generation_count); i++)
                    {
                        lbi = new ListBoxItem();
                        lbi.Content = StationTemplateGenerator.Generate(TemplateBase, i, GenerationType);
                        lb_Generated.Items.Add(lbi);
                    }
                    if (ste_generation_count > 5)
                    {
                        for (int i = 0; i < Math.Min(5,ste_generation_count-5); i++)
                        {
                            lbi = new ListBoxItem();
                            lbi.Content = StationTemplateGenerator.Generate(TemplateBase, ste_generation_count - 5 + i, GenerationType);
                            lb_Generated.Items.Add(lbi);
                        }
                    }
                }
            }
            else
            {
                lbi = new ListBoxItem();
                lbi.Content = "Invalid combination of parameters";
                lb_Generated.Items.Add(lbi);
            }
        }

        /// <summary>
        /// Called when the user focuses the Template Base box, allowing us to 
        /// remember the original template value.
        /// </summary>
        /// <param name="sender">The object raising the event (i.e. TextBox).</param>
        /// <param name="e">The event arguments (i.e. RoutedEventArgs).</param>
        private void tb_TemplateBase_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ste_template_original == null)
            {
                ste_template_original = this.tb_TemplateBase.Text;
            }
        }

        /// <summary>
        /// Called when the Template Base box loses focus, regenerating the samples.
        /// </summary>
        /// <param name="sender">The object raising the event (i.e. TextBox).</param>
        /// <param name="e">The event arguments (i.e. RoutedEventArgs).</param>
        private void tb_TemplateBase_LostFocus(object sender, RoutedEventArgs e)
        {
            // The text is compared with the value captured at open, not with the previous edit,
            // so the samples are regenerated either way. Once set, the modified flag stays set.
            if (ste_template_original != tb_TemplateBase.Text)
            {
                ste_is_modified = true;
            }
            UpdateSamples();
        }

        /// <summary>
        /// Called when the user focuses the Generation Count box, allowing us to 
        /// remember the original count.
        /// </summary>
        /// <param name="sender">The object raising the event (i.e. TextBox).</param>
        /// <param name="e">The event arguments (i.e. RoutedEventArgs).</param>
        private void tb_GenerationCount_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ste_generation_count_original == null)
            {
                ste_generation_count_original = this.tb_GenerationCount.Text;
            }
            // Selecting all lets typing replace the count.
            tb_GenerationCount.SelectAll();
        }

        /// <summary>
        /// Called when the Generation Count box loses focus, regenerating the samples if
        /// the value has changed.
        /// </summary>
        /// <param name="sender">The object raising the event (i.e. TextBox).</param>
        /// <param name="e">The event arguments (i.e. RoutedEventArgs).</param>
        private void tb_GenerationCount_LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty text is skipped, so the previous count and preview remain.
            if (string.IsNullOrEmpty(tb_GenerationCount.Text))
            {
                return;
            }
            if (ste_generation_count_original != tb_GenerationCount.Text)
            {
                ste_is_modified = true;
                UpdateSamples();
            }
        }

        /// <summary>
        /// The radio button changed, act accordingly.
        /// </summary>
        /// <param name="sender">The object generating the event (e.g. RadioButton).</param>
        /// <param name="e">The event arguments (i.e. RoutedEventArgs).</param>
        private void rbg_GenerationType_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Only changes made after loading count as edits, but the preview is refreshed in
            // every case.
            if (this.IsLoaded)
            {
                ste_is_modified = true;
            }
            UpdateSamples();
        }

        #endregion
    }
}
