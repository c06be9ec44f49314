using System.Windows;

namespace mset.NSUpdate
{
    /// <summary>
    /// Tells the user that the update server cannot be reached.
    /// </summary>
    public partial class UpdateServerNotAvailableForm : Window
    {
        public UpdateServerNotAvailableForm()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
