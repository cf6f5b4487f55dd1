using System.Collections.Generic;

namespace EVDEVAN.Core.WPF
{
  /// <summary>
  /// Legt die erworderlichen Methoden für einen Parent einer partialWindow fest
  /// </summary>

  public interface IPartialOwner
  {
    /// <summary>
    /// The owner exposes its partial windows as a mutable List.
    /// </summary>
    List<IPartialWindow> PartialWindows { get; }
    void RegisterPartialWindow(IPartialWindow partialWindow);
  }
}
