/*
 * Declares a bool-returning callback that receives a child item model.
 */
namespace EVDEVAN.Core.MVVM
{
    public delegate bool BeforeAddingChildHandler(IViewableItemModel child);

}
