/*
 * Holds the process-wide inventory of devices seen in a session. Devices live in a thread-safe
 * BlockingCollection and are mirrored into an ObservableCollection on the UI dispatcher for
 * binding. Devices are identified by Uuid, and AddDevice skips one whose Uuid is already present.
 * StartSession finishes any earlier report and clears the inventory. During a session,
 * FinishInventory turns the per-round MarkAsAvailable flag into IsAvailable, and
 * ResetAvailableMarking clears the marks for the next round.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Windows;
using System.Windows.Threading;
using Prism.Events;
using mset.NSEventAggregator;
using mset.NSReport;
using System.Linq;
using mset.NSViewModelBase;

namespace mset.NSDevice
{
    internal class Devices : ViewModelBase, IEnumerable
    {
        private static readonly Devices instance = new Devices();

        public ObservableCollection<Device> UiDevices { get; set; }= new ObservableCollection<Device>();

        /// <summary>
        /// BlockingCollection uses a ConcurrentQueue by default, so devices come out oldest first.
        /// Remove and GetDevice rely on this order.
        /// </summary>
        public BlockingCollection<Device> MyDevices = new BlockingCollection<Device>();

        private ProgramingReport report = null;

        private List<Device> tempDevices = new List<Device>();

        private Devices()
        {
        }

        /// <summary>
        /// Singleton implementation to  avoid unnecessary reinstancing.
        /// </summary>
        public static Devices Instance
        {
            get
            {
                return instance;
            }
        }

        public BlockingCollection<Device> GetDevices()
        {
            return MyDevices;
        }

        public int DeviceCount()
        {
            return MyDevices.Count();
        }

        private int count = 0;

        /// <summary>
        /// Updated only by AddDevice and Clear, so after Remove it can differ from DeviceCount.
        /// </summary>
        public int Count
        {
            get
            {
                return count;
            }

            set
            {
                count = value;
                NotifyPropertyChanged("Count");
            }
        }

        /// <summary>
        /// Clear the devices in Inventory.
        /// </summary>
        public void Clear()
        {
            // Drains the collection with TryTake until it is empty, then resets Count and rebuilds
            // the UI list.
            Device dev;
            while (MyDevices.TryTake(out dev));
            Count = 0;
            UpdateUI();
            NotifyPropertyChanged("MyDevices");
        }

        internal int GetInFieldCount() { int counter = 0;
            foreach (var dev in MyDevices)
                if (dev.IsAvailable)
                    counter++;
            return counter;
        }

        internal int GetProgramedCount()
        {
            int counter = 0;
            foreach (var dev in MyDevices)
                if (dev.State == Device.States.programmed)
                    counter++;
            return counter;
        }

        internal int GetFailsCount()
        {
            int counter = 0;
            foreach (var dev in MyDevices)
                if (dev.State == Device.States.broken)
                    counter++;
            return counter;
        } 

        internal bool ExceptionWasThrown()
        {
            foreach (var dev in MyDevices)
                if (dev.NfcException)
                    return true;
            return false;
        }

        /// <summary>
        /// With a null source, the running report is kept, but the inventory is still cleared.
        /// </summary>
        public void StartSession(Device sourceDevice, string pathToConfigFile)
        {
            if (sourceDevice != null)
            {
                if (report != null)
                {
                    report.Finish();
                    report = null;
                }
                report = new ProgramingReport(sourceDevice, pathToConfigFile);
            }
            Clear();
        }

        public void StopSession()
        {
            if (report != null)
            {
                report.Finish();
                report = null;

            }
        }

        public int DevicesInSession()
        {
            return MyDevices.Count;
        }

        /// <summary>
        /// Compares Uuids one by one. Every virtual device reports the same Uuid, so only one
        /// virtual device at a time can be in the inventory.
        /// </summary>
        public bool DeviceExists(string uuid)
        {
            foreach (var dev in MyDevices)
            {
                if (dev.Uuid.Equals(uuid))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// On a duplicate, the passed instance is invalidated and false is returned, while the
        /// stored device stays as it was. Neither branch refreshes UiDevices, so callers use
        /// UpdateUI for that.
        /// </summary>
        public bool AddDevice(Device dev)
        {
           
            bool ret = false;
            if (!DeviceExists(dev.Uuid))
            {
                MyDevices.TryAdd(dev);
                dev.Invalidate();
                NotifyPropertyChanged("MyDevices");
                Count = MyDevices.Count;
                ret = true;
            }
            else
            {
                dev.Invalidate();
                NotifyPropertyChanged("MyDevices");
                ret = false;
            }
            
            return ret;
        }

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)MyDevices).GetEnumerator();
        }
        /// <summary>
        /// For generating report.
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        internal Device GetDevice(string uuid)
        {
            Device retVal = null;
            foreach (var dev in MyDevices)
            {
                if (dev.Uuid.Equals(uuid))
                {
                    retVal = dev;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the oldest device in the queue, or null when the inventory is empty.
        /// </summary>
        internal Device GetDevice()
        {
            Device retVal = null;
            if (MyDevices.Count >= 1)
            {
                retVal = MyDevices.First();
            }
            return retVal;
        }

        internal void Remove(Device dev)
        {
            if (DeviceExists(dev.Uuid))
            {
                Device de;
                // TryTake gives the oldest device, so one pass over the collection puts every other
                // device back behind, in its order.
                for (int n = MyDevices.Count; n > 0 && MyDevices.TryTake(out de); n--)
                {
                    if (!de.Uuid.Equals(dev.Uuid))
                    {
                        MyDevices.TryAdd(de);
                    }
                }
            }
        }

        /// <summary>
        /// For generating report. Devices that left will be marked as unavailable.
        /// </summary>
        public void FinishInventory()
        {
            foreach(var dev in MyDevices)
            {
                if (!dev.MarkAsAvailable)
                {
                    // The flag is written only when it actually changes, which avoids redundant
                    // change notifications.
                    if (dev.IsAvailable)
                    {
                        dev.IsAvailable = false;
                    }
                }
                else
                {
                    if (!dev.IsAvailable)
                    {
                        dev.IsAvailable = true;
                    }
                }
                dev.Ic.ResetSession();
            }
        }

        internal void ResetAvailableMarking()
        {
            foreach (var dev in MyDevices)
            {
                dev.MarkAsAvailable = false;
            }
        }

        /// <summary>
        /// Needs a running WPF Application. Invoke blocks the caller until the dispatcher has
        /// rebuilt the whole list at Render priority and invalidated each device.
        /// </summary>
        public void UpdateUI()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UiDevices.Clear();
                foreach (var item in MyDevices)
                {
                    UiDevices.Add(item);
                }
                NotifyPropertyChanged("UiDevices");
                foreach (var d in UiDevices)
                {
                    d.Invalidate();
                }
            }, DispatcherPriority.Render);

        }
    }
}
