/*
 * Code-behind for a window that shows the running program's version in its version label.
 */
using System.Windows;
using System.Windows.Controls;
using mset.NSProgramVersion;

namespace mset.NSChangesWindow
{
	/// <summary>
	/// Interaction logic for ChangesWindow.xaml
	/// </summary>
	public partial class ChangesWindow : Window
	{
		public ChangesWindow()
		{
			InitializeComponent();
            // The named version control exists only after InitializeComponent, so it is set here.
            version.Content = ProgramVersion.GetCurrentVersion("3 digits");
			
		}

		private void Text_TextChanged(object sender, TextChangedEventArgs e)
		{

		}
	}
}
