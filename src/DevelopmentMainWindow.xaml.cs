/*
 * Builds the development window and hands its events to a DevelopmentWorkspace. The workspace
 * becomes the data context before the XAML loads, so bindings find it as the window is built. On
 * load, the workspace checks whether an interface must be chosen and then whether an update
 * exists. On closing, settings are saved and then the workspace is closed. Each handler casts
 * DataContext back to DevelopmentWorkspace, so replacing the data context with another type makes
 * them throw.
 */
using System.Windows;
using System.Windows.Input;

namespace mset
{
    /// <summary>
    /// The development window: every editing job of DevelopmentWorkspace.
    /// </summary>
    public partial class DevelopmentMainWindow : Window
    {
        public DevelopmentMainWindow()
        {
            // Set before InitializeComponent so the XAML loads its resources in the saved language.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo((string)Properties.Settings.Default["localization"]);
            NSFtpUpdater.FtpUpdater.Instance.SetEventAggregator();
            DataContext = new DevelopmentWorkspace(this);

            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Properties.Settings.Default.Save();

            ((DevelopmentWorkspace)this.DataContext).Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((DevelopmentWorkspace)this.DataContext).CheckIfSelectInterfaceNeeded();
            ((DevelopmentWorkspace)this.DataContext).CheckUpdate();
        }

        private void SelectedInterface_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ((DevelopmentWorkspace)this.DataContext).SelectInterfaceCommandExecute(null);
        }
    }
}
