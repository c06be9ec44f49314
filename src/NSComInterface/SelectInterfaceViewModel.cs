/*
 * View model for the interface-selection window. It subscribes to the scan-finished callback of
 * CommInterfaces, and every finished scan rebuilds InterfaceDevices and switches between showing
 * the device list and the no-device message. A device selection, whether made through binding or
 * by the default pick after a scan, goes at once to the active interface, which for NFC may
 * reconfigure the reader. Changing the NFC or DALI flag makes that interface active, clears its
 * selection and rescans.
 */
using Prism.Events;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using mset.NSEventAggregator;
using mset.NSViewModelBase;
using mset.NSRelayCommand;
using System.Windows.Input;
using System.Windows;
using mset.NSComInterface.Model;
using mset.NSComInterface.Nfc;
using mset.NSComInterface.Dali;

namespace mset.NSComInterface
{
    internal class SelectInterfaceViewModel : ViewModelBase
    {
        #region parameters
        private CommInterfaces interfaces;

        private readonly IEventAggregator Ea;

        private BaseComDevice selectedInterfaceDevice;

        //
        // List is used for binding with XAML combobox
        //
        public ObservableCollection<BaseComDevice> InterfaceDevices { get; set; } = new ObservableCollection<BaseComDevice>();

        #region visibility 
        /// <summary>
        /// Both stay hidden until the first scan finishes and OnFinishedScanInterfaces sets them.
        /// </summary>
        private Visibility listVisibility = Visibility.Hidden;
        private Visibility noDeviceVisibility = Visibility.Hidden;
        #endregion

        #region inter selection
        /// <summary>
        /// The two flags are stored independently. ChangeInterfaceSelected checks the NFC flag
        /// first.
        /// </summary>
        private bool nfcInterfaceSelected = false;
        private bool daliInterfaceSelected = false;
        #endregion

        #endregion

        public SelectInterfaceViewModel(IEventAggregator ea, CommInterfaces interfaces)       //Constructor 
        {
            Ea = ea;

            Interfaces = interfaces;
            // Removing before adding keeps this instance from subscribing twice. The removal
            // matches only a handler bound to this same object.
            Interfaces.OnFinishedScanInterfaces -= OnFinishedScanInterfaces;
            Interfaces.OnFinishedScanInterfaces += OnFinishedScanInterfaces;

            var activeInter  = Interfaces.GetActiveInterface();

            if (activeInter != null)
            {
                switch (activeInter.InterfaceType)
                {
                    // This sets the property, not the field, so ChangeInterfaceSelected runs. It
                    // clears the device selection and scans, and then the scan below runs a second
                    // time, with OnFinishedScanInterfaces firing after each scan.
                    case CommInterface.ComInterfaceT.nfc:
                        NfcInterfaceSelected = true;
                        break;

                        case CommInterface.ComInterfaceT.dali:
                        DaliInterfaceSelected = true;
                        break; 
                   
                }                             
            }

            Interfaces.ScanToSearchInterfaceDevices();

            CreateOkCommand();
            CreateCancelCommand();
            CreateRefreshCommand();
        }

        /// <summary>
        /// Rebuilds the list from every interface, not only the active one. The active interface's
        /// first device is picked by default, and through the setter that selection reaches the
        /// active interface and can start its configuration.
        /// </summary>
        private void OnFinishedScanInterfaces()
        {
            InterfaceDevices.Clear();
            foreach (var inter in Interfaces.Interfaces)
            {
                foreach (var interfaceDevice in inter.CommDevices)
                {
                    InterfaceDevices.Add(interfaceDevice);
                }
            }


            // The list counts devices from every interface. A device found only by an inactive
            // interface therefore shows the list, while the default pick below can still be null.
            if (InterfaceDevices.Count == 0)
            {
                // Hidden keeps the list's layout space, while Collapsed, used for the message
                // below, removes it.
                ListVisibility = Visibility.Hidden;
                NoDeviceVisibility = Visibility.Visible;
                // For NFC, a null selection publishes SelectedInterfaceEvent with no device
                // selected.
                SelectedInterfaceDevice = null;
            }
            else
            {
                SelectedInterfaceDevice = Interfaces.GetActiveInterface()?.CommDevices.FirstOrDefault();
                ListVisibility = Visibility.Visible;
                NoDeviceVisibility = Visibility.Collapsed;
            }
            
            NotifyPropertyChanged("InterfaceDevices");
            NotifyPropertyChanged("SelectedInterfaceDevice");
        }

        #region properties
        public CommInterfaces Interfaces
        {
            get { return interfaces; }
            set 
            { 
                interfaces = value;
                NotifyPropertyChanged("Interfaces");
            }
        }

