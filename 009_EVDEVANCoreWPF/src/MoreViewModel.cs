/*
 * Placeholder tree item, labeled "More..." unless another text is given, that carries a delegate
 * for loading further items. When expanded, it runs the base expansion and then takes itself out
 * of its parent's children.
 */
using System.Collections.Generic;

using EVDEVAN.Core.MVVM;

namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// A view model that is created by the parent view and added to its children.
    /// </summary>
    public class MoreViewModel : TreeViewItemViewModel
    {
        public override string DisplayString
        {
            get
            {
                // A null text is replaced with "More..." on first read and stored in the base.
                if (base.DisplayString == null)
                {
                    base.DisplayString = "More...";
                }
                return (base.DisplayString);
            }
        }

        /// <summary>
        /// Receives this item and a tag object and returns a bool. The constructor supplies it, and
        /// it is exposed read-only.
        /// </summary>
        public delegate bool ExpanderDelegate(MoreViewModel moreItem, object tagObject);
        private ExpanderDelegate mvm_expander;
        public ExpanderDelegate Expander
        {
            get
            {
                return (mvm_expander);
            }
        }

        public MoreViewModel(IViewableItemModel tag, TreeViewItemViewModel parentViewModel, ExpanderDelegate expander)
            : this(tag, parentViewModel, expander, "More...")
        {
        }

        public MoreViewModel(IViewableItemModel tag, TreeViewItemViewModel parentViewModel, ExpanderDelegate expander, string displayString)
            :
            base(tag, parentViewModel, displayString, false)
        {
            mvm_expander = expander;
        }

        /// <summary>
        /// Remove the 'more' item to prevent re-expansion
        /// </summary>
        protected override void Expand()
        {
            base.Expand();
            // Runs after base.Expand has finished; Parent must be non-null here.
            Parent.Children.Remove(this);
        }
    }
}
