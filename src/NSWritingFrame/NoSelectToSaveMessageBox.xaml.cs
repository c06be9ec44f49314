/*
 * A small dialog window whose only code-behind behaviour is closing itself when its button is
 * clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace mset.NSWritingFrame
{
    /// <summary>
    /// Interaction logic for NoSelectToSaveMessageBox.xaml
    /// </summary>
    public partial class NoSelectToSaveMessageBox : Window
    {
        public NoSelectToSaveMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the window, which dismisses the dialog whether it was shown modally or not.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
