/*
 * Sends protocol 0x69 to the reader and then blocks the calling thread for 500 ms, returning true
 * if the send raised no exception. Each of the three library exception types caught here becomes
 * false, but only FedmException gets log entries. A null reader throws instead of returning false.
 */
using Microsoft.Win32.SafeHandles;
using Prism.Events;
using System;
using System.Security;
using System.Threading;

namespace mset.NSComInterface.Nfc.Workers
{
    internal static class NfcResetHF
    {
        public static bool ResetHF(IEventAggregator ea, OBID.FedmIscReader reader)
        {
            if (reader != null)
            {
                try
                {
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("Reset HF: SendProtocol(0x69)");
                    reader.SendProtocol(0x69);
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("Sleep 1000 ms");
                    // Because of this pause, every successful call takes at least half a second.
                    Thread.Sleep(500);
                    return true;
                }
                catch (OBID.FedmException exception)
                {
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("SendProtocol exception (HResult: " + exception.HResult + "), " + exception.Message);
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("SendProtocol exception (ErrorCode: " + exception.Errorcode + "), " + exception.Message);
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("SendProtocol Last reader error : (" + reader.GetLastError() + ") " + reader.GetErrorText(reader.GetLastError()));
                    return false;
                }
                catch (OBID.FePortDriverException)
                {
                    // Port driver and core library failures return false without any log entry.
                    return false;
                }
                catch (FEDM.Core.FeException)
                {
                    return false;
                }
            }
            else
            {
                // A missing reader is treated as a caller error and thrown, not reported as false.
                throw new Exception("ResetHF");
            }
        }
    }
}
