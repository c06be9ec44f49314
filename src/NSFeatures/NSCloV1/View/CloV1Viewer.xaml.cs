using System.Windows;
using System.Windows.Controls;

namespace mset.NSFeatures.NSCloV1.View
{
    /// <summary>
    /// Interaction logic for CloV1Viewer.xaml
    /// </summary>
    public partial class CloV1Viewer : UserControl
    {
        public CloV1Viewer()
        {
            // InitializeComponent loads the XAML; this viewer has no code-behind logic.
            InitializeComponent();
        }
    }
}
