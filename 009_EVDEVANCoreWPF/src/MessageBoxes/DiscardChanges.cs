/*
 * Asks a Yes/No question in a modal message box and returns true only for Yes. The two shorter
 * overloads supply the default text, or append a "Continue with exit?" line to a given message.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EVDEVAN.Core.WPF.MessageBoxes
{
  public static class DiscardChanges
  {
    public static bool Show(Window ownerWindow)
    {
      return Show(ownerWindow, "Continue with exit and discard changes?", "Unsaved Changes");
    }
    public static bool Show(Window ownerWindow, string message)
    {
      return Show(ownerWindow, String.Format("{0}{1}Continue with exit?", message, Environment.NewLine), "Process Not Complete");
    }
    public static bool Show(Window ownerWindow, string message, string caption)
    {
      return (MessageBox.Show(ownerWindow, message, caption, MessageBoxButton.YesNo) == MessageBoxResult.Yes);
    }
  }
}
