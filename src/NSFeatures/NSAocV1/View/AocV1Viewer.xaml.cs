using System.Windows;
using System.Windows.Controls;

namespace mset.NSFeatures.NSAocV1.View
{
    /// <summary>
    /// Interaction logic for AocV1Viewer.xaml
    /// </summary>
    public partial class AocV1Viewer : UserControl
    {
        public AocV1Viewer()
        {
            // InitializeComponent loads the XAML; this viewer has no code-behind logic.
            InitializeComponent();
        }
    }
}
