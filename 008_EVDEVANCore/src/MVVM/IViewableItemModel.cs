namespace EVDEVAN.Core.MVVM
{
    /// <summary>
    /// An item that a view shows by its display string.
    /// </summary>
    public interface IViewableItemModel
    {
        string DisplayString { get; set; }
    }
}
