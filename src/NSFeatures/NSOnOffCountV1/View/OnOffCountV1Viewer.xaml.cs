using System.Windows;
using System.Windows.Controls;

namespace mset.NSFeatures.NSOnOffCountV1.View {
	/// <summary>
	/// Interaction logic for OnOffCountV1Viewer
	/// </summary>
	public partial class OnOffCountV1Viewer : UserControl {
		public OnOffCountV1Viewer() {
			// Loads the XAML, which holds only an empty Grid, like the other panels.
			InitializeComponent();
		}
	}
}
