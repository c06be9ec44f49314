/*
 * Abstract base for one communication interface. It owns the discovered device list, the selected
 * device, the active flag that CommInterfaces switches, and the event aggregator that subclasses
 * publish to. ScanCommDevices fills CommDevices, and both the NFC and DALI subclasses raise
 * OnCommDevicesScanStop when it ends. SetActiveCommDevice decides how a selection is stored and
 * announced.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using mset.NSEventAggregator;


namespace mset.NSComInterface.Model
{
    internal abstract class CommInterface
    {
        public enum ComInterfaceT
        {
            unknown = 0,
            nfc,
            dali
        }

        public bool IsActive { get; set; } = false;

        /// <summary>
        /// Defaults to nfc, so a subclass that never sets it reports nfc. CommInterfaces sets it
        /// explicitly on each instance.
        /// </summary>
        public ComInterfaceT InterfaceType { get; set; } = CommInterface.ComInterfaceT.nfc;
        public string Name { get; set; }

        protected IEventAggregator Ea;

        public List<BaseComDevice> CommDevices { get; set; } = new List<BaseComDevice>();

        public abstract string GetName();
        public BaseComDevice SelectedInterfaceDevice { get; set; } = null;

        /// <summary>
        /// NfcInterface overrides this. DaliInterface does not, so calling it on the DALI interface
        /// throws.
        /// </summary>
        public virtual void ConfigureCommDevice()
        {
            throw new NotSupportedException();
        }

        public abstract void ScanCommDevices();

        public abstract int GetCommDeviceCount();

        public abstract void SetActiveCommDevice(BaseComDevice inter);

        public delegate void OnCommDeviceFoundDelegate();
        public delegate void OnStartScanDelegate();
        public delegate void OnStopScanDelegate();

        /// <summary>
        /// This is a public delegate field rather than an event, and it is invoked with ?. so it
        /// may stay null. CommInterfaces attaches its handler with +=.
        /// </summary>
        public OnStopScanDelegate OnCommDevicesScanStop;
    }
}
