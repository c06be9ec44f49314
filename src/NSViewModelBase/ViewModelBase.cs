using System.ComponentModel;

namespace mset.NSViewModelBase
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the bound views.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
