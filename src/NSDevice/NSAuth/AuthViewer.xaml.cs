/*
 * Code-behind for a WPF user control that adds no behaviour beyond its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace mset.NSDevice.NSAuth
{
    /// <summary>
    /// AuthViewer.xaml 的交互逻辑
    /// </summary>
    public partial class AuthViewer : UserControl
    {
        public AuthViewer()
        {
            // Builds the control from its XAML; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
