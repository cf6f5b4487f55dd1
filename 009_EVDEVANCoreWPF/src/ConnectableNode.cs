/*
 * Implements a WPF button-based node that sits in a column of a columned panel, links to one node
 * in a later column through ConnectsTo, and keeps the reverse links in ConnectedFrom. A link is
 * made by pressing on the visible grab handle, dragging past the system threshold and dropping on
 * another node's visible drop pad. The dropped-on node then calls Dropped on the dragged node,
 * which sets that node's ConnectsTo. Each node draws its link as a Line on the column's drawing
 * surface. The Line's endpoints come from multibindings through ConnectableNodeUtility, which
 * translates node edge points into the panel grid's coordinates. The order of calls matters:
 * AddToColumn must run before the node loads, because OnLoaded enables the connectors and builds
 * the line through DrawingSurface. Copy, cut and paste share static state across all nodes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;

namespace EVDEVAN.Core.WPF
{
	/// <summary>
	/// Both template parts are looked up by name in OnApplyTemplate, and the focus handlers cast
	/// them to Border.
	/// </summary>
	[TemplatePart(Name = "PART_GrabHandleRight", Type = typeof(Border))]
	[TemplatePart(Name = "PART_DropPadLeft", Type = typeof(Border))]
	public class ConnectableNode : ButtonBase, IDrag, INotifyPropertyChanged
	{
		// -------------------------------------------- Implementation --------------------------------------------

		// --------------------------------------- Maintenance
		public ConnectableNode()
		{
			// Both parts stay null until OnApplyTemplate finds them, and EnableConnectors makes no
			// change while either one is null.
			cn_drop_pad_left = null; cn_grab_handle_right = null;
			// This matches the ProvideConnectors metadata default, so OnLoaded shows both handles
			// even when the property is never set.
			cn_connectors = Connectors.GrabDrop;

			// AllowDrop must be true for the drag handlers to run; EnableConnectors turns it off
			// when the Drop flag is cleared.
			this.AllowDrop = true; 
			// LayoutUpdated is raised after any layout pass in the dispatcher, not only this
			// element's, so OnLayoutUpdated runs often and must stay cheap.
			this.Loaded += new RoutedEventHandler(OnLoaded);
			this.LayoutUpdated += new EventHandler(OnLayoutUpdated);
			// The Edit command is enabled only while cn_edit_window is null.
			this.CommandBindings.Add(new CommandBinding(JallaLioCommands.Edit, OnEditCommandExecuted, OnEditCommandCanExecute));
		}

		public ConnectableNode(object backingStore, string nodeKey) : this()
		{
			// Tag keeps the backing object, and a provider gets a back-reference to the node that
			// holds it.
			this.Tag = backingStore;
			IConnectableNodeDataProvider providerData = backingStore as IConnectableNodeDataProvider;
			if (providerData != null)
			{
				providerData.HoldingNode = this;
			}
			cn_node_key = nodeKey;
		}

		public ConnectableNode(ConnectableNode oldNode) : this()
	    {
		}


        // --------------------------------------- Overloads
		static ConnectableNode()
		{
			// A style keyed to this type must supply a template with the PART_ names; without them
			// the connector handles are never managed.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectableNode), new FrameworkPropertyMetadata(typeof(ConnectableNode)));
		}

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			// cn_previous_size stays 0×0, so every arrange with a non-zero size raises the
			// notification.
			if (arrangeBounds != cn_previous_size)
			{
				// An empty property name tells listeners that every property may have changed,
				// which lets bindings on this node refresh.
				FirePropertyChangedEvent("");
			}
			return base.ArrangeOverride(arrangeBounds);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The parts are looked up only once; if the template is applied again, the first
			// references are kept.
			if (!cn_template_applied)
			{
				cn_drop_pad_left = this.GetTemplateChild("PART_DropPadLeft") as UIElement;
				cn_grab_handle_right = this.GetTemplateChild("PART_GrabHandleRight") as UIElement;
				cn_template_applied = true;
			}
		}



		// --------------------------------------------- Events ----------------------------------------------

        public event PropertyChangedEventHandler PropertyChanged;
	    /// <summary>
	    /// Set after the parts are looked up; EnableConnectors forces ApplyTemplate while it is
	    /// false, and SetConnectsToByName refuses to run.
	    /// </summary>
	    private bool cn_template_applied;

		public void FirePropertyChangedEvent(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		// -------------------------------------------- Dependency Properties --------------------------------------------
		public static readonly DependencyProperty ProvideConnectorsProperty = DependencyProperty.Register("ProvideConnectors", typeof(Connectors), typeof(ConnectableNode), new FrameworkPropertyMetadata(Connectors.GrabDrop, FrameworkPropertyMetadataOptions.AffectsRender, OnProvideConnectorsChanged));
		/// <summary>
		/// Origin is the default for RelativeLocation and the point translated in OnLayoutUpdated.
		/// </summary>
		private static readonly Point Origin = new Point(0.0, 0.0);

	    /// <summary>
	    /// The property is read-only to callers and is written only through this key. The parent
	    /// flags make the parent measure and arrange again when the location moves.
	    /// </summary>
	    private static readonly DependencyPropertyKey RelativeLocationKey = DependencyProperty.RegisterReadOnly("RelativeLocation", typeof(Point), typeof(ConnectableNode), new FrameworkPropertyMetadata(Origin, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange));
		/// <summary>
		/// The default true matches the initial cn_line_shown_state.
		/// </summary>
		public static readonly DependencyProperty ShowConnectionLineProperty = DependencyProperty.Register("ShowConnectionLine", typeof(bool), typeof(ConnectableNode), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnShowConnectionLineChanged));
	    public static readonly DependencyProperty RelativeLocationProperty = RelativeLocationKey.DependencyProperty;
		private Size cn_previous_size = new Size(0, 0);

		/// <summary>
		/// Only Link is offered for drags, and OnPreviewMouseMove starts DoDragDrop with the same
		/// effect.
		/// </summary>
		public DragDropEffects AllowedDragEffects
		{
			get { return DragDropEffects.Link; }
		}

	    /// <summary>
	    /// Set by AddToColumn and cleared by RemoveFromColumn; it is null before placement, and
	    /// DrawingSurface, Delete and SetConnectsToByName all dereference it.
	    /// </summary>
	    public ColumnarContentControl ContainingColumn
		{
			get { return cn_column_container; }
		}

		private ColumnarContentControl cn_column_container;

	    /// <summary>
	    /// Applied in OnLoaded, so a derived class must set it before the node loads.
	    /// </summary>
	    protected Binding ContentBinding
		{
			get { return cn_content_binding; }
			set	{ cn_content_binding = value; }
		}
		Binding cn_content_binding;

		protected Binding ToolTipBinding
		{
			get { return cn_tooltip_binding; }
			set	{ cn_tooltip_binding = value; }
		}
		Binding cn_tooltip_binding;

	    /// <summary>
	    /// Created on first access, so this getter never returns null.
	    /// </summary>
	    public ConnectableCollection ConnectedFrom
		{
			get
			{
				if (cn_connected_from == null)
				{
					cn_connected_from = new ConnectableCollection();
				}
				return cn_connected_from;
			}
		}

		private ConnectableCollection cn_connected_from;
	    /// <summary>
	    /// The setter keeps the reverse links in step. Example: with A linked to B, setting
	    /// A.ConnectsTo = C removes A from B.ConnectedFrom and adds it to C.ConnectedFrom. Setting
	    /// the same value changes neither collection but still raises the notification, and setting
	    /// null only removes.
	    /// </summary>
	    public virtual ConnectableNode ConnectsTo
		{
			get { return cn_connects_to; }
			set
			{
				if (cn_connects_to != null && value != cn_connects_to)
				{
					cn_connects_to.ConnectedFrom.Remove(this);
				}
				if (value != null && value != cn_connects_to)
				{
					value.ConnectedFrom.Add(this);
				}
				cn_connects_to = value;
				FirePropertyChangedEvent("ConnectsTo");
			}
		}
		private ConnectableNode cn_connects_to;

	    /// <summary>
	    /// The node itself is packed under the Serializable format; OnDragEnter and OnDrop read it
	    /// back with the same format key.
	    /// </summary>
	    public DataObject DragData
		{
			get
			{
				return new DataObject(System.Windows.DataFormats.Serializable, this);
			}
		}

		/// <summary>
		/// Precondition: ContainingColumn must be set, or this dereferences null.
		/// </summary>
		public Panel DrawingSurface
		{
			get	{ return ContainingColumn.DrawingSurface; }
		}

		/// <summary>
		/// Holds the node's top-left corner in DrawingSurface coordinates and is refreshed on every
		/// layout pass.
		/// </summary>
		public Point RelativeLocation
		{
			get	{ return (Point) this.GetValue(RelativeLocationProperty); }
		}

	    internal string NodeKey
	    {
		    get { return cn_node_key; }
	    }

		[Browsable(true), Category("Connectable Node"), Description("Indicates which connector handles are visible")]
		[DefaultValue(Connectors.GrabDrop)]
		public Connectors ProvideConnectors
		{
			get { return (Connectors) GetValue(ProvideConnectorsProperty); }
			set { SetValue(ProvideConnectorsProperty, value); }
		}
 
		/// <summary>
		/// Returns an empty name by default, and SetConnectsToByName matches against this value, so
		/// a base node never matches a non-empty name.
		/// </summary>
		public virtual string NodeName
		{
			get { return ""; }
		}

		#region Connectors
		/// <summary>
		/// Caches the new flags and applies them at once, forcing the template if needed.
		/// </summary>
		private static void OnProvideConnectorsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			ConnectableNode cn = (ConnectableNode) obj;
			cn.cn_connectors = (Connectors)e.NewValue;
			cn.EnableConnectors(cn.cn_connectors);
		}

		/// <summary>
		/// If the template lacks either part, nothing changes, including AllowDrop.
		/// </summary>
		private void EnableConnectors(Connectors newSettings)
		{
			if (!cn_template_applied)
			{
				ApplyTemplate();
			}

			if (cn_drop_pad_left == null || cn_grab_handle_right == null)
			{
				return;
			}

			// The flag test works bit by bit. GrabDrop (3) shows both handles, Drop (1) shows only
			// the pad, and None (0) hides both and refuses drops.
			if ((newSettings & Connectors.Drop) != 0)
			{
				cn_drop_pad_left.Visibility = Visibility.Visible;
				this.AllowDrop = true;
			}
			else
			{
				// Hidden rather than Collapsed keeps the handle's space, so the node's layout does
				// not shift.
				cn_drop_pad_left.Visibility = Visibility.Hidden;
				AllowDrop = false;
			}

			// Grab only sets visibility, but OnPreviewMouseLeftButtonDown starts a drag only when
			// this handle is visible.
			if ((newSettings & Connectors.Grab) != 0)
			{
				cn_grab_handle_right.Visibility = Visibility.Visible;
			}
			else
			{
				cn_grab_handle_right.Visibility = Visibility.Hidden;
			}
		}
		#endregion Connectors

		// --------------------------------------------- VISUAL CONNECTION HANDLING ----------------------------------------------

		#region Visual connections

		#region Connection Line
		
		// --------------------------------------------- ConnectionLine ----------------------------------------------
		[Browsable(true), Category("Connectable Node"), Description("Controls presence of the connection line")]
		[DefaultValue(true)]
		public bool ShowConnectionLine
		{
			get { return (bool) GetValue(ShowConnectionLineProperty); }
			set { SetValue(ShowConnectionLineProperty, value); }
		}

		/// <summary>
		/// The line is added to or removed from the surface only when it exists and its state
		/// changes. The state is always recorded, so BindConnectionLine still follows a value set
		/// before the line was built.
		/// </summary>
		private static void OnShowConnectionLineChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			ConnectableNode cn = (ConnectableNode) obj;
			bool showLine = (bool)e.NewValue;
			if (cn.cn_line != null && showLine != cn.cn_line_shown_state)
			{
				if (showLine)
				{
					cn.DrawingSurface.Children.Add(cn.cn_line);
				}
				else
				{
					cn.DrawingSurface.Children.Remove(cn.cn_line);
				}
			}
			cn.cn_line_shown_state = showLine;
		}
		Line cn_line;
		bool cn_line_shown_state = true;

		/// <summary>
		/// Holds the stroke seen when the mouse entered the line, which is restored when it leaves.
		/// </summary>
		Brush cn_line_stroke;
		/// <summary>
		/// Precondition: cn_line must exist, which is true after OnLoaded has run
		/// BindConnectionLine.
		/// </summary>
		private void HighlightLine(bool highlight)
		{
			if (highlight)
			{
				cn_line.Stroke = SystemColors.HighlightBrush;
			}
			else
			{
				cn_line.Stroke = SystemColors.ControlTextBrush;
			}
		}

		/// <summary>
		/// X1 and Y1 pass this node as both inputs, so the converter takes the partner branch and
		/// returns this node's right-middle point. X2 and Y2 pass ConnectsTo as the partner and
		/// give the target's left-middle point. With no target, the converter falls back to this
		/// node's right-middle, so the line shrinks to a point. The width and location inputs are
		/// not read; they only make the bindings re-evaluate.
		/// </summary>
		private void BindConnectionLine()
		{
			Binding containingColumnBinding = new Binding("RelativeLocation")		{ Source = this };
			Binding drawingSurfaceBinding = new Binding("ActualWidth")				{ Source = DrawingSurface };
			Binding connectsToBinding = new Binding("ConnectsTo")					{ Source = this };
			Binding selfBinding = new Binding()										{ Source = this };

			// These multibindings are in lieu of using one where Child columns don't overlap any of their parents.
			// For my purposes, I want to be able to have a child be to the left of a parent.
			MultiBinding line_x2_binding = new MultiBinding();
			line_x2_binding.Converter = new ConnectableNodeUtility();
			line_x2_binding.ConverterParameter = "LeftX";
			line_x2_binding.Bindings.Add(selfBinding); line_x2_binding.Bindings.Add(connectsToBinding); line_x2_binding.Bindings.Add(drawingSurfaceBinding); line_x2_binding.Bindings.Add(containingColumnBinding);

			MultiBinding line_y2_binding = new MultiBinding();
			line_y2_binding.Converter = new ConnectableNodeUtility();
			line_y2_binding.ConverterParameter = "LeftY";
			line_y2_binding.Bindings.Add(selfBinding); line_y2_binding.Bindings.Add(connectsToBinding); line_y2_binding.Bindings.Add(drawingSurfaceBinding); line_y2_binding.Bindings.Add(containingColumnBinding);

			MultiBinding line_x1_binding = new MultiBinding();
			line_x1_binding.Converter = new ConnectableNodeUtility();
			line_x1_binding.ConverterParameter = "RightX";
			line_x1_binding.Bindings.Add(selfBinding); line_x1_binding.Bindings.Add(selfBinding); line_x1_binding.Bindings.Add(drawingSurfaceBinding); line_x1_binding.Bindings.Add(containingColumnBinding);

			MultiBinding line_y1_binding = new MultiBinding();
			line_y1_binding.Converter = new ConnectableNodeUtility();
			line_y1_binding.ConverterParameter = "RightY";
			line_y1_binding.Bindings.Add(selfBinding); line_y1_binding.Bindings.Add(selfBinding); line_y1_binding.Bindings.Add(drawingSurfaceBinding); line_y1_binding.Bindings.Add(containingColumnBinding);

			cn_line = new Line();
			// The spans let the line cover every row and column when the surface is a Grid; other
			// panel types ignore these attached properties.
			Grid.SetRowSpan(cn_line, 9999);
			Grid.SetColumnSpan(cn_line, 9999);
			cn_line.StrokeThickness = 2;
			cn_line.Stroke = SystemColors.ControlTextBrush;
			cn_line.SetBinding(System.Windows.Shapes.Line.X1Property, line_x1_binding);
			cn_line.SetBinding(System.Windows.Shapes.Line.X2Property, line_x2_binding);
			cn_line.SetBinding(Line.Y1Property, line_y1_binding);
			cn_line.SetBinding(Line.Y2Property, line_y2_binding);
			cn_line.MouseEnter += new System.Windows.Input.MouseEventHandler(OnMouseOverLineEnter);
			cn_line.MouseLeave += new System.Windows.Input.MouseEventHandler(OnMouseOverLineLeave);
			cn_line.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnMouseOverLineRightButtonDown);
			cn_line.MouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(OnMouseOverLineRightButtonUp);
			// A ShowConnectionLine value of false set before load keeps the line off the surface.
			if (cn_line_shown_state)
			{
				DrawingSurface.Children.Add(cn_line);
			}
		}

		/// <summary>
		/// Each pass recomputes the node's position on the drawing surface and then notifies
		/// listeners. Nodes not yet in a column are skipped.
		/// </summary>
		private void OnLayoutUpdated(object sender, EventArgs e)
		{
			if (ContainingColumn != null)
			{
				// Setting a read-only dependency property requires its key.
				SetValue(RelativeLocationKey, TranslatePoint(Origin, DrawingSurface));
				FirePropertyChangedEvent("RelativeLocation");
			}
		}

		#region Qui e Collegato
		/// <summary>
		/// Looks in the next column for a node whose NodeName matches. An empty name or no match
		/// clears the link, and the call throws if the template has not been applied.
		/// </summary>
		public void SetConnectsToByName(string connectedToNodeName)
		{
			if (!cn_template_applied)
			{
				throw new InvalidOperationException("Control template has not been applied");
			}

			if (string.IsNullOrEmpty(connectedToNodeName))
			{
				this.ConnectsTo = null;
				return;
			}

			bool Success = false;
			ColumnedPanel parent_panel = ContainingColumn.ContainingPanel;
			// Only the column at index + 1 is searched.
			ColumnarContentControl connected_column = (ColumnarContentControl) parent_panel.ContentColumns[ContainingColumn.ContentColumnIndex + 1];
			foreach (ConnectableNode cn in connected_column.Children)
			{
				if (cn.NodeName == connectedToNodeName)
				{
					this.ConnectsTo = cn;
					Success = true;
					break;
				}
			}
			if (!Success)
			{
				this.ConnectsTo = null;
			}
		}
		#endregion Qui e Collegato
		#endregion Connection Line
		#endregion Visual connections

		// -------------------------------------------- Drag-n-Drop support --------------------------------------------

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			// A drag is armed by OnPreviewMouseLeftButtonDown. Positions are taken relative to the
			// root, matching the stored start point.
			base.OnPreviewMouseMove(e);
			if (cn_is_dragging == false) return;
			Point pos = e.GetPosition(null);

			// The system threshold keeps a click from becoming a drag. If the minimum were 4,
			// moving 3 pixels stays a click and moving 5 starts the drag.
			if ((Math.Abs(cn_drag_start.X - pos.X) > SystemParameters.MinimumHorizontalDragDistance) ||
				(Math.Abs(cn_drag_start.Y - pos.Y) > SystemParameters.MinimumVerticalDragDistance))
			{
				e.Handled = true;
				cn_drag_drop_effect = DragDropEffects.Link;
				// DoDragDrop blocks until the drop ends or is cancelled; the flag is then cleared
				// so the next move does not start another drag.
				DragDrop.DoDragDrop(this, DragData, DragDropEffects.Link);
				cn_is_dragging = false;
			}
		}

		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// Releasing the button disarms a pending drag even if the pointer never moved far
			// enough.
			cn_is_dragging = false;
		}

		protected override void OnDrop(DragEventArgs e)
		{
			e.Handled = true;
			// Only a drop raised from a node creates a link. The dragged node is told about this
			// target and links itself to it.
			if (e.Source as ConnectableNode != null)
			{
				e.Effects = DragDropEffects.Link;
				((ConnectableNode) e.Data.GetData(System.Windows.DataFormats.Serializable)).Dropped(this);
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
			base.OnDrop(e);
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			// The effect is decided once, on entry, and cached in cn_drag_drop_effect for
			// OnDragOver. Example: dragging a node from column 0 onto a column 2 node with a
			// visible pad allows Link, while dragging onto another column 0 node gives None.
			Console.Write(this.Content.ToString() + " - OnDragEnter");
			// A link may only point to a node in a later column. Dropping data that is not a node,
			// or onto the same or an earlier column, is refused, and so is dropping onto a node
			// whose drop pad is hidden.
			if (!(e.Data.GetData(System.Windows.DataFormats.Serializable) is ConnectableNode dragged_node) ||
				ContainingColumn.ContentColumnIndex <= dragged_node.ContainingColumn.ContentColumnIndex)
			{
				cn_drag_drop_effect = DragDropEffects.None;
			}
			else if (cn_drop_pad_left.Visibility == Visibility.Visible)
			{
				cn_drag_drop_effect = e.AllowedEffects;
			}
			else
			{
				cn_drag_drop_effect = DragDropEffects.None;
			}
			e.Effects = cn_drag_drop_effect;
			base.OnDragEnter(e);
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			// Each DragOver event arrives with fresh Effects, so the value chosen on entry is
			// applied again on every move.
			e.Effects = cn_drag_drop_effect;
			base.OnDragEnter(e);
		}

		protected override void OnDragLeave(DragEventArgs e)
		{
			base.OnDragEnter(e);
		}

		/// <summary>
		/// Base OnClick is not called, so neither the Click event nor an assigned Command runs;
		/// clicking only moves focus, and the focus handlers do the highlighting.
		/// </summary>
		protected override void OnClick()
		{
			Focus();
		}

		/// <summary>
		/// Restores the backgrounds saved in OnGotFocus, so it relies on focus having been gained
		/// first.
		/// </summary>
		protected override void OnLostFocus(RoutedEventArgs e)
		{
			((Border)cn_drop_pad_left).Background = cn_drop_pad_left_background;
			((Border)cn_grab_handle_right).Background = cn_grab_handle_right_background;
			this.FontWeight = FontWeights.Normal;
			HighlightLine(false);
			// Focus highlights the outgoing line and every incoming line, so losing focus clears
			// them all.
			foreach (ConnectableNode cn in this.ConnectedFrom)
			{
				cn.HighlightLine(false);
			}
			base.OnLostFocus(e);
		}
		Brush cn_drop_pad_left_background, cn_grab_handle_right_background;

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			// The current backgrounds are saved before they are overwritten, so OnLostFocus can
			// restore them.
			cn_drop_pad_left_background = ((Border)cn_drop_pad_left).Background;
			cn_grab_handle_right_background = ((Border)cn_grab_handle_right).Background;
			((Border)cn_drop_pad_left).Background = SystemColors.InfoBrush;
			((Border)cn_grab_handle_right).Background = SystemColors.InfoBrush;
			this.FontWeight = FontWeights.Bold;
			HighlightLine(true);
			foreach (ConnectableNode cn in this.ConnectedFrom)
			{
				cn.HighlightLine(true);
			}
			base.OnGotFocus(e);
		}

		private static void OnContextMenuOpened(object sender, RoutedEventArgs e)
		{
			ContextMenu menu = (ContextMenu) e.Source;
			ConnectableNode cn = menu.PlacementTarget as ConnectableNode;
		}


		private bool cn_is_dragging;
		private DragDropEffects cn_drag_drop_effect;
		private Point cn_drag_start;

		private UIElement cn_drop_pad_left, cn_grab_handle_right;
		private Connectors cn_connectors;
		/// <summary>
		/// These fields are static, so one copy/cut buffer is shared by all nodes.
		/// </summary>
		private static ConnectableNode cn_last_copied_node = null;
		private static bool cn_cutting_node = false;

		// --------------------------------------------------- Editing -------------------------------------------------

		#region Editing
		protected virtual void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The bindings are applied only at load, so they must be assigned before then.
			if (ContentBinding != null)
			{
				SetBinding(ContentProperty, ContentBinding);
			}
			if (ToolTipBinding != null)
			{
				SetBinding(ToolTipProperty, ToolTipBinding);
			}
			// The template is available at load, so the connector flags can be applied to the real
			// parts.
			EnableConnectors(cn_connectors);
			// Needs DrawingSurface, so AddToColumn must have run before the node loads.
			BindConnectionLine();
		}

		public void AddToColumn(ColumnarContentControl column)
		{
			// The container is set before column.Add so the node can reach DrawingSurface once it
			// loads or lays out there.
			cn_column_container = column;
			column.Add(this);
			// Raising ConnectsTo makes the line bindings recompute for the new placement.
			FirePropertyChangedEvent("ConnectsTo");
		}

		public void RemoveFromColumn()
		{
			// The line is removed while the column reference still exists, because DrawingSurface
			// goes through it.
			if (cn_line != null)
			{
				DrawingSurface.Children.Remove(cn_line);
				BindingOperations.ClearAllBindings(cn_line);
				cn_line = null;
			}

			ColumnarContentControl cachedColumn = cn_column_container;
			// The container is cleared before Remove, so OnLayoutUpdated skips this node during
			// and after removal.
			cn_column_container = null;

			cachedColumn.Remove(this);
		}

		private void Dropped(ConnectableNode dropTarget)
		{
			// Called on the dragged node, so the link runs from the dragged node to the drop
			// target.
			this.ConnectsTo = dropTarget;
		}

		#region Standard editing commands

		/// <summary>
		/// Copy, cut, delete and duplicate are enabled only while no edit window is recorded.
		/// </summary>
		public void CopyCommandCanExecute(object target, CanExecuteRoutedEventArgs e)
		{
			OnEditCommandCanExecute(target, e);
		}

		public void CopyCommandExecuted(object target, ExecutedRoutedEventArgs e)
		{
			// Copy and cut only record the node; nothing is removed until paste.
			cn_last_copied_node = (ConnectableNode) target;
			cn_cutting_node = false;
			e.Handled = true;
		}

		public void CutCommandCanExecute(object target, CanExecuteRoutedEventArgs e)
		{
			OnEditCommandCanExecute(target, e);
		}

		public void CutCommandExecuted(object target, ExecutedRoutedEventArgs e)
		{
			cn_last_copied_node = (ConnectableNode) target;
			cn_cutting_node = true;
			e.Handled = true;
		}

		public void DeleteCommandCanExecute(object target, CanExecuteRoutedEventArgs e)
		{
			OnEditCommandCanExecute(target, e);
		}

		public void DeleteCommandExecuted(object target, ExecutedRoutedEventArgs e)
		{
			// Clears the buffer if it holds the deleted node, so a later paste cannot duplicate a
			// removed node.
			if (cn_last_copied_node == target)
			{
				cn_last_copied_node = null;
			}

			this.ConnectsTo = null;
			if (ConnectedFrom != null)
			{
				// The reverse links are copied to an array first, because each ConnectsTo = null
				// removes an entry from ConnectedFrom while it is being walked.
				ConnectableNode[] connectedFrom = new ConnectableNode[ConnectedFrom.Count];
				ConnectedFrom.CopyTo(connectedFrom, 0);
				foreach (ConnectableNode cn in connectedFrom)
				{
					cn.ConnectsTo = null;
				}
			}

			this.RemoveFromColumn();
			e.Handled = true;
		}

		public void DuplicateNodeCommandCanExecute(object target, CanExecuteRoutedEventArgs e)
		{
			OnEditCommandCanExecute(target, e);
		}

		public void DuplicateNodeCommandExecuted(object target, ExecutedRoutedEventArgs e)
		{
			((ConnectableNode) target).Duplicate();
			e.Handled = true;
		}

		private void OnEditCommandCanExecute(object target, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (cn_edit_window == null);
		}

		System.Windows.Window cn_edit_window = null;

		private void OnEditCommandExecuted(object target, ExecutedRoutedEventArgs e)
		{
			// Editing the copied node clears the buffer, so paste is disabled afterwards.
			if (cn_last_copied_node == target)
			{
				cn_last_copied_node = null;
			}
			Edit();
			e.Handled = true;
		}

		public void PasteCommandCanExecute(object target, CanExecuteRoutedEventArgs e)
		{
			// Paste is enabled only while a node is recorded.
			e.CanExecute = (cn_last_copied_node != null);
		}

		public void PasteCommandExecuted(object target, ExecutedRoutedEventArgs e)
		{
			// After a copy, the buffer stays set and every paste makes another duplicate. After a
			// cut, the original is deleted, and since it equals the target passed in, the delete
			// also clears the buffer, so a second paste is disabled.
			cn_last_copied_node.Duplicate();
			if (cn_cutting_node)
			{
				cn_last_copied_node.DeleteCommandExecuted(cn_last_copied_node, e);
			}
			e.Handled = true;
		}

		public void SortNodesCommandCanExecute(object target, CanExecuteRoutedEventArgs e)
		{
			// Sort is always enabled; executing it only marks the command handled, which stops it
			// from routing further.
			e.CanExecute = true;
		}

		public void SortNodesCommandExecuted(object target, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
		}


		#endregion Standard editing commands

		public virtual ConnectableNode Duplicate()
		{
			// Override and instantiate a copy with transmission of required information.
			return null;
		}

		public virtual void Delete()
		{
			// Incoming links are cleared through a copied array, as in DeleteCommandExecuted.
			// Removal then goes through the panel rather than RemoveFromColumn.
			if (ConnectedFrom != null && ConnectedFrom.Count > 0)
			{
				ConnectableNode[] connectedFrom = new ConnectableNode[ConnectedFrom.Count];
				ConnectedFrom.CopyTo(connectedFrom, 0);
				foreach (ConnectableNode cn in connectedFrom)
				{
					cn.ConnectsTo = null;
				}
			}
			this.ConnectsTo = null;
			ContainingColumn.ContainingPanel.RemoveFromColumn(this, ContainingColumn);
		}

		/// <summary>
		/// Double-click and the Edit command both call this.
		/// </summary>
		public virtual void Edit()
		{
		}

		protected void EditIsCompleted()
		{
			// Clearing the window reference re-enables the edit commands.
			cn_edit_window = null;
		}
		#endregion Editing

		private string cn_node_key;

		#region Line events
		private void OnMouseOverLineEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Line line = (Line) sender;
			// The stroke in effect on entry is saved, so a focus highlight survives hovering over
			// the line.
			cn_line_stroke = line.Stroke;
			line.StrokeThickness = 4.0;
			this.cn_line.Stroke = SystemColors.HighlightBrush;
		}

		private void OnMouseOverLineLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Line line = (Line) sender;
			line.StrokeThickness = 2.0;
			line.Stroke = cn_line_stroke;
		}

		private void OnMouseOverLineRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Line line = (Line) sender;
		}

		private void OnMouseOverLineRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Line line = (Line) sender;
		}
		#endregion Line events

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// A drag is armed only from a visible grab handle, and only when none is already
			// pending.
			if (cn_grab_handle_right.Visibility == Visibility.Visible && !cn_is_dragging)
			{
				cn_is_dragging = true; cn_drag_start = e.GetPosition(null);
			}
		}
		protected override void OnMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			// Double-click opens the node's editor.
			Edit();
		}

		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseRightButtonDown(e);
		    // Right-click moves focus, so the highlighting shows which node the click acted on.
		    Focus(); 
		}
		/// <summary>
		/// A flags enum, where GrabDrop is Grab | Drop and is tested bit by bit in
		/// EnableConnectors.
		/// </summary>
		[Flags()]
		public enum Connectors
		{
			None = 0,
			Drop = 1,
			Grab = 2,
			GrabDrop = 3
		}
	}

	/// <summary>
	/// Only the first two inputs are read: [0] is the line's own node and [1] is the partner. The
	/// remaining inputs only trigger re-evaluation, and the result is a coordinate in the panel's
	/// ContainingGrid.
	/// </summary>
	[ValueConversion(typeof(ConnectableNode), typeof(Double))]
	public class ConnectableNodeUtility : IMultiValueConverter
	{
		public object Convert(object[] inputValue, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Stays 0.0 when the node is in no column or the parameter is not recognised.
			Double value = 0.0;
			// UnsetValue appears while a source binding cannot yet resolve, so it is treated like
			// a missing partner.
			if (inputValue[1] != null && inputValue[1] != DependencyProperty.UnsetValue)
			{
				ConnectableNode partner = (ConnectableNode) inputValue[1];
				if (partner.ContainingColumn != null)
				{
					switch ((string) parameter)
					{
						case "LeftX":
							// LeftX and LeftY give the left-middle point. Example: a 120×30 node
							// at grid (200, 50) gives (200, 65).
							Point temp = partner.TranslatePoint(new Point(0.0, partner.ActualHeight / 2.0), partner.ContainingColumn.ContainingPanel.ContainingGrid);
							value = temp.X;
							break;
						case "LeftY":
							temp = partner.TranslatePoint(new Point(0.0, partner.ActualHeight / 2.0), partner.ContainingColumn.ContainingPanel.ContainingGrid);
							value = temp.Y;
							break;
						case "RightX":
							// RightX and RightY give the right-middle point; the same node gives
							// (320, 65).
							temp = partner.TranslatePoint(new Point(partner.ActualWidth, partner.ActualHeight / 2.0), partner.ContainingColumn.ContainingPanel.ContainingGrid);
							value = temp.X;
							break;
						case "RightY":
							temp = partner.TranslatePoint(new Point(partner.ActualWidth, partner.ActualHeight / 2.0), partner.ContainingColumn.ContainingPanel.ContainingGrid);
							value = temp.Y;
							break;
					}
				}
			}
			else
			{
				// With no partner, every parameter maps to the right-middle of node [0], so the
				// line shrinks to a point at that node's right edge.
				ConnectableNode holdingColumn = (ConnectableNode) inputValue[0];

				if (holdingColumn.ContainingColumn != null)
				{
					switch ((string) parameter)
					{
						case "LeftX":
							Point temp = holdingColumn.TranslatePoint(new Point(holdingColumn.ActualWidth, holdingColumn.ActualHeight / 2.0), holdingColumn.ContainingColumn.ContainingPanel.ContainingGrid);
							value = temp.X;
							break;
						case "LeftY":
							temp = holdingColumn.TranslatePoint(new Point(holdingColumn.ActualWidth, holdingColumn.ActualHeight / 2.0), holdingColumn.ContainingColumn.ContainingPanel.ContainingGrid);
							value = temp.Y;
							break;
						case "RightX":
							temp = holdingColumn.TranslatePoint(new Point(holdingColumn.ActualWidth, holdingColumn.ActualHeight / 2.0), holdingColumn.ContainingColumn.ContainingPanel.ContainingGrid);
							value = temp.X;
							break;
						case "RightY":
							value = holdingColumn.TranslatePoint(new Point(holdingColumn.ActualWidth, holdingColumn.ActualHeight / 2.0), holdingColumn.ContainingColumn.ContainingPanel.ContainingGrid).Y;
							break;
					}
				}
			}
			return value;
		}

		/// <summary>
		/// The names match the string parameters, but the converter switches on strings, not on
		/// this enum.
		/// </summary>
		public enum PointDescriptor
		{
			LeftX, LeftY, RightX, RightY
		}

		/// <summary>
		/// The Line coordinate bindings are one-way by default, so they do not call this.
		/// </summary>
		public Object[] ConvertBack(object inputValue, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
