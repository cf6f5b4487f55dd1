using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EVDEVAN.Core.WPF
{
  public class ColumnedPanel : StackPanel
  {
    #region Dependency Properties

    public static readonly DependencyProperty ContainingGridProperty;

    #endregion

    #region Data Members
    // Private
    private ColumnarControlCollection cp_columns = new ColumnarControlCollection();
    /// <summary>
    /// Holds only the ColumnarContentControl entries of cp_columns, in the same order. A column's
    /// ContentColumnIndex is its position here.
    /// </summary>
    private ColumnarControlCollection cp_content_columns = new ColumnarControlCollection();

    #endregion

    // Public Properties
    public ColumnarControlCollection Columns
    {
      get
      {
        return cp_columns;
      }
      internal set
      {
        // Content columns are numbered in collection order, skipping other column kinds; e.g.
        // [header, content, header, content] gives indexes 0 and 1.
        int index = 0;

        cp_columns = value;
        cp_content_columns = new ColumnarControlCollection();
        foreach (ColumnarControl column in Columns)
        {
          if (column is ColumnarContentControl)
          {
            ((ColumnarContentControl)column).ContentColumnIndex = index++;
            cp_content_columns.Add(column);
          }
        }
      }
    }
    [Browsable(true)]
    [Description("Indicates the containing grid to draw the lines in")]
    [DefaultValue(null)]
    [Category("Columned Panel")]
    public Panel ContainingGrid
    {
      get
      {
        return (Grid)GetValue(ContainingGridProperty);
      }
      set
      {
        SetValue(ContainingGridProperty, value);
      }
    }
    internal ColumnarControlCollection ContentColumns
    {
      get
      {
        return cp_content_columns;
      }
    }

    // Constructor
    static ColumnedPanel()
    {
      ContainingGridProperty = DependencyProperty.Register("ContainingGrid", typeof(Grid), typeof(ColumnedPanel), new PropertyMetadata(null, new PropertyChangedCallback(OnContainingGridChanged)));

      // The panel looks up a default style keyed by its own type instead of StackPanel's.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnedPanel), new FrameworkPropertyMetadata(typeof(ColumnedPanel)));
    }

    #region Public Methods

    public void AddToColumn(FrameworkElement item, ColumnarContentControl contentColumn)
    {
      // A ConnectableNode places itself through its own AddToColumn; any other element is added to
      // the column directly.
      if (item is ConnectableNode)
      {
        ((ConnectableNode)item).AddToColumn(contentColumn);
      }
      else
      {
        contentColumn.Add(item);
      }
    }
    public void AddToColumn(FrameworkElement item, int contentColumnIndex)
    {
      if (contentColumnIndex >= ContentColumns.Count)
      {
        throw new ArgumentException("Max value is " + (ContentColumns.Count - 1).ToString(), "contentColumnIndex");
      }
      AddToColumn(item, (ColumnarContentControl)ContentColumns[contentColumnIndex]);
    }
    public void RemoveAllColumns()
    {
      // Always takes the first entry, because RemoveColumn shrinks cp_columns; the loop ends when
      // it is empty.
      while (cp_columns.Count > 0)
      {
        RemoveColumn(cp_columns[0]);
      }
    }
    public void RemoveColumn(ColumnarControl column)
    {
      // Removes the column from the content list, the full list and the visual children together
      // so the three stay in step.
      if (column is ColumnarContentControl)
      {
        cp_content_columns.Remove(column);
      }
      cp_columns.Remove(column);
      Children.Remove(column);
    }
    public void RemoveFromColumn(FrameworkElement item, ColumnarContentControl contentColumn)
    {
      if (item is ConnectableNode)
      {
        ((ConnectableNode)item).RemoveFromColumn();
      }
      else
      {
        contentColumn.Remove(item);
      }
    }
    public void RemoveFromColumn(FrameworkElement item, int contentColumnIndex)
    {
      if (contentColumnIndex >= ContentColumns.Count)
      {
        throw new ArgumentException("Max value is " + (ContentColumns.Count - 1).ToString(), "contentColumnIndex");
      }
      RemoveFromColumn(item, (ColumnarContentControl)ContentColumns[contentColumnIndex]);
    }

    #endregion

    #region Event Handling and Overriding

    /// <summary>
    /// Each child is measured against the full available size. The width is the sum of child widths
    /// and the height the tallest child, both capped by the available size. E.g. children 100x40
    /// and 150x60 in 200x100 give 200x60.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
      Size childSize;
      Size measuredSize;
      double childTotalWidth = 0d;

      measuredSize = new Size(0d, 0d);
      
      foreach (UIElement child in InternalChildren)
      {
        child.Measure(availableSize);
        childSize = child.DesiredSize;
        measuredSize.Height = Math.Max(measuredSize.Height, childSize.Height);
        measuredSize.Width = Math.Max(measuredSize.Width, childSize.Width);
        childTotalWidth += childSize.Width;
      }
      return new Size(Math.Min(childTotalWidth, availableSize.Width), Math.Min(measuredSize.Height, availableSize.Height));
    }

    private static void OnContainingGridChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
    }

    #endregion
  }
}
