//
// Class that wraps specific OBIDISC4NET API for one type of communication device (NFC)
//

using mset.NSEventAggregator;
using Prism.Events;
using mset.NSComInterface.Model;
using System.IO;
using System;
using System.Collections.Generic;
using FEDM.Core.Utility;


using mset.NSComInterface.Nfc.FEDMConfig;


namespace mset.NSComInterface.Nfc
{
    /// <summary>
    /// Keeps one NfcComDevice for each USB reader found by the FEDM USB manager. Readers stay
    /// connected between scans while they remain plugged in. When a reader is selected, its
    /// configuration is checked against an XML reference file.
    /// </summary>
    internal class NfcInterface : CommInterface
    {

        /// <summary>
        /// CommDevices keeps the base class's initial empty list.
        /// </summary>
        public NfcInterface(IEventAggregator ea)
        {
            Ea = ea;

            Name = "NFC";
        }

        public override string GetName()
        {
            return "NFC device manager";
        }

        /// <summary>
        /// Runs in a fixed sequence. First it needs the reference file rconf/&lt;Name&gt;.xml. Then
        /// it needs a connected reader, whose current configuration it backs up to XML. If the
        /// backup matches the reference, it stops. Otherwise it writes the reference into the
        /// reader. Every outcome is reported through ClientLogEvent, and a failed backup stops the
        /// sequence before anything is written to the reader.
        /// </summary>
        public override void ConfigureCommDevice()
        {
            // This is a direct cast. A null selection passes through to the return below, but a
            // selected device that is not an NfcComDevice throws InvalidCastException.
            var activeReader = (NfcComDevice)SelectedInterfaceDevice;
            if (activeReader == null)
                return;

            FEDM.Core.ReaderModule reader = activeReader.Reader;

            string confPath = "";
            string origPath = "";
            int er = 0;

            // The path is relative, so it resolves against the process working directory. For
            // example, a reader named "ID ISC.MR102" looks for rconf/ID ISC.MR102.xml.
            confPath = "rconf/" + activeReader.Name + ".xml";

            //
            // 1. proveri da li postoji konfiguracioni fajl nad kojim se radi poredjenje konfiguracije citaca
            //
            if (!File.Exists(confPath))
            {
                //
                // Ako nema fajla za komparaciju, bice logovano obavestenje i te se konfiguracija citaca NECE vrsiti
                //
                Ea.GetEvent<ClientLogEvent>().Publish("No configuration file for this device: " + activeReader.Name);

                return;
            }


            //
            // 2. proveri da li je reader povezan
            //
            if ((reader.GetReaderImpl() != null) && reader.GetReaderImpl().Connected)
            {
                // SpecialFolder.Personal is the user's Documents folder. For a reader named "ID
                // ISC.LR1002" with Id 12345, the backup goes to Documents/<app_name>/ID
                // ISC.LR1002_12345_backup.xml. Each reader therefore has its own backup file name.
                string appName = (string)mset.Properties.Settings.Default["app_name"];
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                origPath = Path.Combine(appData, appName, activeReader.Name + "_" + activeReader.Id + "_backup.xml");

                try
                {
                    //
                    // export reader configuration to temporary file
                    //
                    er = reader.ICfg.TransferReaderCfgToXmlFile(origPath);
                }
                catch (FEDM.Core.FeException)
                {
                    Ea.GetEvent<ClientLogEvent>().Publish("Problem occurred with configure " + activeReader.Name + " [" + activeReader.Id + "] reader. Make configuration backup problem.");

                    return;
                }

                if (er != FEDM.Core.Global.ERROR_CODE.FEDM_ERROR_OK)
                {
                    Ea.GetEvent<ClientLogEvent>().Publish("Problem occurred with configure " + activeReader.Name + " [" + activeReader.Id + "] reader. Make configuration backup problem - " + reader.GetStatusText(er) + ".");

                    return;
                }
                else
                {
                    //
                    // proveri konfiguraciju citaca
                    //
                    if (FEDMConfigComparer.Compare(origPath, confPath))
                    {
                        //
                        // NFC configuration dont have changes. Don't need another one
                        //
                        Ea.GetEvent<ClientLogEvent>().Publish(activeReader.Name + " [" + activeReader.Id + "] reader is properly configured.");

                        return;
                    }
                }


                //
                // proveri da li postoji konfiguracija citaca koji je iskoriscen za komparaciju
                //
                if (!File.Exists(confPath))
                {
                    //error
                    Ea.GetEvent<ClientLogEvent>().Publish("Problem occurred with configure " + activeReader.Name + " [" + activeReader.Id + "] reader. Configure XML file not exists.");

                    return;
                }

                //
                // export XML file to configuration
                //
                try
                {
                    // Writes the reference XML into the reader. The backup made above is left in
                    // place on disk.
                    er = reader.ICfg.TransferXmlFileToReaderCfg(confPath);
                }
                catch (FEDM.Core.FeException)
                {
                    Ea.GetEvent<ClientLogEvent>().Publish("FEDM exception while configure reader");

                    return;
                }

                if (er != FEDM.Core.Global.ERROR_CODE.FEDM_ERROR_OK)
                {
                    //
                    // Error when copy XML to confiruration
                    //
                    Ea.GetEvent<ClientLogEvent>().Publish(reader.GetStatusText(er));
                }
                else
                {
                    //
                    // Sucessful configuration to specific NFC module
                    //
                    Ea.GetEvent<ClientLogEvent>().Publish("Configure " + activeReader.Name + " [" + activeReader.Id + "] reader.");
                }
            }
            else
            {
                // NFC doesn't connected
                Ea.GetEvent<ClientLogEvent>().Publish("Reader is not connected");
            }
        }

