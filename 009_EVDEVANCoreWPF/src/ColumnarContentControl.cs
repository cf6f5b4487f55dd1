using System;
using System.Security;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// Template-backed column. The template must supply a Panel named PART_ContentColumnPanel.
    /// Elements added before the template is applied are queued and placed into that panel later.
    /// </summary>
    [TemplatePart(Name = "PART_ContentColumnPanel", Type = typeof(Panel))]
    public class ColumnarContentControl : ColumnarControl
    {
        List<FrameworkElement> ccc_items = new List<FrameworkElement>(20);
        Panel ccc_content_panel = null;
        Queue<FrameworkElement> ccc_children_to_add = new Queue<FrameworkElement>();
        int ccc_content_column_index;

        public UIElementCollection Children
        {
            get
            {
                // This is null until OnApplyTemplate has found the content panel.
                return (ccc_content_panel == null) ? null : ccc_content_panel.Children;
            }
        }

        /// <summary>
        /// Get or set the index of the parent ColumnarContentControl when
        /// added to a ColumnarControl collection in the form of:
        /// columncontrol.Columns[<i>ContentColumnIndex</i>] 
        /// \note internal set is here to prevent other classes from breaking the
        /// ColunmnarControl/ColunarContent structure
        /// </summary>
        public int ContentColumnIndex 
        {
            get
            {
                return ccc_content_column_index;
            }
            internal set
            {
                ccc_content_column_index = value;
            }
        }

        static ColumnarContentControl()
        {
            // Without this key, the control does not pick up the default style that supplies its
            // template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnarContentControl), new FrameworkPropertyMetadata(typeof(ColumnarContentControl)));
        }

        public ColumnarContentControl()
        {
            // Needed so that this.Focus() in the right-click handler can succeed.
            Focusable = true;
        }

        // \warning This is currently not safe after the content has been created.
        public void Add(FrameworkElement fe)
        {
            lock (this)
            {
                if (ccc_content_panel != null)
                {
                    ccc_content_panel.Children.Add(fe);
                    ccc_items.Add(fe);
                }
                else
                {
                    // There is no panel yet, so the element waits in the queue. OnApplyTemplate
                    // adds the queued elements in the order they were added.
                    ccc_children_to_add.Enqueue(fe);
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Monitor locks are reentrant on the same thread, so the Add calls below can take this
            // lock again.
            lock (this)
            {
                ccc_content_panel = (Panel)GetTemplateChild("PART_ContentColumnPanel");
                
                if(ccc_children_to_add.Count != 0) {
                    // Without the content panel part the elements stay queued. An element that
                    // cannot be added is skipped, and the rest are still added.
                    while(ccc_content_panel != null && ccc_children_to_add.Count != 0) {
                        try {
                            Add(ccc_children_to_add.Dequeue());
                        } catch(Exception) {
                        }
                    }
                }
            }
        }

        static void OnHeaderChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <!-- NOTE: Necessariy to set focus when a ContentColumn is right clicked -->
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            UIElement s = (UIElement)e.Source;
            Point s_pos = e.GetPosition(s);

            Console.WriteLine("In Column Right Down " + s.ToString());
            Console.WriteLine(s_pos.ToString());

            base.OnMouseRightButtonDown(e);

            // The hit test uses the click position relative to the event source. Only a hit on a
            // bare StackPanel moves focus to the column.
            HitTestResult hitTestResults = VisualTreeHelper.HitTest(s, s_pos);
            Console.WriteLine(hitTestResults.VisualHit.ToString());
            if(hitTestResults.VisualHit.GetType() == typeof(StackPanel)) 
            {
                // Receiving keyboard events = focusing the column.
                Console.WriteLine("Setting focus");
                if(! this.Focus()) {
                    Console.WriteLine("Did not focus on column");
                }
            }
        }

        // \warning This is not safe after the content has been created.
        public void Remove(FrameworkElement fe)
        {
            lock (this)
            {
                // Before the template is applied the element is taken out of the queue instead.
                if (ccc_content_panel != null)
                {
                    ccc_content_panel.Children.Remove(fe);
                    ccc_items.Remove(fe);
                }
                else
                {
                    ccc_children_to_add = new Queue<FrameworkElement>(ccc_children_to_add.Where(c => c != fe));
                }
            }
        }
    }
}
