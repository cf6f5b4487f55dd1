/*
 * Contract for windows given an IOwningWindow owner and queried before closing.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVDEVAN.Core.WPF
{
  public interface IOwnedWindow
  {
    void SetOwner(IOwningWindow owningWindow);
    bool CanClose(bool forceClose);
    void OnClosed();
  }
}
