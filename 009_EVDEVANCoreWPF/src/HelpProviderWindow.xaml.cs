/*
 * Window that shows help content. When it closes, it detaches the FlowDocument from whichever
 * viewer holds it, because a FlowDocument can belong to only one viewer at a time and can then be
 * shown elsewhere.
 */
using System;

using System.Windows;
using System.Windows.Controls;

namespace EVDEVAN.Core.WPF
{
    public partial class HelpProviderWindow : Window
    {
        public HelpProviderWindow()
        {
            InitializeComponent();
        }

        void OnClosed(object sender, EventArgs e)
        {
            if(Content is FlowDocumentScrollViewer) {
                ((FlowDocumentScrollViewer)Content).Document = null;
            }
            if(Content is FlowDocumentReader) {
                ((FlowDocumentReader)Content).Document = null;
            }
        }
    }
}
