/*
 * Reads a list of tag memory blocks one address at a time and stores them in device.IcMemory.
 * Before each read it calls device.Ic.CheckSession(addr, 0). When that returns false, the password
 * number from GetSessionPasswordNumber goes to NfcAuthorization.Authorize, and a failed
 * authorization ends the whole call. Each block is read with its own single-block
 * ReadMultipleBlocks call. The results are collected in a list that reaches SetMemory only after
 * every address has succeeded, so a failure midway leaves IcMemory untouched by this call.
 */
using Microsoft.Win32.SafeHandles;
using Prism.Events;
using System.Collections.Generic;
using System.Security;

namespace mset.NSComInterface.Nfc.Workers
{
    internal static class NfcReadMemory
    {
        /// <summary>
        /// Returns true only when every address in blocks was read with status 0. An empty list
        /// still calls SetMemory with an empty list and returns true. Addresses are read in list
        /// order, and a duplicate address is read and added twice.
        /// </summary>
        public static bool Read(IEventAggregator ea, BaseComDevice iDevice, NSDevice.Device device, List<int> blocks)
        {
            List<NSDevice.NSMemory.Block> regs = new List<NSDevice.NSMemory.Block>();
            uint status = 0;
            // Only a placeholder. Each ReadMultipleBlocks call replaces it through its out
            // parameter, so every Block holds the array from its own read.
            byte[] data = new byte[255];

            bool statusAuthorize = true;

            foreach (int addr in blocks)
            {
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("");
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] read address: " + addr);
                if (!device.Ic.CheckSession(addr, 0))
                {
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] address " + addr + " is lock");
                    int passwordNumber = device.Ic.GetSessionPasswordNumber(addr, 0);
                    // A negative password number skips authorization, and the read is tried
                    // anyway.
                    if (passwordNumber >= 0)
                    {
                        statusAuthorize = NfcAuthorization.Authorize(ea, iDevice, device, passwordNumber);
                        if (statusAuthorize == false)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] address " + addr + " is unlock");
                }

                try
                {
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ReadMultipleBlocks(firstDataBlock:" + (uint)addr + ", noOfDataBlocks:1, blockSize:----)");
                    // Cleared before every read and set again in the catch blocks. After the call
                    // it reflects only the last read attempt, not a flag set during the
                    // authorization just before it.
                    device.NfcException = false;
                    uint blockSize = 0;

                    status = device.Ic.NfcTag.ReadMultipleBlocks((uint)addr, 1, out blockSize, out data);

                    // A nonzero status returns at once, before the status is logged, and the
                    // blocks read so far are dropped.
                    if (status != 0)
                    {
                        return false;
                    }

                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ReadMultipleBlocks status: " + status);
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] out blockSize: " + blockSize);
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] out data: " + NSTools.PrintArrayTool.Print("data", data));
                }
                catch (OBID.FedmException exception)
                {
                    device.NfcException = true;
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ReadMultipleBlocks exception (HResult: " + exception.HResult + "), " + exception.Message);
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ReadMultipleBlocks exception (ErrorCode: " + exception.Errorcode + "), " + exception.Message);

                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Last reader error : (" + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError() + ") " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText(device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError()));
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ISO error code: " + device.Ic.NfcTag.GetLastISOErrorCode() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetLastISOErrorCode()));
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Last error DB address: " + device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress()));
                    return false;
                }
                catch (FEDM.Core.FeException exception)
                {
                    device.NfcException = true;
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ReadMultipleBlocks exception (HResult: " + exception.HResult + "), " + exception.Message);
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ReadMultipleBlocks exception (ErrorCode: " + exception.ErrorCode + "), " + exception.Message);

                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Last reader error : (" + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError() + ") " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText(device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError()));
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ISO error code: " + device.Ic.NfcTag.GetLastISOErrorCode() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetLastISOErrorCode()));
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Last error DB address: " + device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress()));
                    return false;
                }

                // The stored block takes its address from the list, not from anything the tag
                // reports.
                regs.Add(new NSDevice.NSMemory.Block(addr, data));
            }
            device.IcMemory.SetMemory(regs);
            return true;
        }
    }
}
