/*
 * Places the system shield icon, drawn at 16×16 with a 4-unit gap after it, to the left of
 * whatever content the button was given.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// A button for an action that needs elevation: Windows' shield icon shown before its content.
    /// </summary>
    public class UACShieldButton : Button
    {
        protected override void OnInitialized(EventArgs e)
        {
            // The base call runs first so that content set in markup is already present. That
            // content is then moved into a ContentPresenter inside a horizontal panel placed after
            // the icon.
            base.OnInitialized(e);
            var shield = new System.Windows.Controls.Image
            {
                Source = Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Shield.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(16, 16)),
                Width = 16,
                Height = 16,
                Margin = new Thickness(0, 0, 4, 0)
            };
            var content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(shield);
            content.Children.Add(new ContentPresenter { Content = Content });
            Content = content;
        }
    }
}
