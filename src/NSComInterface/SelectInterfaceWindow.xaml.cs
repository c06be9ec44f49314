/*
 * A window that sizes itself to a fraction of the primary screen and, on each of its two buttons,
 * calls the matching command method on the view model in DataContext before closing.
 */
using Prism.Events;

using System.Windows.Interop;
using System.Windows;


namespace mset.NSComInterface
{ 
    public partial class SelectInterfaceWindow : Window
    {
        public SelectInterfaceWindow()
        {
            InitializeComponent();

            // Both sizes are in device-independent units. For example, a 1920 by 1080 screen gives
            // a height of 378 and a width of 576.
            Height = SystemParameters.PrimaryScreenHeight * 0.35;
            Width = SystemParameters.PrimaryScreenWidth * 0.3;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // DataContext must hold a SelectInterfaceViewModel, or this cast throws.
            var vm = (SelectInterfaceViewModel)DataContext;
            vm.OkCommandExecute(sender);
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var vm = (SelectInterfaceViewModel)DataContext;
            vm.CancelCommandExecute(sender);
            this.Close();
        }
    }
}
