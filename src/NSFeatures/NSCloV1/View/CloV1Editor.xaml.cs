using System.Windows;
using System.Windows.Controls;

namespace mset.NSFeatures.NSCloV1.View
{
    /// <summary>
    /// Interaction logic for CloV1Editor.xaml
    /// </summary>
    public partial class CloV1Editor : UserControl
    {
        public CloV1Editor()
        {
            // InitializeComponent loads the XAML; this editor has no code-behind logic.
            InitializeComponent();
        }
    }
}
