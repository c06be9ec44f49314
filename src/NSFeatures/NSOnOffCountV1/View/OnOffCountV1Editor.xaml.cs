using System.Windows;
using System.Windows.Controls;

namespace mset.NSFeatures.NSOnOffCountV1.View {
	/// <summary>
	/// Interaction logic for OnOffCountV1Editor
	/// </summary>
	public partial class OnOffCountV1Editor : UserControl {
		public OnOffCountV1Editor() {
			// Loads the empty Grid layout; without it the control has no XAML content.
			InitializeComponent();
		}
	}
}
