using System;
using System.Linq;

namespace mset.NSComInterface.Nfc
{
    class NfcErrors
    {    
        /// <summary>
        /// A stateless lookup. The messages contain \n so they display as several lines. Any value
        /// without a case, such as 0x0006, returns "Unknown error".
        /// </summary>
        public static string StatusString ( UInt32 status )
        {
            switch ( status )
            {
                case 0x0001:
                    return "No Transponder:\n- No Transponder is located within the detection range of the Reader.\n- The Transponder in the detection range has been switched to mute.\n- The communication between Reader and Transponder has been interfered and the Reader is not able to read the Transponder anymore.";

                case 0x0002:
                    return "Data False:\n- CRC16 data error on received data.";

                case 0x0003:
                    return "Write-Error:\nNegative plausibility check of the written data:\n- Attempt to write on a read-only storing - area.\n- Too much distance between Transponder and Reader antenna.\n- Attempt to write in a noise area.";

                case 0x0004:
                    return "Address-Error:\nThe required data are outside of the logical or physical Transponder - address area:\n- The address is beyond the max.address space of the Transponder.\n- The address is beyond the configured address space of the Transponder.";

                case 0x0005:
                    return "Wrong Transponder-type:\nThis command is not applicable at the Transponder:\n- Attempt to write on or read from a Transponder.\n- A special command is not applicable to the Transponder.";

                case 0x0010:
                    return "EEPROM-failure:\n- The EEPROM of the Reader is not able to be written on.\n- Before writing onto the EEPROM a faulty checksum of parameters has been detected.";

                case 0x0011:
                    return "Parameter-Range-Error:\n- The value range of the parameters was exceeded.";

                case 0x0080:
                    return "Unknown Command:\n- The Reader does not support the selected function.";

                case 0x0081:
                    return "Length-Error:\n- Protocol is too short or too long";

                case 0x0082:
                    return "Command not available";

                case 0x0083:
                    // The three literals are joined into one message, so the text runs on without
                    // extra line breaks between the parts.
                    return "RF communication error:\nThis error indicates that there is an error in communication between " +
                                    "the Transponder and the Reader.Reason for this can be:\n- The collision handling algorithm was not continued until no collision is " +
                                    "detected, " + 
                                    "reasons for the break: -TR - RESPOSE - TIME in CFG1: Interface is to short";

                case 0x0094:
                    return "More Data:\n- There are more Transponder data sets requested than the response protocol can transfer at once.";

                // This status returns only the category label, with no detail code.
                case 0x0095:
                    return "ISO 15693 Error";

                // Also catches 0, which has no case of its own, so 0 yields "Unknown error".
                default:
                    return "Unknown error";
            }
        }

        /// <summary>
        /// Maps transponder error codes laid out as in ISO 15693. The custom range is tested first
        /// and includes both ends, so 0xA0, 0xB3 and 0xDF all return the custom text. Codes with no
        /// case, such as 0x04, 0x15 or 0xE0, return the reserved text. Both 0x0F here and the
        /// StatusString default produce "Unknown error", so the text alone does not show which
        /// method produced it.
        /// </summary>
        public static string ISOErrorString(UInt32 code)
        {
            if ( code >= 0xA0 && code <= 0xDF )
            {
                return "Custom command error codes";
            }
            else
            {
                switch (code)
                {
                    case 0x01:
                        return "The command is not supported, i.e.the request code is not recognized";

                    case 0x02:
                        return "The command is not recognized, for example: a format error occurred";

                    case 0x03:
                        return "The option is not supported";

                    case 0x0F:
                        return "Unknown error";

                    case 0x10:
                        return "The specified block is not available (doesn‟t exist)";

                    case 0x11:
                        return "The specified block is already locked and thus cannot be locked again";

                    case 0x12:
                        return "The specified block is locked and its content cannot be changed";

                    case 0x13:
                        return "The specified block was not successfully programmed";

                    case 0x14:
                        return "The specified block was not successfully locked";

                    default:
                        return "reserved for future use";
                }
            }
        }
    }
}