        /// <summary>
        /// Works in three steps. It asks the USB manager for readers, passing 15 to Scan. It then
        /// drops known devices whose device ID was not seen, disconnecting and disposing their
        /// reader. Finally it connects to every new ID and adds a device for it. The scan-stop
        /// callback runs synchronously at the end. Scan errors are only logged, and usbDevList then
        /// stays empty, so a failed scan drops every known reader. An exception other than
        /// FeException during a new connection leaves this method without raising the callback.
        /// </summary>
        public override void ScanCommDevices()
        {
            List<FEDM.Core.Utility.UsbManager.ScanListItem> usbDevList = new List<FEDM.Core.Utility.UsbManager.ScanListItem>();


            try
            {
                // When Instance is null, nothing is scanned and usbDevList stays empty, with the
                // same effect as a scan that finds no readers.
                if (FEDM.Core.Utility.UsbManager.Instance != null)
                {
                    usbDevList = FEDM.Core.Utility.UsbManager.Instance.Scan(15);
                }
            }
            catch (OBID.FePortDriverException portEx)
            {
                Ea.GetEvent<ErrorLogEvent>().Publish("Port driver exception: " + portEx.Message + ". Error code: " + portEx.ErrorCode);
            }
            catch (FEDM.Core.FeException fedmEx)
            {
                // Error code -1112 gets its own message. In development mode the full text,
                // including the stack trace, goes to the error log. Otherwise a short notice goes
                // to the client log.
                if (fedmEx.ErrorCode == -1112)
                {
                    ///
                    /// No reader on the PC -> alancina poruka zbog/radi testiranja UI bez prikljucenog USB citaca
                    ///
                    if (AppState.GetValue<bool>("development"))
                    {
                        Ea.GetEvent<ErrorLogEvent>().Publish("No interface device found. " + fedmEx.Message + ". " + fedmEx.StackTrace + ". Error code: " + fedmEx.ErrorCode);
                    }
                    else
                    {
                        Ea.GetEvent<ClientLogEvent>().Publish("No interface device found");
                    }

                }
                else
                {
                    Ea.GetEvent<ClientLogEvent>().Publish("Exception: " + fedmEx.ErrorCode + " " + fedmEx.Message);
                }
            }
            catch (Exception ex)
            {
                Ea.GetEvent<ErrorLogEvent>().Publish("Exception: " + ex.Message);
            }


            //
            // 1.  izbacivanje starih unesenih citaca koji nisu prisutni na portu
            //
            var toStay = new List<BaseComDevice>();

            // A known device stays only when isPresent ends true, meaning its device ID was seen in
            // this scan. Every item is cast to NfcComDevice, so the list must hold nothing else.
            foreach (NfcComDevice oldCommDevice in CommDevices)
            {
                bool isPresent = false;
                if ((usbDevList != null) && (usbDevList.Count > 0))
                {
                    for (int i = 0; i < usbDevList.Count; i++)
                    {
                        // A device whose reader or reader info is null can never match, so it is
                        // always dropped.
                        if ((oldCommDevice.Reader != null) && (oldCommDevice.Reader.IInfo != null) &&
                            (oldCommDevice.Reader.IInfo.GetReaderInfo() != null))
                        {
                            if (oldCommDevice.Reader.IInfo.GetReaderInfo().GetDeviceID() == usbDevList[i].deviceID)
                            {
                                isPresent = true;
                            }
                        }
                    }
                }

                if (!isPresent)
                {
                    // The connection is closed and disposed before Reader is cleared. Clearing
                    // Reader resets only the image.
                    oldCommDevice?.Reader?.GetReaderImpl()?.DisConnect();
                    oldCommDevice?.Reader?.GetReaderImpl()?.Dispose();

                    oldCommDevice.Reader = null;           
                }
                else
                {
                    toStay.Add(oldCommDevice);
                }
            }

            // The list is refilled in place rather than replaced, so the same List instance stays
            // on the interface.
            CommDevices.Clear();

            foreach (var oldCommDevice in toStay)
            {
                CommDevices.Add(oldCommDevice);
            }

            toStay.Clear();
            //
            // 2.  ukljucivanje novih citaca koji nisu prethodno bili u listi unesenih citaca
            //
            if ((usbDevList != null) && (usbDevList.Count > 0))
            {
                for (int i = 0; i < usbDevList.Count; i++)
                {
                    bool isKnown = false;

                    // Every device left in the list passed the null checks in the step above, or
                    // was connected just now in this loop, so the chain below is dereferenced
                    // without checks. A device ID listed twice is added once, because its second
                    // occurrence finds the device added for the first.
                    foreach (NfcComDevice oldCommDevice in CommDevices)
                    {
                        if ((oldCommDevice.Reader.IInfo.GetReaderInfo().GetDeviceID() == usbDevList[i].deviceID))
                        {
                            isKnown = true;
                        }
                    }

                    if (!isKnown)
                    {
                        // A new ReaderModule is created for each unknown ID. If ConnectUSB throws,
                        // no device is added for that ID.
                        var rd = new FEDM.Core.ReaderModule();

                        try
                        {
                            rd.IPort.ConnectUSB(usbDevList[i].deviceID);

                            // Assigning Reader fills Id, Name and the image from the connected
                            // reader, and the switch below relies on that Name.
                            var interDevice = new NfcComDevice() { Reader = rd};
                            
                            CommDevices.Add(interDevice);

                            // Table sizes are chosen by model: 50 for MR102 and LR1002, and 1 for
                            // PRH101-U and CPR30.xx. Any other name keeps the library's default
                            // sizes.
                            switch (interDevice.Name)
                            {
                                case "ID ISC.MR102":
                                    interDevice.Reader.IHmTable.SetSize(50);
                                    interDevice.Reader.IBrmTable.SetSize(50);
                                    break;
                                case "ID ISC.PRH101-U":
                                    interDevice.Reader.IHmTable.SetSize(1);
                                    interDevice.Reader.IBrmTable.SetSize(1);
                                    break;
                                case "ID CPR30.xx":
                                    interDevice.Reader.IHmTable.SetSize(1);
                                    interDevice.Reader.IBrmTable.SetSize(1);
                                    break;
                                case "ID ISC.LR1002":
                                    interDevice.Reader.IHmTable.SetSize(50);
                                    interDevice.Reader.IBrmTable.SetSize(50);
                                    break;
                            }

                        }
                        catch (FEDM.Core.FeException fedmEx)
                        {
                            if (fedmEx.ErrorCode == -1112)
                            {
                                ///
                                /// No reader on the PC -> alancina poruka zbog/radi testiranja UI bez prikljucenog USB citaca
                                ///
                                if (AppState.GetValue<bool>("development"))
                                {
                                    Ea.GetEvent<ErrorLogEvent>().Publish("No interface device found");
                                }
                                else
                                {
                                    Ea.GetEvent<ClientLogEvent>().Publish("No interface device found");
                                }
                            }
                            else
                            {
                                Ea.GetEvent<ClientLogEvent>().Publish("Exception: " + fedmEx.ErrorCode + " " + fedmEx.Message);
                            }
                        }                      
                    }
                }
            }

            //Obavestavamo event aggregator da je proces skeniranja zavrsen
            OnCommDevicesScanStop?.Invoke();
        }


        /// <summary>
        /// Returns 0 only if CommDevices has been set to null.
        /// </summary>
        public override int GetCommDeviceCount()
        {
            if(CommDevices != null)
            {
                return CommDevices.Count;
            }
           
            return 0;
        }

        /// <summary>
        /// Null clears the selection and publishes the event without any configuration. A first
        /// selection, or a device with a different Id, is stored, configured and then announced, so
        /// listeners get the event after configuration has finished. Reselecting the same Id does
        /// nothing and publishes nothing, so selecting reader 12345 twice runs configuration once.
        /// </summary>
        public override void SetActiveCommDevice(BaseComDevice interDevice)
        {
            if (interDevice == null)
            {
                SelectedInterfaceDevice = interDevice;
                Ea.GetEvent<SelectedInterfaceEvent>().Publish(this);
            }
            else if ((SelectedInterfaceDevice == null) || (interDevice.Id != SelectedInterfaceDevice.Id))
            {
                SelectedInterfaceDevice = interDevice;

                ConfigureCommDevice();
                Ea.GetEvent<SelectedInterfaceEvent>().Publish(this);
            }
        }

    }
}
