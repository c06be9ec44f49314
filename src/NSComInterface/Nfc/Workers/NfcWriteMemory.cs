/*
 * Writes blocks held in device.IcMemory back to the tag, one address at a time in list order. For
 * each address the block comes from GetRegister and its length is checked against
 * device.Base.GetMemoryBlockSize(). When device.Ic.CheckSession(addr, 0) returns false,
 * NfcAuthorization.Authorize runs first, and then one WriteMultipleBlocks call writes the block.
 * The first failed authorization, nonzero status or library exception ends the call with false.
 * Blocks written before that point stay on the tag.
 */
using Microsoft.Win32.SafeHandles;
using Prism.Events;
using System.Collections.Generic;
using System.Security;

namespace mset.NSComInterface.Nfc.Workers
{
    internal static class NfcWriteMemory
    {
        /// <summary>
        /// Returns true when no write failed. That includes an empty list and the case where some
        /// or all blocks were skipped for having the wrong size.
        /// </summary>
        public static bool Write(IEventAggregator ea, BaseComDevice iDevice, NSDevice.Device device, List<int> blocks)
        {
            List<NSDevice.NSMemory.Block> regs = new List<NSDevice.NSMemory.Block>();
            uint status = 0;
            byte[] data = null;
            // Every write tells the tag the block size checked below.
            uint blockSize = 0;
            bool statusAuthorize = true;

            foreach (int addr in blocks)
            {
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("");
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] write address: " + addr);

                NSDevice.NSMemory.Block block = device.IcMemory.GetRegister(addr);

                data = block.GetData();

                // A block whose data length differs from the device's block size is logged and
                // skipped, and the skip does not change the result. Example: with a block size of
                // 4, a 3-byte block is not written and the loop goes on to the next address.
                if (data.Length != device.Base.GetMemoryBlockSize())
                {
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("Write block: invalid data size " + data.Length);
                    continue;
                }
                blockSize = (uint)data.Length;

                if (!device.Ic.CheckSession(addr, 0))
                {
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] address " + addr + " is lock");
                    int passwordNumber = device.Ic.GetSessionPasswordNumber(addr, 0);
                    // A negative password number skips authorization, and the write is tried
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
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] " + "WriteMultipleBlocks(firstDataBlock:" + (uint)block.GetAddress() + ", noOfDataBlocks:1, blockSize:" + blockSize + ", data:" + NSTools.PrintArrayTool.Print("data", data) + ")");
                    // The target is the address stored in the block, block.GetAddress(), not addr
                    // from the list.
                    status = device.Ic.NfcTag.WriteMultipleBlocks((uint)block.GetAddress(), 1, blockSize, data);

                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] WriteMultipleBlocks status: " + status);
                    if (status != 0)
                    {
                        // Only a nonzero status raises InvalidWriteCounter. Exceptions set
                        // NfcException instead.
                        device.InvalidWriteCounter++;
                        return false;
                    }

                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] " + "sleep 5 ms");
                }
                catch (OBID.FedmException exception)
                {
                    // NfcException is set here but not cleared anywhere in this method, so a value
                    // of true from an earlier call stays after a successful write.
                    device.NfcException = true;
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] " + "WriteMultipleBlocks exception (code: " + exception.Errorcode + "), " + exception.Message);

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
            }

            return true;
        }
    }
}
