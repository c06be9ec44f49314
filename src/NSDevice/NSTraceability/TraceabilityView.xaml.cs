/*
 * Code-behind for a WPF user control whose layout lives in XAML.
 */
using System.Windows.Controls;

namespace mset.NSDevice.NSTraceability
{
    public partial class TraceabilityView : UserControl
    {
        public TraceabilityView()
        {
            // Builds the elements declared in the matching XAML.
            this.InitializeComponent();
        }
    }
}