        public BaseComDevice SelectedInterfaceDevice
        {
            get { return selectedInterfaceDevice; }
            set 
            {
                selectedInterfaceDevice = value;
                // Every assignment goes straight to the active interface, so picking a different
                // NFC device runs its configuration check immediately. Without an active interface
                // the choice goes nowhere.
                Interfaces.GetActiveInterface()?.SetActiveCommDevice(selectedInterfaceDevice);

                NotifyPropertyChanged("SelectedInterfaceDevice");
            }
        }

        #region interface type
        /// <summary>
        /// Clearing this flag while DaliInterfaceSelected is also false changes no active
        /// interface. The current one is still cleared and rescanned.
        /// </summary>
        public bool NfcInterfaceSelected
        {
            get { return nfcInterfaceSelected; }
            set 
            {
                nfcInterfaceSelected = value;
                ChangeInterfaceSelected();
                NotifyPropertyChanged("NfcInterfaceSelected");
            }
        }

        /// <summary>
        /// Clearing the selection to null before the scan means that the first device picked
        /// afterwards counts as a new selection for NFC. Its configuration check then runs again
        /// even if it is the same reader.
        /// </summary>
        private void ChangeInterfaceSelected()
        {
            if (NfcInterfaceSelected)
            {
                Interfaces.SetActiveInterface(CommInterface.ComInterfaceT.nfc);
            }
            else if (DaliInterfaceSelected)
            {
                Interfaces.SetActiveInterface(CommInterface.ComInterfaceT.dali);
            }

            // With no active interface, nothing is cleared or scanned, and the device list keeps
            // its previous contents.
            if(Interfaces.GetActiveInterface() != null)
            {
                Interfaces.GetActiveInterface().SetActiveCommDevice(null);
                Interfaces.ScanToSearchInterfaceDevices();
            }
                       
        }

        public bool DaliInterfaceSelected
        {
            get { return daliInterfaceSelected; }
            set
            {
                daliInterfaceSelected = value;
                ChangeInterfaceSelected();
                NotifyPropertyChanged("DaliInterfaceSelected");
            }
        }
        #endregion

        #region visibility
        public Visibility ListVisibility
        {
            get { return listVisibility; }
            set { listVisibility = value; NotifyPropertyChanged("ListVisibility"); }
        }

        public Visibility NoDeviceVisibility
        {
            get { return noDeviceVisibility; }
            set { noDeviceVisibility = value; NotifyPropertyChanged("NoDeviceVisibility"); }
        }
        #endregion

        #endregion

        #region buttons
        //OK BUTTON
        public ICommand OkCommand { get; internal set; }

        /// <summary>
        /// Enabled whenever any interface listed a device, whether or not one is selected.
        /// </summary>
        private bool CanOkCommand(object obj)
        {
            if (InterfaceDevices.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void CreateOkCommand()
        {
            OkCommand = new RelayCommand(OkCommandExecute, CanOkCommand);
        }

        /// <summary>
        /// Sends the current selection again. NfcInterface ignores a repeated Id, so this usually
        /// adds nothing to what the setter already did. The parameter is not read.
        /// </summary>
        public void OkCommandExecute(object device)
        {
            if (selectedInterfaceDevice != null)
            {
                Interfaces.GetActiveInterface().SetActiveCommDevice(selectedInterfaceDevice);
            }
        } //END OK BUTTON

        //CANCEL BUTTON
        public ICommand CancelCommand { get; internal set; }

        private bool CanCancelCommand(object obj)
        {
            return true;
        }

        private void CreateCancelCommand()
        {
            CancelCommand = new RelayCommand(CancelCommandExecute, CanCancelCommand);
        }

        /// <summary>
        /// Does nothing. A selection made while the window was open has already reached the
        /// interface through the setter, so it stays in effect after Cancel.
        /// </summary>
        public void CancelCommandExecute(object device)
        {

        } //END CANCEL BUTTON

        //REFRESH BUTTON
        public ICommand RefreshCommand { get; internal set; }

        private bool CanRefreshCommand(object obj)
        {
            return true;
        }

        private void CreateRefreshCommand()
        {
            RefreshCommand = new RelayCommand(RefreshCommandExecute, CanRefreshCommand);
        }

        /// <summary>
        /// Rescans only the active interface. The list is rebuilt later, in
        /// OnFinishedScanInterfaces.
        /// </summary>
        public void RefreshCommandExecute(object device)
        {
            Interfaces.ScanToSearchInterfaceDevices();
        }

        #endregion
    }
}
