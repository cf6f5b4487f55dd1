/*
 * Contract for a window given a binding item, reporting whether it is modified, with save and
 * cancel checks and routed-command handlers.
 */
using System;
using System.Windows.Input;

namespace EVDEVAN.Core.WPF
{
    public interface IPartialWindow
    {
      bool IsBindingItemModified { get; }
      bool CanCancelExecute();

      void OnCancelExecuted(object sender, ExecutedRoutedEventArgs e);

      bool CanSaveExecute();
      void OnSaveExecuted(object sender, ExecutedRoutedEventArgs e);

      void SetBindingItem(Object bindingItem);
    }
}
