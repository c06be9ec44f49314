/*
 * Checks a key code typed by the user and, when it passes, adds it to the process-wide
 * KeyContainer and calls the listener's KeyAdded. The bound view reads Key, the result Message and
 * KeyAddedVisibility, and each setter raises PropertyChanged. AddKeyCommand runs the check and is
 * always enabled.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using mset.NSKeysContainer.Model;
using mset.NSRelayCommand;
using mset.NSViewModelBase;

namespace mset.NSKeysContainer.ViewModel
{
    /// <summary>
    /// Adds a typed key code to the key container and tells the listener, which then unlocks the
    /// features that code protects.
    /// </summary>
    class KeysViewModel : ViewModelBase
    {
        /// <summary>
        /// Set at construction and called only after a code has been added.
        /// </summary>
        private readonly IKeyContainerLinstener listener;

        public KeysViewModel(IKeyContainerLinstener listener)
        {
            this.listener = listener;
            CreateAddKeyCommand();
        }

        private string key = "";
        public string Key
        {
            get => key;
            set
            {
                key = value;
                NotifyPropertyChanged("Key");
            }
        }

        private string message = "";
        public string Message
        {
            get => message;
            set
            {
                message = value;
                NotifyPropertyChanged("Message");
            }
        }

        private Visibility keyAddedVisibility = Visibility.Hidden;
        public Visibility KeyAddedVisibility
        {
            get => keyAddedVisibility;
            set
            {
                keyAddedVisibility = value;
                NotifyPropertyChanged("KeyAddedVisibility");
            }
        }

        public ICommand AddKeyCommand { get; internal set; }

        private bool CanAddKeyCommand(object obj)
        {
            return true;
        }

        private void CreateAddKeyCommand()
        {
            AddKeyCommand = new RelayCommand(AddKeyCommandExecute, CanAddKeyCommand);
        }

        /// <summary>
        /// A code of KeyNumberLength letters or digits is added; any other text is refused.
        /// </summary>
        public void AddKeyCommandExecute(object window)
        {
            // The character check runs before the length checks, so "ab!" reports bad characters,
            // not too short. Empty text passes this check and is then refused as too short. Only
            // ASCII letters and digits pass; "é" is refused.
            if (!Key.All(char.IsAsciiLetterOrDigit))
            {
                Message = Properties.Resources.PasswordContainsNotAllowedCharacters;
            }
            else if (Key.Length < KeyContainer.KeyNumberLength)
            {
                Message = Properties.Resources.PasswordIsTooShort;
            }
            else if (Key.Length > KeyContainer.KeyNumberLength)
            {
                Message = Properties.Resources.PasswordIsTooLong;
            }
            else
            {
                // With KeyNumberLength 8, "AB12CD34" reaches this point. AddKey skips a code it
                // already holds, yet the message and the listener call still follow.
                KeyContainer.Instance.AddKey(new KeyCode(Key));
                Message = Properties.Resources.PasswordIsValid;
                KeyAddedVisibility = Visibility.Visible;
                listener.KeyAdded();
                return;
            }
            // Every refusal hides the added mark, so a mark left from an earlier success goes
            // away.
            KeyAddedVisibility = Visibility.Hidden;
        }
    }
}
