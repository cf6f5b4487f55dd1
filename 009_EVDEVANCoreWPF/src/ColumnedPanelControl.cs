using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace EVDEVAN.Core.WPF
{
    [TemplatePart(Name = "PART_ContentBorder", Type = typeof(ColumnedPanel))]
    [TemplatePart(Name = "PART_HeaderBorder", Type = typeof(ColumnedPanel))]
    [TemplatePart(Name = "PART_ContentPanel", Type = typeof(ColumnedPanel))]
    [TemplatePart(Name = "PART_HeaderPanel", Type = typeof(ColumnedPanel))]
    [System.Windows.Markup.ContentProperty("Columns")]
    public class ColumnedPanelControl : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty ColumnDescriptorsProperty =
            DependencyProperty.Register("ColumnDescriptors", typeof(ColumnDescriptorCollection), typeof(ColumnedPanelControl),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
                OnColumnDescriptorsChanged));

        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(ColumnarControlCollection), typeof(ColumnedPanelControl),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange |
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.NotDataBindable,
                OnColumnsChanged));

        /// <summary>
        /// Store columns while waiting for template to be applied
        /// </summary>
        private ColumnarControlCollection cpc_waiting_columns;

        /// <summary>
        /// Store content while waiting for template to be applied
        /// </summary>
        private Collection<WaitingType> cpc_waiting_content;

        /// <summary>
        /// Panel which displays the Headers
        /// </summary>
        private ColumnedPanel cpc_header_panel;

        /// <summary>
        /// Panel which displays the controls those we need to align over the
        /// columns.
        /// </summary>
        private ColumnedPanel cpc_content_panel;

        /// <summary>
        /// Store header contents while waiting for template to be applied
        /// </summary>
        private object[] cpc_waiting_headers;

        /// <summary>
        /// Has the template been applied yet ?
        /// </summary>
        private bool cpc_template_applied;

        /// <summary>
        /// If the columns have changed after the template is first applied
        /// </summary>
        private bool cpc_columns_changed;

        #region Public properties

        /// <summary>
        /// Gets or sets the columns in the <see cref="ContentPanel"/>.
        /// </summary>
        /// <value>The columns.</value>
        public ColumnarControlCollection Columns
        {
            get { return (ColumnarControlCollection)GetValue(ColumnsProperty); }
            set { 
                SetValue(ColumnsProperty, value); }
        }

        public ColumnDescriptorCollection ColumnDescriptors
        {
            get { return (ColumnDescriptorCollection)GetValue(ColumnDescriptorsProperty); }
            set { SetValue(ColumnDescriptorsProperty, value); }
        }

        /// <summary>
        /// Valid only after the template is applied. Before that the panel field is null.
        /// </summary>
        public ColumnarControlCollection ColumnsInContentPanel
        {
            get { return cpc_content_panel.Columns; }
        }

        public ColumnarControlCollection ColumnsInHeaderPanel
        {
            get { return cpc_header_panel.Columns; }
        }

        /// <summary>
        /// Returns a copy, so sorting can iterate it while the columns' children are rearranged.
        /// </summary>
        public ColumnarContentControl [] ContentColumns
        {
            get
            {
                ColumnarContentControl [] tmp = new ColumnarContentControl[cpc_content_panel.ContentColumns.Count];
                cpc_content_panel.ContentColumns.CopyTo(tmp, 0);
                return tmp;
            }
        }

        /// <summary>
        /// Gets or sets the headers in the <see cref="HeaderPanel"/>.
        /// </summary>
        /// <value>The headers.</value>
        public object[] Headers
        {
            // Holds only headers still waiting for the template. After they are applied this
            // returns null.
            get { return cpc_waiting_headers; }
            set {
                // Forces the template so headers can be set directly when possible.
                if (!cpc_template_applied)
                    ApplyTemplate();

                if (!cpc_template_applied)
                    cpc_waiting_headers = value;
                else
                    for (int ii = 0; ii < cpc_content_panel.Columns.Count; ++ii)
                    if (ii < value.Length)
                        cpc_content_panel.Columns[ii].Header = value[ii];
            }
        }

        #endregion

        #region Constructor

        static ColumnedPanelControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnedPanelControl),
                                                     new FrameworkPropertyMetadata(typeof(ColumnedPanelControl)));
        }

        public ColumnedPanelControl()
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Before the template is applied, items are queued and later replayed in the order they
        /// were added.
        /// </summary>
        public void AddToColumn(FrameworkElement item, int index)
        {
            if (!cpc_template_applied)
            {
                if (cpc_waiting_content == null)
                    cpc_waiting_content = new Collection<WaitingType>();
                cpc_waiting_content.Add(new WaitingType(item, index));
            }
            else
                cpc_content_panel.AddToColumn(item, index);
        }

        /// <summary>
        /// Case-insensitive, culture-sensitive name order. Array.Sort is not stable, so equal names
        /// may swap.
        /// </summary>
        static int CompareAscending(ConnectableNode x, ConnectableNode y)
        {
            return string.Compare(x.NodeName, y.NodeName, true);
        }

        static int CompareDescending(ConnectableNode x, ConnectableNode y)
        {
            return string.Compare(y.NodeName, x.NodeName, true);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Runs on the first template application, and again after Columns changed, to take up
            // the waiting columns.
            if (!cpc_template_applied || cpc_columns_changed)
            {
                if (!cpc_template_applied)
                {
                    // The template must supply PART_ContentPanel and PART_HeaderPanel. Otherwise
                    // the cast yields null and the next line throws.
                    cpc_content_panel = (ColumnedPanel)GetTemplateChild("PART_ContentPanel");
                    cpc_content_panel.ApplyTemplate();
                    cpc_header_panel = (ColumnedPanel)GetTemplateChild("PART_HeaderPanel");
                    cpc_header_panel.ApplyTemplate();
                    cpc_template_applied = true;
                }

                if (cpc_waiting_columns != null)
                {
                    ColumnarControlCollection new_columns = new ColumnarControlCollection();

                    // For each content column a header column is created whose width follows the
                    // column's ActualWidth and whose content follows its Header. This keeps header
                    // and content aligned.
                    foreach (ColumnarControl cc in cpc_waiting_columns)
                    {
                        // Make sure our new columns are also focusable
                        cc.Focusable = true;

                        // Need to create a computed size header
                        ColumnarControl header = new ColumnarControl();
                        new_columns.Add(header);

                        cpc_content_panel.Children.Add(cc);
                        System.Windows.Data.Binding binding = new System.Windows.Data.Binding("ActualWidth");
                        binding.Source = cc;
                        header.SetBinding(ColumnarControl.WidthProperty,
                            binding);

                        System.Windows.Data.Binding header_binding =
                            new System.Windows.Data.Binding("Header");
                        header_binding.Source = cc;
                        header.SetBinding(ColumnarControl.ContentProperty, header_binding);
                        header.ApplyTemplate(); // needs to be set before it is added to a visual tree
                        cpc_header_panel.Children.Add(header);
                    }

                    // Columns are assigned before the queued content is replayed, because the
                    // queued indexes refer to these columns.
                    cpc_content_panel.Columns = cpc_waiting_columns;
                    cpc_header_panel.Columns = new_columns;

                    if (cpc_waiting_content != null)
                    {
                        foreach (WaitingType wt in cpc_waiting_content)
                            cpc_content_panel.AddToColumn(wt.wt_content, wt.wt_index);
                        cpc_waiting_content = null;
                    }

                    cpc_waiting_columns = null;
                }

                // Headers are applied last, since the Headers setter walks the content panel's
                // columns.
                if (cpc_waiting_headers != null)
                {
                    Headers = cpc_waiting_headers;
                    cpc_waiting_headers = null;
                }
                cpc_columns_changed = false;
            }
        }

        private static void OnColumnDescriptorsChanged(DependencyObject obj,
              DependencyPropertyChangedEventArgs e)
        {
            ColumnedPanelControl panel = (ColumnedPanelControl)obj;
        }

        static void OnColumnsChanged(DependencyObject obj,
              DependencyPropertyChangedEventArgs e)
        {
            ColumnedPanelControl panel = (ColumnedPanelControl)obj;
            panel.cpc_columns_changed = true;
            // The new columns are picked up by OnApplyTemplate, run again directly once the
            // template exists, since ApplyTemplate then does not call it.
            panel.cpc_waiting_columns = (ColumnarControlCollection)e.NewValue;
            if (panel.cpc_template_applied)
                panel.OnApplyTemplate();
            else
                panel.ApplyTemplate();
        }

        /// <summary>
        /// Unlike AddToColumn there is no queue here, so the template must already be applied.
        /// </summary>
        public void RemoveFromColumn(FrameworkElement item, int index)
        {
            cpc_content_panel.RemoveFromColumn(item, index);
        }

        public void RemoveFromColumn(FrameworkElement item, ColumnarContentControl contentColumn)
        {
            cpc_content_panel.RemoveFromColumn(item, contentColumn);
        }

        public void Sort(SortType sortType, SortOrder sortOrder)
        {
            if (sortType == SortType.LeftToRight)
                foreach (ColumnarContentControl contentColumn in ContentColumns)
                    SortColumn(contentColumn, sortOrder);
            else
            {   // by connection
                // Assumes at least one content column. With none the index is -1 and this throws;
                // a single column has no column to its left.
                SortColumn(ContentColumns[ContentColumns.Length - 1], sortOrder);
                if (ContentColumns.Length > 1)
                    SortConnectedFrom(ContentColumns[ContentColumns.Length - 1], sortOrder);
            }
        }

        /// <summary>
        /// Reorders the column to the left so its nodes follow the order of the nodes they connect
        /// into. Nodes connected to nothing go last, sorted by name. Example, ascending, last
        /// column [A, B], A from y, B from z and x: the previous column becomes [y, x, z]. The same
        /// is then done for each earlier column.
        /// </summary>
        public void SortConnectedFrom(ColumnarContentControl contentColumn, SortOrder sortOrder)
        {
            // ContentColumnIndex is used as a position, so it must be at least 1. Every child must
            // be a ConnectableNode.
            UIElementCollection children = ContentColumns[contentColumn.ContentColumnIndex - 1].Children;
            List<UIElement> new_elements = new List<System.Windows.UIElement>(children.Count);
            ConnectableNode [] nodes;

            foreach (ConnectableNode node in contentColumn.Children)
            {
                nodes = node.ConnectedFrom.ToArray();

                SortNodes(nodes, sortOrder);

                foreach (ConnectableNode tmp in nodes)
                {
                    // A node connected into several nodes of this column is placed at the first.
                    if (new_elements.Contains(tmp))
                        continue;
                    new_elements.Add(tmp);
                    // Whatever stays in children afterwards had no connection to this column.
                    children.Remove(tmp);
                }
            }

            if (children.Count > 0)
            {
                nodes = new ConnectableNode[children.Count];
                children.CopyTo(nodes, 0);
                SortNodes(nodes, sortOrder);
                foreach (ConnectableNode tmp in nodes)
                    new_elements.Add(tmp);
            }
                               
            // An element can have only one parent, so the column is cleared before the nodes are
            // re-added.
            ContentColumns[contentColumn.ContentColumnIndex - 1].Children.Clear();
            foreach (ConnectableNode tmp in new_elements)
                ContentColumns[contentColumn.ContentColumnIndex - 1].Children.Add(tmp);

            // Stops once the column just sorted is the first one.
            if (contentColumn.ContentColumnIndex - 1 > 0)
                SortConnectedFrom(ContentColumns[contentColumn.ContentColumnIndex - 1], sortOrder);
        }

        private void SortNodes(ConnectableNode [] nodes, SortOrder sortOrder)
        {
            if (sortOrder == SortOrder.Ascending)
                Array.Sort(nodes, CompareAscending);
            else
                Array.Sort(nodes, CompareDescending);
        }

        public void SortColumn(ColumnarContentControl contentColumn, SortOrder sortOrder)
        {
            // Every child must be a ConnectableNode, or the copy throws.
            ConnectableNode [] nodes = new ConnectableNode[contentColumn.Children.Count];
            contentColumn.Children.CopyTo(nodes, 0);

            SortNodes(nodes, sortOrder);

            // Cleared first so each node can be re-added without already having a parent.
            contentColumn.Children.Clear();
            foreach (UIElement node in nodes)
                contentColumn.Children.Add(node);
        }
        #endregion

        public enum SortType
        {
            ByConnection = 0,
            LeftToRight = 1
        }

        public enum SortOrder
        {
            Ascending = 0,
            Descending = 1
        }

        struct WaitingType
        {
            public FrameworkElement wt_content;
            public int wt_index;

            public WaitingType(FrameworkElement item, int index)
            {
                wt_content = item;
                wt_index = index;
            }
        }
    }
}
