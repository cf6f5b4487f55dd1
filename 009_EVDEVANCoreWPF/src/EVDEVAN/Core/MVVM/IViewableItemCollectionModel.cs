/*
 * Extends the item model with an observable Children collection, a CanContainChildren flag,
 * GetAndAddChildren, and events typed by both handler delegates.
 */
using System.Collections.ObjectModel;

namespace EVDEVAN.Core.MVVM
{
	public interface IViewableItemCollectionModel:IViewableItemModel
	{
		ObservableCollection<IViewableItemModel> Children { get; }
		bool CanContainChildren { get; }
		void GetAndAddChildren();
		event BeforeAddingChildHandler BeforeAddingChild;
		event BeforeGettingChildrenHandler BeforeGettingChildren;
	}
}
