/*
 * Declares a bool-returning callback that receives a parent collection model.
 */
namespace EVDEVAN.Core.MVVM
{
  public delegate bool BeforeGettingChildrenHandler(IViewableItemCollectionModel parent);

}
