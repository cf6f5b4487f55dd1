using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// A column of a ColumnedPanel: a header over content.
    /// </summary>
    public class ColumnarControl : HeaderedContentControl
    {
        public ColumnarControl()
        {
        }

        /// <summary>
        /// The ColumnedPanel holding this column.
        /// </summary>
        public ColumnedPanel ContainingPanel
        {
            get { return Helpers.GetParentOfType<ColumnedPanel>(this); }
        }

        /// <summary>
        /// The panel the lines between nodes are drawn on: the grid that the panel's line ends are
        /// computed against.
        /// </summary>
        public Panel DrawingSurface
        {
            get { return ContainingPanel.ContainingGrid; }
        }
    }

    /// <summary>
    /// The descriptions (widths) of a ColumnedPanelControl's columns.
    /// </summary>
    public class ColumnDescriptorCollection : Collection<ColumnDefinition>
    {
    }
}
