/*
 * Key-entry window code-behind that forwards text-box keys to its KeysViewModel. Return asks the
 * view model to add a key and passes this window. Any other key, on press or release, hides the
 * view model's key-added indicator, and Escape also closes the window.
 */
using mset.NSKeysContainer.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace mset.NSKeysContainer.View
{
    public partial class KeysWindow : Window
    {
        public KeysWindow()
        {
            InitializeComponent();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // DataContext must be a KeysViewModel, or each cast below throws InvalidCastException.
            if (e.Key == Key.Return)
            {
                ((KeysViewModel)DataContext).AddKeyCommandExecute(this);
            }
            else
            {
                ((KeysViewModel)DataContext).KeyAddedVisibility = Visibility.Hidden;
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            }
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                ((KeysViewModel)DataContext).KeyAddedVisibility = Visibility.Hidden;
            }
        }
    }
}
