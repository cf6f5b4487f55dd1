/*
 * Wraps a model item as a node for a WPF tree that follows changes through INotifyPropertyChanged.
 * A node built for lazy loading starts with one shared placeholder child, so the tree draws an
 * expander before any real children exist. Setting IsExpanded to true while that placeholder is
 * present calls Expand. Expand removes the placeholder and, for a collection model, wraps each
 * child of the model in a new node whose parent is this one. A child node is itself lazy only when
 * its model can hold children, so loading goes one level deeper with each expansion.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVDEVAN.Core.MVVM;

namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// A tree view item over a model item. Children of a collection item are loaded when the item
    /// is first expanded; until then a placeholder child lets the tree show it as expandable.
    /// </summary>
    public class TreeViewItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A single static instance serves every node, so Contains and Remove find it by reference;
        /// it is built with the private constructor, so its Tag and Parent are null.
        /// </summary>
        private static readonly TreeViewItemViewModel tvivm_placeholder = new TreeViewItemViewModel();
        private readonly ObservableCollection<TreeViewItemViewModel> tvivm_children = new ObservableCollection<TreeViewItemViewModel>();
        private readonly TreeViewItemViewModel tvivm_parent;
        private readonly IViewableItemModel tvivm_tag;
        private string tvivm_display_string;
        private bool tvivm_is_expanded;
        private bool tvivm_is_selected;

        private TreeViewItemViewModel()
        {
        }

        /// <param name="lazyLoadChildren">The children are loaded on first expansion.</param>
        public TreeViewItemViewModel(IViewableItemModel tag, TreeViewItemViewModel parent, string displayString, bool lazyLoadChildren)
        {
            tvivm_tag = tag;
            tvivm_parent = parent;
            tvivm_display_string = displayString;
            if (lazyLoadChildren)
                tvivm_children.Add(tvivm_placeholder);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<TreeViewItemViewModel> Children
        {
            get { return tvivm_children; }
        }

        public virtual string DisplayString
        {
            get { return tvivm_display_string; }
            set
            {
                tvivm_display_string = value;
                OnPropertyChanged("DisplayString");
            }
        }

        public virtual object ToolTip
        {
            get { return DisplayString; }
        }

        public IViewableItemModel Tag
        {
            get { return tvivm_tag; }
        }

        public TreeViewItemViewModel Parent
        {
            get { return tvivm_parent; }
        }

        public bool IsExpanded
        {
            get { return tvivm_is_expanded; }
            set
            {
                // Returning on an unchanged value avoids a redundant notification and a second
                // Expand call.
                if (value == tvivm_is_expanded)
                    return;
                tvivm_is_expanded = value;
                OnPropertyChanged("IsExpanded");
                // Expand runs only while the placeholder is still there, so collapsing and
                // expanding again keeps the loaded children rather than loading them twice.
                if (value && tvivm_children.Contains(tvivm_placeholder))
                    Expand();
            }
        }

        public bool IsSelected
        {
            get { return tvivm_is_selected; }
            set
            {
                tvivm_is_selected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Loads the children: those of a collection item, each as an item of its own.
        /// </summary>
        protected virtual void Expand()
        {
            tvivm_children.Remove(tvivm_placeholder);
            IViewableItemCollectionModel collection = tvivm_tag as IViewableItemCollectionModel;
            // A tag that is not a collection loses its placeholder here and is left with no
            // children.
            if (collection == null)
                return;
            // The model's Children is read only after this call, so whatever this call adds is
            // wrapped below.
            collection.GetAndAddChildren();
            foreach (IViewableItemModel child in collection.Children)
            {
                IViewableItemCollectionModel child_collection = child as IViewableItemCollectionModel;
                // Only a collection child with CanContainChildren gets a placeholder; any other
                // child shows as a leaf with no expander.
                tvivm_children.Add(new TreeViewItemViewModel(child, this, child.DisplayString, child_collection != null && child_collection.CanContainChildren));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means a subscriber removed between the null
            // test and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
