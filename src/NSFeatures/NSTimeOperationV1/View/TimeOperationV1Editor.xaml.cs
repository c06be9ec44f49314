using System.Windows;
using System.Windows.Controls;

namespace mset.NSFeatures.NSTimeOperationV1.View {
	/// <summary>
	/// Interaction logic for TimeOperationV1Editor
	/// </summary>
	public partial class TimeOperationV1Editor : UserControl {
		public TimeOperationV1Editor() {
			// Loads the XAML layout, an empty Grid, so the panel can be hosted.
			InitializeComponent();
		}
	}
}
