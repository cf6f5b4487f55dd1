using System.Windows;

namespace EVDEVAN.Core.WPF
{
  /// <summary>
  /// Contract for draggable items. It supplies the data object and the drop effects allowed.
  /// </summary>
  public interface IDrag
  {
    /// <summary>
    /// the allowed drag effects
    /// </summary>
    DragDropEffects AllowedDragEffects { get; }

    /// <summary>
    /// the drag data
    /// </summary>
    DataObject DragData { get; }

  }
}
