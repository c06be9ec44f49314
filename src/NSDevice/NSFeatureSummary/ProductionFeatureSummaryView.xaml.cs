/*
 * Code-behind for a second WPF user control whose content lives in XAML.
 */
using System.Windows.Controls;

namespace mset.NSDevice.NSFeatureSummary
{
    public partial class ProductionFeatureSummaryView : UserControl
    {
        public ProductionFeatureSummaryView()
        {
            // Loads the control's XAML-declared content.
            this.InitializeComponent();
        }
    }
}
