//
// While this interface isn't implemented, this class is only a prototype
//
using Prism.Events;
using System.Collections.Generic;
using mset.NSComInterface.Model;
using mset.NSEventAggregator;

namespace mset.NSComInterface.Dali
{
    internal class DaliInterface : CommInterface 
    {

        public DaliInterface(IEventAggregator ea)
        {
            Ea = ea;

            Name = "Dali";

            // Replaces the base class's initial list with a fresh empty one.
            CommDevices = new List<BaseComDevice>();
        }

        public override string GetName()
        {
            return "Dali device manager";
        }

        /// <summary>
        /// Builds the same five fixed entries, d1 to d5, on every call, without querying any
        /// hardware. It then raises the scan-stop callback synchronously. Clearing first keeps
        /// repeated scans from piling up duplicates.
        /// </summary>
        public override void ScanCommDevices()
        {
            CommDevices.Clear();

            CommDevices.Add ( new DaliInterfaceDevice ( ) { Name = "Dali Device 1", Id = "d1"} );
            CommDevices.Add(new DaliInterfaceDevice() { Name = "Dali Device 2", Id = "d2" });
            CommDevices.Add(new DaliInterfaceDevice() { Name = "Dali Device 3", Id = "d3" });
            CommDevices.Add(new DaliInterfaceDevice() { Name = "Dali Device 4", Id = "d4" });
            CommDevices.Add(new DaliInterfaceDevice() { Name = "Dali Device 5", Id = "d5" });

            OnCommDevicesScanStop?.Invoke();   
        }

        /// <summary>
        /// Returns 0 only when CommDevices has been set to null. Otherwise it returns the list
        /// count.
        /// </summary>
        public override int GetCommDeviceCount()
        {
            if (CommDevices != null)
            {
                return CommDevices.Count;
            }
            return 0;
        }

        /// <summary>
        /// Unlike the NFC version, this stores the device and publishes SelectedInterfaceEvent on
        /// every call, including null or a repeat of the same device, and runs no configuration.
        /// </summary>
        public override void SetActiveCommDevice(BaseComDevice inter)
        {
            SelectedInterfaceDevice = inter;
          
            Ea.GetEvent<SelectedInterfaceEvent>().Publish(this);
        }
    }
}
