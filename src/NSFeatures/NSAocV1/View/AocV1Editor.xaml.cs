/*
 * Forwards the editor's focus and key events to the AocV1 object in DataContext, turning the
 * editing flag on and off and reporting finished edits and slider keys.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace mset.NSFeatures.NSAocV1.View
{
    /// <summary>
    /// Interaction logic for AocV1Editor.xaml
    /// </summary>
    public partial class AocV1Editor : UserControl
    {
        public AocV1Editor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears the editing flag before running FinishedEditingCommand, with the text box as the
        /// command parameter.
        /// </summary>
        private void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ((AocV1)this.DataContext).StartEditing = false;
            ((AocV1)this.DataContext).FinishedEditingCommand.Execute(sender);
        }

        private void ValueTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ((AocV1)this.DataContext).StartEditing = true;
        }

        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Queued on the dispatcher, so SliderKeyDown runs after the current key event has
            // finished routing.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                ((AocV1)this.DataContext).SliderKeyDown(e);
            }));
        }
    }
}
