/*
 * Code-behind for a WPF view that forwards focus events from three key-level text boxes to the
 * Auth object held in its DataContext. Each GotFocus or LostFocus handler calls the matching
 * editor method on Auth. Pressing Escape in a box drops its focus and then calls the same
 * lost-focus method.
 */
using System.Windows;
using System.Windows.Input;

namespace mset.NSDevice.NSAuth
{
    /// <summary>
    /// AuthView.xaml 的交互逻辑
    /// </summary>
    public partial class AuthView
    {
        public AuthView()
        {
            InitializeComponent();
        }

        private void KeyLevel1TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The cast throws if DataContext is not an Auth, and a null DataContext fails on the
            // next call, so the view needs its Auth set before any box gets focus.
            var auth = (Auth)DataContext;
            auth.KeyLevel1EditorGotFocus();
        }

        private void KeyLevel2TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var auth = (Auth)DataContext;
            auth.KeyLevel2EditorGotFocus();
        }

        private void KeyLevel3TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var auth = (Auth)DataContext;
            auth.KeyLevel3EditorGotFocus();
        }

        private void KeyLevel1TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var auth = (Auth)DataContext;
            auth.KeyLevel1EditorLostFocus();
        }

        private void KeyLevel2TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var auth = (Auth)DataContext;
            auth.KeyLevel2EditorLostFocus();
        }

        private void KeyLevel3TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var auth = (Auth)DataContext;
            auth.KeyLevel3EditorLostFocus();
        }

        private void KeyLevel1TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Focus is cleared first, then Auth is told directly, the same call the LostFocus
                // handler makes.
                UnFocusTextBox(sender);
                var auth = (Auth)DataContext;
                auth.KeyLevel1EditorLostFocus();
            }
        }

        private void KeyLevel2TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                UnFocusTextBox(sender);
                var auth = (Auth)DataContext;
                auth.KeyLevel2EditorLostFocus();
            }
        }

        private void KeyLevel3TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                UnFocusTextBox(sender);
                var auth = (Auth)DataContext;
                auth.KeyLevel3EditorLostFocus();
            }
        }

        private void UnFocusTextBox(object obj)
        {
            // Clearing only keyboard focus would leave the text box as the focus scope's logical
            // focused element, so both kinds of focus are reset.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(obj as DependencyObject), null);
            Keyboard.ClearFocus();
        }
    }
}
