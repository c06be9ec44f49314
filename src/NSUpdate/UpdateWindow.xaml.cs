/*
 * Code-behind for the update window. It stamps the window's Uid with a new GUID before loading the
 * markup, offers a button that opens the server-not-available form without blocking, and clears
 * the DataContext on close so the bindings let go of the view model.
 */
using System.Windows;
using Prism.Events;
using mset.NSFtpUpdater;
using System;

namespace mset.NSUpdate
{

    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        private IEventAggregator _ea;
        public UpdateWindow(IEventAggregator ea)
        {
            this.Uid = Guid.NewGuid().ToString();
            this._ea = ea;
            InitializeComponent();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            UpdateServerNotAvailableForm notAvailableForm = new UpdateServerNotAvailableForm();
            notAvailableForm.Show();
        }

        private void MyUpdateWindow_Closed(object sender, EventArgs e)
        {
            DataContext = null;
        }
    }

}
