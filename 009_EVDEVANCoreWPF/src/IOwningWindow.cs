/*
 * Contract for owners exposing an OwnedWindowManager and a bool-returning OnClosing.
 */
namespace EVDEVAN.Core.WPF
{
  public interface IOwningWindow
  {
    OwnedWindowManager OwnedWindowManager { get; }
    bool OnClosing();
  }
}
