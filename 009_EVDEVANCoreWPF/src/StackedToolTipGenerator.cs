using System.Windows.Controls;
using System.Windows;

namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// This class is used to format tool tips into clean looking
    /// vertical stacks.
    /// </summary>
    public class StackedToolTipGenerator
    {
        #region Private Attributes
        /// <summary>
        /// sttg_group_box and sttg_group_box_panel are non-null only between AddGroup and the next
        /// FinishGroup.
        /// </summary>
        private StackPanel sttg_panel = null;
        private GroupBox sttg_group_box = null;
        private StackPanel sttg_group_box_panel = null;
        private FrameworkElement sttg_empty_response = null;

        #endregion

        #region Public Constructors & Properties
        /// <summary>
        /// Constructs a new cleanly formatted ToolTipGenerator with a user-defined empty response.
        /// </summary>
        /// <param name="emptyResponse">The framework element to return if the tool tip contains no data.</param>
        public StackedToolTipGenerator(FrameworkElement emptyResponse)
        {
            sttg_empty_response = emptyResponse;

            // make sure we have our StackPanel started
            sttg_panel = new StackPanel();
            sttg_panel.Orientation = Orientation.Vertical;
        }

        /// <summary>
        /// Constructs a new cleanly formatted ToolTipGenerator with the canned empty response.
        /// </summary>
        public StackedToolTipGenerator() : this(null)
        {
            // The chained constructor has already run with null, so this replaces that empty
            // response with a "None" text block.
            sttg_empty_response = new TextBlock();
            ((TextBlock)sttg_empty_response).Text = "None";
        }

        /// <summary>
        /// Returns a formatted stack panel containing the contents of the formatted tool tip.
        /// </summary>
        public FrameworkElement ToolTip
        {
            get
            {
                // Reading ToolTip closes the open group, so later lines need another AddGroup
                // first. The same panel is returned on every read.
                FinishGroup();

                // If no group received any lines, the empty response is returned.
                if(sttg_panel.Children.Count > 0)
                {
                    return sttg_panel;
                }
                else
                    return sttg_empty_response;
            }
        }

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Adds a new group box to encompass subsequent elements until another group is added
        /// or the final ToolTip property is accessed.
        /// </summary>
        public void AddGroup(string header)
        {
            FinishGroup();

            // create a new group box and accoutrements.
            Label lbl_header;
            TextBlock tb_header = new TextBlock();
            tb_header.Text = header;
            tb_header.FontWeight = FontWeights.Medium;
            lbl_header = new Label();
            lbl_header.Content = tb_header;
            sttg_group_box = new GroupBox();
            sttg_group_box.Header = lbl_header;
            sttg_group_box_panel = new StackPanel();
            sttg_group_box_panel.Orientation = Orientation.Vertical;
        }

        /// <summary>
        /// Adds a new line of text to the current group box.
        /// </summary>
        public void AddToGroup(string text)
        {
            // AddGroup must be called first. Otherwise sttg_group_box_panel is null and this
            // throws.
            TextBlock tb_line = new TextBlock();
            tb_line.Text = text;
            sttg_group_box_panel.Children.Add(tb_line);
        }

        #endregion

        #region Private Methods

        private void FinishGroup()
        {
            // close the current group's panels into the group box and
            // put the group box into the stack panel.
            if(sttg_group_box != null)
            {
                // only bother if we actually *got* anything here.
                if (sttg_group_box_panel.Children.Count > 0)
                {
                    sttg_group_box.Content = sttg_group_box_panel;
                    sttg_panel.Children.Add(sttg_group_box);
                }

                // throw away all the items
                sttg_group_box_panel = null;
                sttg_group_box = null;
            }
        }
        #endregion
    }
}
