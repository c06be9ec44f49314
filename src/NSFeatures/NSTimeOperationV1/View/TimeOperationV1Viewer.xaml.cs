using System.Windows;
using System.Windows.Controls;

namespace mset.NSFeatures.NSTimeOperationV1.View {
	/// <summary>
	/// Interaction logic for TimeOperationV1Viewer
	/// </summary>
	public partial class TimeOperationV1Viewer : UserControl {
		public TimeOperationV1Viewer() {
			// Builds the XAML content; any Content set before this call is replaced.
			InitializeComponent();
		}
	}
}
