/*
 * Code-behind for a WPF user control whose layout lives in XAML.
 */
using System.Windows.Controls;

namespace mset.NSDevice.NSFeatureSummary
{
    public partial class FeatureSummaryView : UserControl
    {
        public FeatureSummaryView()
        {
            // Builds the child elements declared in the matching XAML.
            this.InitializeComponent();
        }
    }
}
