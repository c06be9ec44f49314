/*
 * Runs one tag inventory on an NFC reader and turns each answering tag into a Device. The tag
 * handler's type plus characters of its IDD string choose an IC model. Unrecognised tags get
 * ICUNKNOWN and state incorrect, and recognised ones start unresolved, ready for the header read
 * done by the read and write tasks. Reader exceptions of the two caught types are logged through
 * the event aggregator, and the list built so far is returned.
 */
using System.Collections.Generic;

using Prism.Events;
using mset.NSDevice;
using mset.NSComInterface;
using mset.NSEventAggregator;
using FEDM.Core.TagHandler;
using mset.NSMemoryIc;

namespace mset.NSComInterface.Nfc.Tasks
{
    #region Inventory

    static class NfcInventory
    {
        public static List<Device> Inventory(IEventAggregator ea, BaseComDevice ComDevice)
        {
            // The cast throws InvalidCastException for any other BaseComDevice type.
            NfcComDevice nfcDevice = (NfcComDevice)ComDevice;

            Dictionary<string, TH_Base> table;

            List<Device> deviceList = new List<Device>();
            

            // A missing or disconnected reader returns an empty list before the availability
            // marking is touched.
            if (nfcDevice.Reader == null || nfcDevice.Reader.GetReaderImpl().Connected == false)
            {
                return deviceList;
            }

            // Mark hardware as not available
            Devices.Instance.ResetAvailableMarking();

            try
            {
                ea.GetEvent<ErrorLogEvent>().Publish("Inventory(all:true, mode:0x00, antennas:0x01)");
                table = nfcDevice.Reader.ITag.Inventory(true, 0x00, 0x01);

                var values = table.Values;
                string idd = "---";
                foreach (TH_Base th in values)
                {
                    IcBase myIc = null;

                    idd = th.GetIDD();

                    // TH_ISO15693_STM handlers are split on the IDD character at index 5. For
                    // example, an IDD with '9' there becomes ST25DV02KW2, and any character other
                    // than '8' or '9' gives ICUNKNOWN.
                    if (th is TH_ISO15693_STM)
                    {
                        if (idd[5] == '8')
                        {
                            myIc = new ST25DV02KW1();
                        }
                        else if (idd[5] == '9')
                        {
                            myIc = new ST25DV02KW2();
                        }
                        else
                        {
                            myIc = new ICUNKNOWN();
                        }
                    }
                    else if (th is TH_ISO15693_Infineon)
                    {
                        // Infineon handlers need 'B' at index 4. With '0' or '1' at index 5 the IC
                        // is NLM0010, and with '8' or '9' it is NLM0011, so "B1" at those
                        // positions gives NLM0010.
                        if ((idd[4] == 'B' && idd[5] == '0') || (idd[4] == 'B' && idd[5] == '1'))
                        {
                           myIc = new NLM0010();
                        }
                        else if ((idd[4] == 'B' && idd[5] == '8') || (idd[4] == 'B' && idd[5] == '9'))
                        {
                            myIc = new NLM0011();
                        }
                        else
                        {
                            myIc = new ICUNKNOWN();
                        }
                    }
                    else
                    {
                        myIc = new ICUNKNOWN();
                    }

                    // Every branch above assigns an IC, so each handler in the table becomes one
                    // Device in the list.
                    if (myIc != null)
                    {
                        myIc.NfcTag = th;
                        myIc.Uuid = th.GetIDD();

                        Device dev = new Device(ea, myIc);
                        // ICUNKNOWN devices are still returned but marked incorrect, and ReadTask
                        // reports such a tag as a failed read.
                        if (dev.Ic is ICUNKNOWN)
                        {
                            dev.State = Device.States.incorrect;
                        }
                        else
                        {
                            dev.State = Device.States.unresolved;
                        }
                        deviceList.Add(dev);
                    }
                }

                return deviceList;
            }
            catch (OBID.FedmException ex)
            {
                // Logs the HResult, the FEDM error code and the reader's last error with its text.
                // The list returned here holds whatever was added before the throw.
                ea.GetEvent<ErrorLogEvent>().Publish("Inventory exception (HResult: " + ex.HResult + "), " + ex.Message);
                ea.GetEvent<ErrorLogEvent>().Publish("Inventory exception (ErrorCode: " + ex.Errorcode + "), " + ex.Message);
                ea.GetEvent<ErrorLogEvent>().Publish("Inventory Last reader error : (" + nfcDevice.Reader.GetLastError() + ") " + nfcDevice.Reader.GetReaderImpl().GetErrorText(nfcDevice.Reader.GetLastError()));

                return deviceList;
            }
            catch (FEDM.Core.FeException ex)
            {
                ea.GetEvent<ErrorLogEvent>().Publish("Inventory exception (ErrorCode: " + ex.ErrorCode + "), " + ex.Message);
                return deviceList;
            }
        }
    }
    #endregion
}
