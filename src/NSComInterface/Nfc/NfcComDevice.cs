/*
 * Wraps one FEDM ReaderModule as a communication device. Assigning Reader copies the reader's
 * device ID and name into the base fields and picks a product image by that name. The same exact
 * name decides CanMultipleProgramm, where only "ID ISC.LR1002" returns true. IsConnected probes
 * the reader with RfReset. HFOff loads a fixed parameter block and sends protocol 0x6A through the
 * reader implementation.
 */
using System;

using System.Windows;

using mset.NSComInterface.Model;

using Prism.Events;

using mset.NSEventAggregator;


using FEDM.Core.Utility;

namespace mset.NSComInterface.Nfc
{
    internal class NfcComDevice : BaseComDevice
    {
        private  FEDM.Core.ReaderModule reader;
        /// <summary>
        /// The setter is where Id and Name get their values. Assigning null resets only the image,
        /// so the previous reader's Id and Name stay on the object.
        /// </summary>
        public FEDM.Core.ReaderModule Reader
        {
            get 
            {
                return reader;
            }
            set 
            {
                reader = value;
                if (reader != null)
                {
                    Id = reader.IInfo.GetReaderInfo().GetDeviceID().ToString();
                    Name = reader.IInfo.GetReaderName();
                    // The firmware version is never read from the reader, so it is always "?".
                    FirmwareVersion = "?";

                    // Names must match exactly. Any other name, or a different spelling, gets the
                    // unknown-device image.
                    switch (Name)
                    {
                        case "ID ISC.MR102":
                            DisplayedImagePath = "pack://application:,,,/Resources/ID-ISC-MR102.png";
                            break;
                        case "ID ISC.PRH101-U":
                            DisplayedImagePath = "pack://application:,,,/Resources/ID-ISC-PRH101-USB.png";
                            break;
                        case "ID CPR30.xx":
                            DisplayedImagePath = "pack://application:,,,/Resources/ID-CPR30.xx.png";
                            break;
                        case "ID ISC.LR1002":
                            DisplayedImagePath = "pack://application:,,,/Resources/ID-ISC-LR1002.png";
                            break;
                        default:
                            DisplayedImagePath = "pack://application:,,,/Resources/unknown.png";
                            break;
                    }
                }
                else
                {
                    DisplayedImagePath = "pack://application:,,,/Resources/unknown.png";
                }
            }
        }

        /// <summary>
        /// A null reader, or a name not listed here, returns false.
        /// </summary>
        public override bool CanMultipleProgramm()
        {
            if (reader == null)
            {
                return false;
            }

            switch (Name)
            {
                case "ID ISC.MR102":
                    return false;
                case "ID ISC.PRH101-U":
                    return false;
                case "ID CPR30.xx":
                    return false;
                case "ID ISC.LR1002":
                    return true;
            }

            return false;
        }

        public override bool IsConnected()
        {
            if (reader == null)
            {
                return false;
            }

            // Any exception raised by RfReset counts as not connected, so this never throws.
            try
            {
                reader.RfReset();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Requires Reader to be set. An exception from SetData passes through unchanged, but a
        /// failure in SendProtocol is replaced by a plain Exception with the message "ResetHF", and
        /// the original exception is not kept.
        /// </summary>
        public void HFOff()
        {
            byte inParams = 0;

            reader.GetReaderImpl().SetData("03 10 01 01 01 00 00", inParams);

            try
            {
                reader.GetReaderImpl().SendProtocol(0x6A);
            }
            catch
            {
                throw new Exception("ResetHF");
            }
        }
    }
}
