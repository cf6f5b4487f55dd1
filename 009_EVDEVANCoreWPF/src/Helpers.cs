using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace EVDEVAN.Core.WPF
{
    public static class Helpers
    {
        /// <summary>
        /// True while the element is shown in a designer rather than run.
        /// </summary>
        public static bool IsInDesignMode(DependencyObject element)
        {
            return DesignerProperties.GetIsInDesignMode(element);
        }

        /// <summary>
        /// The nearest ancestor of type T (the visual tree first, then the logical one); null when
        /// there is none.
        /// </summary>
        public static T GetParentOfType<T>(DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = element;
            while (parent != null)
            {
                DependencyObject next = parent is Visual ? VisualTreeHelper.GetParent(parent) : null;
                parent = next ?? LogicalTreeHelper.GetParent(parent);
                if (parent is T)
                    return (T)parent;
            }
            return null;
        }
    }

    /// <summary>
    /// Tests on a bool? (as from IsChecked); callable as extensions too.
    /// </summary>
    public static class NullableBool
    {
        public static bool IsTrue(this bool? value)
        {
            return value == true;
        }

        /// <summary>False or not set.</summary>
        public static bool IsFalse(this bool? value)
        {
            return value != true;
        }
    }
}
