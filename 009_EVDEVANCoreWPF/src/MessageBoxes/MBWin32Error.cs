/*
 * Shows a Win32Exception in an OK message box, using the text Interop.FormatMessage gives for its
 * NativeErrorCode, with an optional caption.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using EVDEVAN.Win32;

namespace EVDEVAN.Core.WPF.MessageBoxes
{
  public static class MBWin32Error
  {
    public static void Show(Window ownerWindow, Win32Exception win32Exception)
    {
      Show(ownerWindow, win32Exception, "Win32 API Error");
    }
    public static void Show(Window ownerWindow, Win32Exception win32Exception, string caption)
    {
      MessageBox.Show(ownerWindow, Interop.FormatMessage(win32Exception.NativeErrorCode), caption, MessageBoxButton.OK);
    }
  }
}
