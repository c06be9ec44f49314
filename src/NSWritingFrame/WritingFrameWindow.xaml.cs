/*
 * Code-behind for the batch-programming window, whose DataContext is expected to be a
 * WritingFrameModel. It keeps the device list scrolled to its newest entry, aborts any running
 * write when the window closes, and lets the user change the batch size.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using mset.NSDevice;

namespace mset.NSWritingFrame
{
    /// <summary>
    /// Interaction logic for WritingFrameWindow.xaml
    /// </summary>
    public partial class WritingFrameWindow : Window
    {
        public WritingFrameWindow()
        {
            InitializeComponent();
            ((INotifyCollectionChanged)this.DevicesList.Items).CollectionChanged += DevicesList_CollectionChanged;
        }

        void DevicesList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            // The first visual child is looked up only once the list has items and its template
            // has produced children; when that child is a Decorator wrapping a ScrollViewer, the
            // viewer is scrolled to the end.
            if(DevicesList.Items.Count > 0 && System.Windows.Media.VisualTreeHelper.GetChildrenCount(DevicesList) > 0) {
                Decorator border = VisualTreeHelper.GetChild(this.DevicesList, 0) as Decorator;
                if (border != null)
                {
                    ScrollViewer scroll = border.Child as ScrollViewer;
                    if (scroll != null) scroll.ScrollToEnd();
                }
            } 
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var vm = DataContext as WritingFrameModel;
            // Passing null works because AbortCommandExecute ignores its parameter and does
            // nothing when no task is running.
            vm.AbortCommandExecute(null);
        }
        /// <summary>
        /// Asks how many drivers the batch holds; 0 means no limit.
        /// </summary>
        private void QuantityButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = (WritingFrameModel)DataContext;
            var dialog = new BatchQuantityDialog(vm.HowManyToWrite) { Owner = this };
            dialog.ShowDialog();
            // Only a confirmed dialog changes the limit; Programed is announced again because its
            // text includes the limit.
            if (dialog.IsConfirm)
            {
                vm.HowManyToWrite = dialog.Quantity;
                vm.NotifyPropertyChanged("Programed");
            }
        }

        private void DevicesList_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }
    }
}
