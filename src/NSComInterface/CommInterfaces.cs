/*
 * Holds the communication interfaces, keeps track of which one is active, and passes each
 * interface's scan-finished callback on to the single OnFinishedScanInterfaces delegate.
 * SetActiveInterface marks the interface of the given type active and every other one inactive.
 * Scans and selections always go to the active interface. The constructor builds the list, scans
 * the active interface synchronously and then picks a default. If an interface found exactly one
 * device, that device is selected. Otherwise an interface that has devices becomes active and
 * NeedInterfaceChoose is set. Check reports whether the active interface's selected device answers
 * as connected.
 */
using Prism.Events;
using System.Collections.ObjectModel;
using System.Linq;

using mset.NSEventAggregator;
using mset.NSViewModelBase;
using mset.NSRelayCommand;
using System.Windows;
using mset.NSComInterface.Model;
using mset.NSComInterface.Nfc;
using mset.NSComInterface.Dali;
using static mset.NSComInterface.Model.CommInterface;

namespace mset.NSComInterface
{
    internal class CommInterfaces
    {
        public delegate void OnFinishedScanInterfacesDelegate();

        public static readonly bool USED_DALI = false;

        private IEventAggregator Ea;

        public ObservableCollection<CommInterface> Interfaces { get; set; } = new ObservableCollection<CommInterface>();
        private readonly int NFC_INDEX = 0;
        private readonly int DALI_INDEX = 1;

        public CommInterfaces(IEventAggregator ea)
        {
            Ea = ea;

            // USED_DALI is a static readonly false, so the list holds only the NFC interface.
            if (USED_DALI)
            {
                Interfaces.Add(new DaliInterface(Ea) { InterfaceType = ComInterfaceT.dali }); 
                Interfaces[DALI_INDEX].OnCommDevicesScanStop += OnInterfaceScanStop;
            }

            Interfaces.Add(new NfcInterface(Ea) { InterfaceType = ComInterfaceT.nfc });
            Interfaces[NFC_INDEX].OnCommDevicesScanStop += OnInterfaceScanStop;

            // NFC is made active before the scan, so only NFC is scanned. OnFinishedScanInterfaces
            // is still null at this point, so the scan-stop callback raised during construction
            // reaches no one.
            SetActiveInterface(CommInterface.ComInterfaceT.nfc);
            ScanToSearchInterfaceDevices();


            int nfcCount = Interfaces[NFC_INDEX].CommDevices.Count;
            int daliCount = 0;

            if (USED_DALI)
            {
                SetActiveInterface(CommInterface.ComInterfaceT.dali);
                daliCount = Interfaces[DALI_INDEX].CommDevices.Count;
            }

            // NFC is checked first, so NFC wins when both interfaces report one device. For
            // nfcCount 1, the single reader is selected, and through
            // NfcInterface.SetActiveCommDevice its configuration check runs here in the
            // constructor.
            if (nfcCount == 1 || daliCount == 1)
            {
                if (nfcCount == 1)
                {
                    SetActiveInterface(CommInterface.ComInterfaceT.nfc);
                    Interfaces[NFC_INDEX].SetActiveCommDevice(Interfaces[NFC_INDEX].CommDevices[0]);
                }
                else if (daliCount == 1)
                {
                    SetActiveInterface(CommInterface.ComInterfaceT.dali);
                    Interfaces[DALI_INDEX].SetActiveCommDevice(Interfaces[DALI_INDEX].CommDevices[0]);
                }

            }
            else // more
            {
                // With no devices on either interface, neither branch runs and NFC stays active
                // from the earlier call. NeedInterfaceChoose is still set.
                if (nfcCount > 0)
                {
                    SetActiveInterface(CommInterface.ComInterfaceT.nfc);
                }
                else if (daliCount > 0)
                {
                    SetActiveInterface(CommInterface.ComInterfaceT.dali);
                }


                NeedInterfaceChoose = true;
            }
        }

        public bool NeedInterfaceChoose { get; set; }


        public void OnInterfaceScanStop()
        {
            OnFinishedScanInterfaces?.Invoke();
        }

        /// <summary>
        /// Returns the first interface of that type, or null when none of that type was added.
        /// </summary>
        public CommInterface GetInterface(ComInterfaceT type)
        {
            foreach (CommInterface item in Interfaces)
            {
                if (item.InterfaceType == type)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when no interface is active, for example after SetActiveInterface was given
        /// a type that was never added.
        /// </summary>
        public CommInterface GetActiveInterface()
        {
            foreach (CommInterface item in Interfaces)
            {
                if (item.IsActive)
                    return item;
            }
            return null;
        }

        public void SetActiveInterface(CommInterface.ComInterfaceT type)  // Called from GUI when radio button is pressed...
        {           
            foreach (CommInterface item in Interfaces)
            {
                 if (item.InterfaceType == type)
                {
                    item.IsActive = true;
                }
                else
                {
                    item.IsActive = false;
                }
            }
        }

        /// <summary>
        /// Only the active interface scans. With none active, nothing is scanned and no
        /// scan-finished callback fires.
        /// </summary>
        public void ScanToSearchInterfaceDevices()
        {
            foreach (CommInterface item in Interfaces)
            {
                if (item.IsActive)
                {
                    item.ScanCommDevices();
                }
            }
        }

        public OnFinishedScanInterfacesDelegate OnFinishedScanInterfaces { get; set; }

        /// <summary>
        /// Looks only at the first active interface. It returns false when there is none or when
        /// that interface has no selected device. For an NFC device the answer comes from an RF
        /// reset sent to the reader.
        /// </summary>
        internal bool Check()
        {
            foreach (CommInterface item in Interfaces)
            {
                if (item.IsActive)
                {
                    if(item.SelectedInterfaceDevice != null)
                            return item.SelectedInterfaceDevice.IsConnected();
                    else
                            return false;
                }
            }

            return false;
        }
    }
}
