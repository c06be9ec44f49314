/*
 * Unlocks protected areas of an NFC tag before a read or write. Authorize picks a routine by the
 * chip name in device.Ic.Name, and both routines make the password from the tag's IDD through
 * PasswordGenerator.Generate. For NLM0010/NLM0011 the password is written as the data of one
 * memory block, and each of password numbers 0 and 1 has its own fixed block. For ST25DV02KW1/2 it
 * is sent in a custom ISO 15693 request, built byte by byte and issued through the reader's
 * transparent-command call. Only when the tag accepts does device.Ic.OpenSession get the password
 * number, and every log entry masks the password.
 */
using mset.NSMemoryIc;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace mset.NSComInterface.Nfc.Workers
{
    /// <summary>
    /// Holds no state: each call works only on the device and event aggregator it is given.
    /// </summary>
    internal static class NfcAuthorization
    {
        /// <summary>
        /// Returns whether the caller may go on to use the tag. Chip names not listed below reach
        /// the default branch and return true with nothing sent, so a new chip that needs a
        /// password only gets one if it is given its own case here.
        /// </summary>
        public static bool Authorize(IEventAggregator ea, BaseComDevice iDevice, NSDevice.Device device, int passwordNumber)
        {
            ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] authorize, passwordNumber: " + passwordNumber);
            switch (device.Ic.Name)
            {
                case "NLM0010":
                case "NLM0011":
                    return AuthorizeNLM00xx(ea, iDevice, device, passwordNumber);
                case "ST25DV02KW1":
                case "ST25DV02KW2":
                    return AuthorizeST25DV02KWx(ea, iDevice, device, passwordNumber);
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Sends the password as the data of a single block. Number 0 writes block 0x0C, number 1
        /// writes block 0x03, and any other number logs an error and returns false. A nonzero
        /// status or an FeException returns false with no session opened. Other exception types are
        /// not caught here and reach the caller.
        /// </summary>
        public static bool AuthorizeNLM00xx(IEventAggregator ea, BaseComDevice iDevice, NSDevice.Device device, int passwordNumber)
        {
            byte[] password = PasswordGenerator.Generate(device.Ic.NfcTag.GetIDD());

            // The block size from the device's memory description decides how many password bytes
            // are sent. Example: with a block size of 4 and an 8-byte generated password, bytes4
            // gets password[0..3] and the other four bytes are not used.
            uint blockSize = (uint)device.IcMemory.BlockSize;
            byte[] bytes4 = new byte[blockSize];

            // A password shorter than one block cannot fill it. This throws a plain Exception,
            // which Read and Write do not catch, so it leaves them as well.
            if (password.Length < bytes4.Length)
            {
                throw new Exception("!!! Generated password has invalid length");
            }

            for (int i = 0; i < bytes4.Length; i++)
            {
                bytes4[i] = password[i];
            }

            if (bytes4.Length != blockSize)
            {
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("!!! Set AREAxPassword: bytes4.Length != blockSize");
                return false;
            }

            // Logged in place of the real data so the password bytes never reach the log.
            string paramString = "********";

            switch (passwordNumber)
            {
                case 0:
                    try
                    {
                        ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] WriteMultipleBlocks(firstDataBlock:0x0C, noOfDataBlocks:1, blockSize:" + blockSize + ", data:[" + paramString + "])");
                        uint status = device.Ic.NfcTag.WriteMultipleBlocks(0x0C, 1, blockSize, bytes4);
                        ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] WriteMultipleBlocks status: " + status);
                        // A nonzero status adds reader diagnostics and leaves the session closed.
                        if (status != 0)
                        {
                            ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Last reader error : (" + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError() + ") " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText(device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError()));
                            ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ISO error code: " + device.Ic.NfcTag.GetLastISOErrorCode() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetLastISOErrorCode()));
                            ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Last error DB address: " + device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress()));
                            return false;
                        }

                        // The session is opened only after the tag has returned status 0 for the
                        // password write.
                        device.Ic.OpenSession(0);
                        return true;
                    }
                    catch (FEDM.Core.FeException exception)
                    {
                        ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Start session 0x0C exception (code: " + exception.StatusCode + "), " + exception.Message);

                        ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Last reader error : (" + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError() + ") " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText(device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError()));
                        ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ISO error code: " + device.Ic.NfcTag.GetLastISOErrorCode() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetLastISOErrorCode()));
                        ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Last error DB address: " + device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress()));
                        return false;
                    }
                case 1:
                    try
                    {
                        ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] WriteMultipleBlocks(firstDataBlock:0x03, noOfDataBlocks:1, blockSize:" + blockSize + ", data:[" + paramString + "])");
                        uint status = device.Ic.NfcTag.WriteMultipleBlocks(0x03, 1, blockSize, bytes4);
                        ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] WriteMultipleBlocks status: " + status);
                        // A nonzero status leaves the session closed.
                        if (status != 0)
                        {
                            return false;
                        }
                        device.Ic.OpenSession(1);
                        return true;
                    }
                    catch (FEDM.Core.FeException exception)
                    {
                        ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Start session 0x03 exception (code: " + exception.StatusCode + "), " + exception.Message);

                        ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Last reader error : (" + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError() + ") " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText(device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError()));
                        ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ISO error code: " + device.Ic.NfcTag.GetLastISOErrorCode() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetLastISOErrorCode()));
                        ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Last error DB address: " + device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress()));
                        return false;
                    }
                default:
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("!!!!!!!!!!!! Invalid passwordNumber");
                    return false;
            }
        }

        /// <summary>
        /// Password numbers 0 to 3 are sent as the same byte value in the request. Any other number
        /// sends nothing and returns false. Library exceptions from the command are caught in
        /// ST25DV02KWxPresentPassword and come back here as false.
        /// </summary>
        public static bool AuthorizeST25DV02KWx(IEventAggregator ea, BaseComDevice iDevice, NSDevice.Device device, int passwordNumber)
        {
            byte[] password = PasswordGenerator.Generate(device.Ic.NfcTag.GetIDD());
            bool presented = false;

            switch (passwordNumber)
            {
                case 0:
                    presented = ST25DV02KWxPresentPassword(ea, iDevice, device, 0x00, password);
                    break;
                case 1:
                    presented = ST25DV02KWxPresentPassword(ea, iDevice, device, 0x01, password);
                    break;
                case 2:
                    presented = ST25DV02KWxPresentPassword(ea, iDevice, device, 0x02, password);
                    break;
                case 3:
                    presented = ST25DV02KWxPresentPassword(ea, iDevice, device, 0x03, password);
                    break;
                // For other numbers nothing is sent and no session opens.
                default:
                    break;
            }

            // The session opens only when the tag accepted the password.
            if (presented)
            {
                device.Ic.OpenSession(passwordNumber);
            }
            return presented;
        }

        /// <summary>
        /// Builds and sends the present-password request. Returns whether the tag accepted it: a
        /// zero status and a response whose flags byte has no ISO 15693 error flag (0x01).
        /// Failures are logged, and device.NfcException marks exceptions.
        /// </summary>
        private static bool ST25DV02KWxPresentPassword(IEventAggregator ea, BaseComDevice iDevice, NSDevice.Device device, int passwordNumber, byte[] pass)
        {
            byte cmd = 0xB3;
            byte mode = 0x01;

            byte flag = 0x22;
            byte customCmdCode = 0x02;

            List<byte> reqData = new List<byte>();
            string txt = "";
            string txt2 = "";

            // Expected response length in bytes. The library call takes it in bits, so 3 becomes
            // 24 below.
            uint resDatalength = 3;

            byte byte0 = 0x00;
            byte byte1 = 0x00;
            byte byte2 = 0x00;
            byte byte3 = 0x00;
            // The password is used only if it has exactly four bytes. When it is null or any other
            // length, each byte falls back to 0xFF and the request is still sent with that value.
            if (pass != null && pass.Length == 4)
            {
                byte0 = pass[0];
                byte1 = pass[1];
                byte2 = pass[2];
                byte3 = pass[3];
            }
            else
            {
                byte0 = 0xFF;
                byte1 = 0xFF;
                byte2 = 0xFF;
                byte3 = 0xFF;
            }

            // Request layout: flags byte, command byte, custom command code, the tag IDD, the
            // password number, then the four password bytes. With an 8-byte IDD the request is 3 +
            // 8 + 1 + 4 = 16 bytes.
            reqData.Clear();
            reqData.Add(flag);
            reqData.Add(cmd);
            reqData.Add(customCmdCode);

            // GetIDD returns hex text, and it is turned into bytes so it can go into the request.
            byte[] idd1 = OBID.FeHexConvert.HexStringToByteArray(device.Ic.NfcTag.GetIDD());

            // The IDD bytes are added in reverse order of the hex string. For hex "0102A0" the
            // request gets 0xA0, 0x02, 0x01.
            for (int j = (idd1.Length - 1); j >= 0; j--) // <- revert
            {
                reqData.Add(idd1[j]);
            }

            reqData.Add((byte)passwordNumber);
            reqData.Add(byte0);
            reqData.Add(byte1);
            reqData.Add(byte2);
            reqData.Add(byte3);

            // For the console and log, the last four bytes (the password) are cut off and replaced
            // by eight asterisks, which is the hex width of four bytes.
            txt = OBID.FeHexConvert.ByteArrayToHexString(reqData.GetRange(0, reqData.Count - 4).ToArray()) + "********";
            Console.WriteLine("Request data: " + txt);

            int status = 0;

            try
            {
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] TransparentCommand(mode:" + mode + ", rspBitLen:" + resDatalength * 8 + ", cmdRspDelay:0x0000, eofPulseDelay:0x846A, multiGrids:0x00, reqData:[" + txt + "], rspData:)");

                // NfcTag must be a TH_ISO15693 tag handler. Otherwise the cast throws
                // InvalidCastException, which neither catch block below handles.
                status = ((FEDM.Core.TagHandler.TH_ISO15693)device.Ic.NfcTag).TransparentCommand(mode, resDatalength * 8, 0x0000, 0x846A, 0x00, reqData.ToArray(), out byte[] rspData);

                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] TransparentCommand status: " + status);

                if (rspData != null)
                {
                    txt2 = OBID.FeHexConvert.ByteArrayToHexString(rspData);
                    ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] TransparentCommand rspData: [" + txt2 + "]");
                }
                // The tag has accepted only if four things hold: status is 0, the response is not
                // null, it is not empty, and the low bit of its first byte is clear. Example: a
                // response starting 0x00 passes, while one starting 0x01 fails even with status 0.
                return status == 0 && rspData != null && rspData.Length > 0 && (rspData[0] & 0x01) == 0;
            }
            catch (OBID.FedmException exception)
            {
                // Both caught exception types set device.NfcException, write their diagnostics and
                // then fall through to the final false.
                device.NfcException = true;
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] TransparentCommand exception (code: " + exception.HResult + "), " + exception.Message);
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] TransparentCommand exception (HResult: " + exception.HResult + "), " + exception.Message);
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] TransparentCommand exception (ErrorCode: " + exception.Errorcode + "), " + exception.Message);

                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] TransparentCommand Last reader error : (" + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError() + ") " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText(device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError()));
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] TransparentCommand ISO error code: " + device.Ic.NfcTag.GetLastISOErrorCode() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetLastISOErrorCode()));
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] TransparentCommand Last error DB address: " + device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress()));
            }
            catch (FEDM.Core.FeException exception)
            {
                device.NfcException = true;
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ReadMultipleBlocks exception (HResult: " + exception.HResult + "), " + exception.Message);
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ReadMultipleBlocks exception (ErrorCode: " + exception.ErrorCode + "), " + exception.Message);

                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Last reader error : (" + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError() + ") " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText(device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetLastError()));
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] ISO error code: " + device.Ic.NfcTag.GetLastISOErrorCode() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetLastISOErrorCode()));
                ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("[" + device.Uuid + "] Last error DB address: " + device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress() + ", " + device.Ic.NfcTag.GetTagHandlerImpl().GetReader().GetErrorText((int)device.Ic.NfcTag.GetTagHandlerImpl().GetLastErrorDBAddress()));
            }
            // Reached only after one of the catch blocks has run.
            return false;
        }
    }
}
