/*
 * Implements the NC10120123V1 driver features on the memory image in the inherited memory field:
 * lot and serial numbers, two-byte authorisation keys and the AOC lock level, the output current
 * set through the PWM1 pulse width, and a CRC with a backup copy at 0x20–0x25. Each accessor finds
 * its block with ContainsAddress and GetRegister, reads or changes bytes using the
 * NC10120123V1Addresses offsets and masks, and writers pass the changed block back through
 * SetMemory. When a block is missing, some methods return 0 or do nothing, while others throw
 * Memory.EXCEPTION_NO_REGISTER_AVAILABLE. Writers do not refresh the checksum, so CRCValid
 * compares against the stored byte until UpdateCrc recomputes it.
 */
using mset.NSDevice.NSAuth;
using mset.NSDevice.NSMemory;
using mset.NSDevice.NSConcrateDevice.NC10120123V1;
using mset.NSEventAggregator;
using mset.NSFeatures;
using mset.NSFeatures.NSAocV1;
using mset.NSFeatures.NSTraceability;
using mset.NSTools;
using System;
using System.Collections.Generic;

namespace mset.NSDevice.NSConcrateDevice.NC10120123V1
{
    internal class NC10120123V1Feature : DeviceFeatures, IAuth, ITraceability, IAocV1
    {
        /// <summary>
        /// Each key is two bytes, read and written as B0 and B1; SetAuthKey ignores arrays of any
        /// other length.
        /// </summary>
        private const int authLength = 2;
        /// <summary>
        /// Level count reported by GetAuthLevelsCount; GetAuthKey and SetAuthKey still accept
        /// levels 1 to 3, and GetFeatureLockLevel returns this count plus one (2) for unknown
        /// features.
        /// </summary>
        private const int authLevels = 1;

        #region AOC Fileds

        /// <summary>
        /// End points of the AOC current range in the unit from GetAOCUnit (mA), set to 100 and 420
        /// in the constructor; the calibration line maps the minimum ticks to iMin and the maximum
        /// ticks to iMax.
        /// </summary>
        private readonly int iMin;
        private readonly int iMax;

        #endregion AOC Fileds

        public NC10120123V1Feature(mset.NSDevice.Device baseDev)
                : base(baseDev)
        {
            //ustawienie parametrów dla konkretnego drivera
            iMin = 100;
            iMax = 420;
        }

        #region ITraceability

        /// <summary>
        /// Decimal text of the lot number, so a missing block 1 gives "0".
        /// </summary>
        public string GetBatchNumber()
        {
            return ReadLOTNumber().ToString();
        }

        public string GetSerialNumber()
        {
            return ReadSerialNumber().ToString();
        }

        /// <summary>
        /// Joins the 28-bit lot number from block 1. The high nibble of byte 0 gives bits 0–3, byte
        /// 1 gives bits 4–11, byte 2 gives bits 12–19 and byte 3 gives bits 20–27. Example: bytes
        /// 0x50, 0x34, 0x12, 0x00 give 0x5 | 0x340 | 0x12000 = 0x12345. Returns 0 when block 1 is
        /// absent, the same result as a stored lot of 0.
        /// </summary>
        public int ReadLOTNumber()
        {
            if (memory.ContainsAddress(NC10120123V1Addresses.LOT_NUMBER_B0_ADDR))
            {
                Block register = memory.GetRegister(NC10120123V1Addresses.LOT_NUMBER_B0_ADDR);

                return ((register.GetByte(0) >> (4))
                        | ((register.GetByte(1) & 0xFF) << 4)
                        | ((register.GetByte(2) & 0xFF) << (12))
                        | (((register.GetByte(3) & 0xFF)) << (20)));
            }
            else
            { return 0; }
        }

        /// <summary>
        /// Inverse of ReadLOTNumber; silently does nothing when block 1 is absent.
        /// </summary>
        public void WriteLOTNumber(int lot)
        {
            if (memory.ContainsAddress(NC10120123V1Addresses.LOT_NUMBER_B0_ADDR))
            {
                Block ajustReg = memory.GetRegister(NC10120123V1Addresses.LOT_NUMBER_B0_ADDR);

                Int32 a = ajustReg.GetByte(NC10120123V1Addresses.LOT_NUMBER_B0_OFFSET);
                // Keeps only the low nibble, which holds serial number bits 16–19, so writing the
                // lot leaves the serial intact.
                a &= NC10120123V1Addresses.SERIAL_NUMBER_B2_MSK;
                // Lot bits 0–3 go into the high nibble of byte 0.
                a |= (lot & 0x0F) << 4;

                ajustReg.SetByte((Byte)(a), 0);
                // The byte casts keep 8 bits from each shift. Example: lot 0x12345 stores 0x34,
                // 0x12 and 0x00 in bytes 1–3 and 0x5 in the high nibble of byte 0; bits above 27
                // are dropped.
                ajustReg.SetByte((Byte)(lot >> 4), 1);
                ajustReg.SetByte((Byte)(lot >> 12), 2);
                ajustReg.SetByte((Byte)(lot >> 20), 3);
                memory.SetMemory(ajustReg);
            }
        }

        /// <summary>
        /// Joins the 20-bit serial from block 2 bytes 2 (bits 0–7) and 3 (bits 8–15) and the low
        /// nibble of block 1 byte 0 (bits 16–19). Example: 0x78, 0x56 and a shared byte 0x53 give
        /// 0x78 | 0x5600 | 0x30000 = 0x35678. Returns 0 if either block is absent.
        /// </summary>
        public int ReadSerialNumber()
        {
            if (memory.ContainsAddress(NC10120123V1Addresses.SERIAL_NUMBER_B2_ADDR) && memory.ContainsAddress(NC10120123V1Addresses.SERIAL_NUMBER_B0_ADDR))
            {
                Block registerBit2 = memory.GetRegister(NC10120123V1Addresses.SERIAL_NUMBER_B2_ADDR);
                Block registerBit01 = memory.GetRegister(NC10120123V1Addresses.SERIAL_NUMBER_B0_ADDR);
                return (((registerBit01.GetByte(NC10120123V1Addresses.SERIAL_NUMBER_B0_OFFSET)) & 0xFF)
                        | (((registerBit01.GetByte(NC10120123V1Addresses.SERIAL_NUMBER_B1_OFFSET)) & 0xFF) << (8))
                        | (((registerBit2.GetByte(NC10120123V1Addresses.SERIAL_NUMBER_B2_OFFSET)) & NC10120123V1Addresses.SERIAL_NUMBER_B2_MSK) << (16)));
            }
            else
            { return 0; }
        }

        /// <summary>
        /// Inverse of ReadSerialNumber; does nothing unless both blocks 1 and 2 are present.
        /// </summary>
        public void WriteSerialNumber(int serial)
        {
            if (memory.ContainsAddress(NC10120123V1Addresses.SERIAL_NUMBER_B2_ADDR) && memory.ContainsAddress(NC10120123V1Addresses.SERIAL_NUMBER_B0_ADDR))
            {
                Block registerBit2 = memory.GetRegister(NC10120123V1Addresses.SERIAL_NUMBER_B2_ADDR);
                Block registerBit01 = memory.GetRegister(NC10120123V1Addresses.SERIAL_NUMBER_B0_ADDR);

                Int32 a = registerBit2.GetByte(NC10120123V1Addresses.SERIAL_NUMBER_B2_OFFSET);
                // Keeps the high nibble, which holds lot bits 0–3, so the lot number is not
                // overwritten.
                a &= NC10120123V1Addresses.LOT_NUMBER_B0_MSK;
                // Serial bits 16–19 go into the low nibble; bits above 19 are dropped.
                a |= (serial >> 16) & 0x0F;
                registerBit2.SetByte((Byte)(a & 0xFF), 0);

                registerBit01.SetByte((Byte)((serial >> 8) & 0xFF), NC10120123V1Addresses.SERIAL_NUMBER_B1_OFFSET);
                registerBit01.SetByte((Byte)((serial) & 0xFF), NC10120123V1Addresses.SERIAL_NUMBER_B0_OFFSET);

                // Both changed blocks are handed back, block 1 first.
                memory.SetMemory(registerBit2);
                memory.SetMemory(registerBit01);
            }
        }

        #endregion ITraceability

        #region IAuth

        public int GetAuthLevelsCount()
        { return authLevels; }

        public int GetKeyLength()
        { return authLength; }

        /// <summary>
        /// Returns true as soon as one key byte is non-zero, and false only when both bytes are
        /// zero. An invalid level throws from GetAuthKey.
        /// </summary>
        public bool IsKeyLevelPresent(int level)
        {
            Byte[] key = GetAuthKey(level);

            foreach (Byte k in key)
            {
                if (k > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the block address and byte offset of both key bytes by level, then reads one byte
        /// from each. Returns { B0, B1 }.
        /// </summary>
        public byte[] GetAuthKey(int level)
        {
            Byte key00 = 0x00;

            Byte key01 = 0x00;

            Int32 keyAddrB0 = NC10120123V1Addresses.AUTH_LEVEL_1_B0_ADDR;
            Int32 keyOffsetB0 = NC10120123V1Addresses.AUTH_LEVEL_1_B0_OFFSET;

            Int32 keyAddrB1 = NC10120123V1Addresses.AUTH_LEVEL_1_B1_ADDR;
            Int32 keyOffsetB1 = NC10120123V1Addresses.AUTH_LEVEL_1_B1_OFFSET;

            // The defaults above are overwritten in every valid case, and any level other than 1–3
            // throws.
            switch (level)
            {
                case 1: keyAddrB0 = NC10120123V1Addresses.AUTH_LEVEL_1_B0_ADDR;
                    keyOffsetB0 = NC10120123V1Addresses.AUTH_LEVEL_1_B0_OFFSET;

                    keyAddrB1 = NC10120123V1Addresses.AUTH_LEVEL_1_B1_ADDR;
                    keyOffsetB1 = NC10120123V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
                    break;

                case 2: keyAddrB0 = NC10120123V1Addresses.AUTH_LEVEL_2_B0_ADDR;
                    keyOffsetB0 = NC10120123V1Addresses.AUTH_LEVEL_2_B0_OFFSET;

                    keyAddrB1 = NC10120123V1Addresses.AUTH_LEVEL_2_B1_ADDR;
                    keyOffsetB1 = NC10120123V1Addresses.AUTH_LEVEL_2_B1_OFFSET;
                    break;

                case 3: keyAddrB0 = NC10120123V1Addresses.AUTH_LEVEL_3_B0_ADDR;
                    keyOffsetB0 = NC10120123V1Addresses.AUTH_LEVEL_3_B0_OFFSET;

                    keyAddrB1 = NC10120123V1Addresses.AUTH_LEVEL_3_B1_ADDR;
                    keyOffsetB1 = NC10120123V1Addresses.AUTH_LEVEL_3_B1_OFFSET;
                    break;

                default: throw new Exception("Nie prawidłowy poziom zabezpieczeń [" + level + "]");
            }

            // A missing block throws rather than returning a zero byte, so callers cannot confuse
            // an absent block with an empty key.
            if (memory.ContainsAddress(keyAddrB0))
            {
                Block keyBlock00 = memory.GetRegister(keyAddrB0);
                key00 = (byte)(keyBlock00.GetByte(keyOffsetB0) & 0xFF);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            if (memory.ContainsAddress(keyAddrB1))
            {
                Block keyBlock01 = memory.GetRegister(keyAddrB1);
                key01 = (byte)(keyBlock01.GetByte(keyOffsetB1) & 0xFF);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            return new byte[] { key00, key01 };
        }

        /// <summary>
        /// Writes a two-byte key for levels 1–3 using the same address selection as GetAuthKey. A
        /// null code array throws on the Length check.
        /// </summary>
        public void SetAuthKey(int level, byte[] code)
        {
            // A key of the wrong length is ignored without an error and nothing is written.
            if (code.Length != authLength)

                return;

            Block keyBlockB0 = null;
            Block keyBlockB1 = null;
            Int32 keyAddrB0 = NC10120123V1Addresses.AUTH_LEVEL_1_B0_ADDR;
            Int32 keyOffsetB0 = NC10120123V1Addresses.AUTH_LEVEL_1_B0_OFFSET;

            Int32 keyAddrB1 = NC10120123V1Addresses.AUTH_LEVEL_1_B1_ADDR;
            Int32 keyOffsetB1 = NC10120123V1Addresses.AUTH_LEVEL_1_B1_OFFSET;

            switch (level)
            {
                case 1: keyAddrB0 = NC10120123V1Addresses.AUTH_LEVEL_1_B0_ADDR;
                    keyOffsetB0 = NC10120123V1Addresses.AUTH_LEVEL_1_B0_OFFSET;

                    keyAddrB1 = NC10120123V1Addresses.AUTH_LEVEL_1_B1_ADDR;
                    keyOffsetB1 = NC10120123V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
                    break;

                case 2: keyAddrB0 = NC10120123V1Addresses.AUTH_LEVEL_2_B0_ADDR;
                    keyOffsetB0 = NC10120123V1Addresses.AUTH_LEVEL_2_B0_OFFSET;

                    keyAddrB1 = NC10120123V1Addresses.AUTH_LEVEL_2_B1_ADDR;
                    keyOffsetB1 = NC10120123V1Addresses.AUTH_LEVEL_2_B1_OFFSET;
                    break;

                case 3: keyAddrB0 = NC10120123V1Addresses.AUTH_LEVEL_3_B0_ADDR;
                    keyOffsetB0 = NC10120123V1Addresses.AUTH_LEVEL_3_B0_OFFSET;

                    keyAddrB1 = NC10120123V1Addresses.AUTH_LEVEL_3_B1_ADDR;
                    keyOffsetB1 = NC10120123V1Addresses.AUTH_LEVEL_3_B1_OFFSET;
                    break;

                default: throw new Exception("Nie prawidłowy poziom zabezpieczeń [" + level + "]");
            }

            // Both blocks are fetched before any byte is set, so a missing block throws before the
            // memory is changed.
            if (memory.ContainsAddress(keyAddrB0))
            {
                keyBlockB0 = memory.GetRegister(keyAddrB0);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            if (memory.ContainsAddress(keyAddrB1))
            {
                keyBlockB1 = memory.GetRegister(keyAddrB1);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            keyBlockB0.SetByte(code[0], keyOffsetB0);
            keyBlockB1.SetByte(code[1], keyOffsetB1);

            memory.SetMemory(keyBlockB0);
            memory.SetMemory(keyBlockB1);
        }

        /// <summary>
        /// For "AocV1" it returns the low two bits of block 3 byte 1; for example, a bit field of
        /// 0x2E gives 0x2E &amp; 0x3 = 2. The name is matched exactly and is case-sensitive.
        /// </summary>
        public int GetFeatureLockLevel(string featureClassName)
        {
            switch (featureClassName)
            {
                case "AocV1":

                    if (memory.ContainsAddress(NC10120123V1Addresses.AOC_AUTH_LEVEL_ADDR))
                    {
                        Block accLockBLock = memory.GetRegister(NC10120123V1Addresses.AOC_AUTH_LEVEL_ADDR);

                        byte bitfield = accLockBLock.GetByte(NC10120123V1Addresses.AOC_AUTH_LEVEL_OFFSET);
                        bitfield &= (byte)NC10120123V1Addresses.AOC_AUTH_LEVEL_MSK;
                        return bitfield;
                    }
                    else
                        throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;

                default:
                    // Unknown features report GetAuthLevelsCount() + 1, which is 2 here.
                    return GetAuthLevelsCount() + 1;
            }
        }

        /// <summary>
        /// Only "AocV1" is stored; any other name is ignored.
        /// </summary>
        public void SetFeatureLockLevel(string featureClassName, int level)
        {
            switch (featureClassName)
            {
                case "AocV1":

                    if (memory.ContainsAddress(NC10120123V1Addresses.AOC_AUTH_LEVEL_ADDR))
                    {
                        Block accLockBLock = memory.GetRegister(NC10120123V1Addresses.AOC_AUTH_LEVEL_ADDR);
                        byte bitfield = accLockBLock.GetByte(NC10120123V1Addresses.AOC_AUTH_LEVEL_OFFSET);

                        // Clears bits 0–1 and keeps the other bit-field bits.
                        bitfield &= (byte)~NC10120123V1Addresses.AOC_AUTH_LEVEL_MSK;
                        // Only the low two bits of level are kept; for example, level 5 is stored
                        // as 1.
                        bitfield |= (byte)((byte)level & NC10120123V1Addresses.AOC_AUTH_LEVEL_MSK);

                        accLockBLock.SetByte(bitfield, NC10120123V1Addresses.AOC_AUTH_LEVEL_OFFSET);
                        memory.SetMemory(accLockBLock);
                    }
                    else
                        throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;

                    break;

                default:
                    break;
            }
        }

        #endregion IAuth

        #region AOCFeatureBase

        /// <summary>
        /// For every level this device reports address, offset and mask as 0.
        /// </summary>
        public void GetAocAuthorizationBitPosition(int level, out int address, out int offset, out int mask)
        {
            address = 0;
            offset = 0;
            mask = 0;
        }

        #endregion AOCFeatureBase

        /// <summary>
        /// True only when blocks 2, 3 and 0xF8 exist, the blocks that GetAOCCurrent and
        /// SetAOCCurrent read.
        /// </summary>
        public bool IsAOCInitialized()
        {
            return memory.ContainsAddress(NC10120123V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR)
                   && memory.ContainsAddress(NC10120123V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR)
                   && memory.ContainsAddress(NC10120123V1Addresses.PWM1_CONTROL_ADDR);
        }

        /// <summary>
        /// Returns true regardless of the PWM1 enable bit.
        /// </summary>
        public bool IsAOCEnable()
        {
            return true;
        }

        /// <summary>
        /// Maps the pulse width onto the straight line through (min ticks, iMin) and (max ticks,
        /// iMax), then mirrors the result as iMax + iMin − x, so a wider pulse reports a lower
        /// current. The result is not clamped, so readings outside the calibration span fall
        /// outside 100–420. A missing block 2 or 3 throws from the calibration reads.
        /// </summary>
        public int GetAOCCurrent()
        {
            int value = this.ReadPwm1PulseW();
            int range = this.ReadCalMaxCurrentTicks() - this.ReadCalMinCurrentTicks();

            // If the maximum ticks are not above the minimum ticks, the slope would be undefined,
            // so the method returns 0.
            if (range > 0)
            {
                double slope = (double)(iMax - iMin) / (double)range;
                double yOffeset = iMax - this.ReadCalMaxCurrentTicks() * slope;

                // Example: min 1000, max 2000 and pulse 1250 give slope 320/1000 = 0.32 and
                // yOffeset 420 − 640 = −220. Then ampers is round(400 − 220) = 180, and the method
                // returns 520 − 180 = 340.
                int ampers = (int)Math.Round(slope * value + yOffeset);
                return iMax + iMin - ampers;
            }
            else
                return 0;
        }

        /// <summary>
        /// Inverse of GetAOCCurrent. It mirrors the request, clamps it to iMin..iMax, converts it
        /// to ticks on the calibration line and writes it as the pulse width.
        /// </summary>
        public void SetAOCCurrent(int value)
        {
            // The value is mirrored before it is clamped. A request of 80 becomes 440 and is
            // clamped to 420, so it is written like a request of 100.
            value = iMax + iMin - value;
            if (value < iMin)
            {
                value = iMin;
            }
            if (value > iMax)
            {
                value = iMax;
            }

            int range = this.ReadCalMaxCurrentTicks() - this.ReadCalMinCurrentTicks();
            if (range > 0)
            {
                double slope = (double)(iMax - iMin) / (double)range;
                double yOffeset = iMax - this.ReadCalMaxCurrentTicks() * slope;

                // Example with min 1000 and max 2000: a request of 340 mirrors to 180, and (180 +
                // 220) / 0.32 = 1250 ticks, which GetAOCCurrent reads back as 340.
                int ampers = (int)Math.Round((value - yOffeset) / slope);
                this.WritePwm1PulseW(ampers);
            }
            // The event is published even when the calibration span is empty and nothing was
            // written.
            Ea.GetEvent<MemoryChangedEvent>().Publish(memory);
        }

        public int GetAOCMinCurrent()
        {
            return iMin;
        }

        public int GetAOCMaxCurrent()
        {
            return iMax;
        }

        public string GetAOCUnit()
        {
            return "mA";
        }

        /// <summary>
        /// Reads the 15-bit pulse width from block 0xF8: byte 2 is the low byte and byte 3 the high
        /// byte, with its enable bit 7 masked off. Example: 0x34 and 0x92 give 0x1234. Returns 0
        /// when the block is absent, while the write throws.
        /// </summary>
        public int ReadPwm1PulseW()
        {
            if (memory.ContainsAddress(NC10120123V1Addresses.PWM1_CONTROL_ADDR))
            {
                Block a = memory.GetRegister(NC10120123V1Addresses.PWM1_CONTROL_ADDR);

                byte ll = a.GetByte(2);
                byte lh = (byte)(a.GetByte(3) & 0x7F);

                int result = (lh << 8 | ll);
                return result;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The parameter iMax is the pulse width in ticks and hides the iMax field inside this
        /// method.
        /// </summary>
        public void WritePwm1PulseW(int iMax)
        {
            if (memory.ContainsAddress(NC10120123V1Addresses.PWM1_CONTROL_ADDR))
            {
                Block a = memory.GetRegister(NC10120123V1Addresses.PWM1_CONTROL_ADDR);

                byte ll = (byte)((iMax) & 0xFF);
                // Keeps 7 high bits and always sets bit 7, the PWM1 enable flag. Example: 0x1234
                // stores 0x34 and 0x92; values above 0x7FFF lose their upper bits.
                byte lh = (byte)((iMax >> 8) & 0x7F | 0x80);

                a.SetByte(ll, 2);
                a.SetByte(lh, 3);

                memory.SetMemory(a);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Unsigned 16-bit value (0–65535) from block 2: byte 1 is the high byte and byte 0 the low
        /// byte. Bytes 2–3 of the same block belong to the serial number.
        /// </summary>
        public int ReadCalMinCurrentTicks()
        {
            if (memory.ContainsAddress(NC10120123V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR))
            {
                Block calBlock = memory.GetRegister(NC10120123V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR);
                // The shift binds tighter than &, so the high byte is shifted first and then
                // masked to bits 8–15.
                int value = ((calBlock.GetByte(NC10120123V1Addresses.CAL_MIN_CURRENT_TICKS_B1_OFFSET) << 8 & 0xFF00) | (calBlock.GetByte(NC10120123V1Addresses.CAL_MIN_CURRENT_TICKS_B0_OFFSET) & 0xFF));

                return value;
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Keeps only the low 16 bits of data and leaves bytes 2–3 of the block untouched.
        /// </summary>
        public void WriteCalMinCurrentTicks(int data)
        {
            if (memory.ContainsAddress(NC10120123V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR))
            {
                Block calBlock = memory.GetRegister(NC10120123V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR);
                calBlock.SetByte((byte)((data >> 8) & 0xFF), NC10120123V1Addresses.CAL_MIN_CURRENT_TICKS_B1_OFFSET);
                calBlock.SetByte((byte)((data & 0xFF)), NC10120123V1Addresses.CAL_MIN_CURRENT_TICKS_B0_OFFSET);
                memory.SetMemory(calBlock);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Unsigned 16-bit value from block 3 bytes 2 (low) and 3 (high); bytes 0 and 1 of this
        /// block are the CRC and the bit field.
        /// </summary>
        public int ReadCalMaxCurrentTicks()
        {
            if (memory.ContainsAddress(NC10120123V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR))
            {
                Block calBlock = memory.GetRegister(NC10120123V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR);
                int value = ((calBlock.GetByte(NC10120123V1Addresses.CAL_MAX_CURRENT_TICKS_B1_OFFSET) << 8 & 0xFF00) | (calBlock.GetByte(NC10120123V1Addresses.CAL_MAX_CURRENT_TICKS_B0_OFFSET) & 0xFF));

                return value;
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Writes only bytes 2–3, so the CRC and bit field in the same block keep their values.
        /// </summary>
        public void WriteCalMaxCurrentTicks(int data)
        {
            if (memory.ContainsAddress(NC10120123V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR))
            {
                Block calBlock = memory.GetRegister(NC10120123V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR);
                calBlock.SetByte((byte)((data >> 8) & 0xFF), NC10120123V1Addresses.CAL_MAX_CURRENT_TICKS_B1_OFFSET);
                calBlock.SetByte((byte)((data) & 0xFF), NC10120123V1Addresses.CAL_MAX_CURRENT_TICKS_B0_OFFSET);
                memory.SetMemory(calBlock);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        #region CRC

        /// <summary>
        /// Computes Crc8 over GetDataForCrc and stores it in block 3 byte 0. WriteCRC does nothing
        /// if block 3 is missing.
        /// </summary>
        public override void UpdateCrc()
        {
            WriteCRC(Crc8.ComputeChecksum(GetDataForCrc()));
        }

        public override Block GetCrcBlock()
        {
            return memory.GetRegister(NC10120123V1Addresses.CRC_ADDR);
        }

        /// <summary>
        /// The order of this list is the order in which bytes are fed to the CRC, so reordering it
        /// changes the checksum.
        /// </summary>
        public override List<int> GetCrcRequiredDataAdresses()
        {
            return new List<int>() { 0, 1, 2, 3, 4, 5, 0xF8 };
        }

        /// <summary>
        /// Concatenates the bytes of every listed block except the CRC byte itself, so the stored
        /// checksum is not part of its own input. With 4-byte blocks this is 7 × 4 − 1 = 27 bytes.
        /// Returns null as soon as one listed block is missing.
        /// </summary>
        public override byte[] GetDataForCrc()
        {
            List<byte> dataForCrc = new List<byte>();
            foreach (int address in GetCrcRequiredDataAdresses())
            {
                // The byte cast keeps every listed address, since the largest is 0xF8.
                byte a = (byte)address;
                if (memory.ContainsAddress(a))
                {
                    Block block = memory.GetRegister(a);
                    for (int byteN = 0; byteN < memory.BlockSize; byteN++)
                    {
                        //sprawdzenie czy adres nalezy do adresu przechowujacego CRC
                        if (a != NC10120123V1Addresses.CRC_ADDR)
                        {
                            dataForCrc.Add(block.GetByte(byteN));
                        }
                        else
                        {
                            //interesuja nas tylko pozostałe bajty w danym bloku
                            if (byteN != NC10120123V1Addresses.CRC_OFFSET)
                                dataForCrc.Add(block.GetByte(byteN));
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            return dataForCrc.ToArray();
        }

        /// <summary>
        /// Same scheme over the backup blocks 0x20–0x25, skipping the backup CRC byte at block 0x23
        /// byte 0: 6 × 4 − 1 = 23 bytes, or null if a block is missing.
        /// </summary>
        public override byte[] GetBackupDataForCrc()
        {
            List<byte> dataForCrc = new List<byte>();
            foreach (int address in GetBackupDataAdresses())
            {
                byte a = (byte)address;
                if (memory.ContainsAddress(a))
                {
                    Block block = memory.GetRegister(a);
                    for (int byteN = 0; byteN < memory.BlockSize; byteN++)
                    {
                        //sprawdzenie czy adres nalezy do adresu przechowujacego CRC
                        if (a != NC10120123V1Addresses.BACKUP_CRC_ADDR)
                        {
                            dataForCrc.Add(block.GetByte(byteN));
                        }
                        else
                        {
                            //interesuja nas tylko pozostałe bajty w danym bloku
                            if (byteN != NC10120123V1Addresses.BACKUP_CRC_OFFSET)
                                dataForCrc.Add(block.GetByte(byteN));
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            return dataForCrc.ToArray();
        }

        /// <summary>
        /// valid only reports that the CRC byte could be read, not that it matches the data.
        /// </summary>
        protected override byte GetCrc(out bool valid, bool backup)
        {
            return ReadCRC(out valid, backup);
        }

        /// <summary>
        /// Checks the primary CRC against the data of blocks 0–5 and 0xF8.
        /// </summary>
        public override bool CRCValid()
        {
            return CRCValid(GetDataForCrc(), false);
        }

        /// <summary>
        /// Returns false when data is null or the selected CRC byte is unavailable; otherwise
        /// CrcChecker compares the stored byte with data.
        /// </summary>
        public override bool CRCValid(byte[] data, bool backup)
        {
            if (data == null)
            {
                return false;
            }

            bool crcPresent;
            // This first read is made only to learn whether the CRC byte is present; its value is
            // read again below.
            GetCrc(out crcPresent, backup);

            if ((data == null) || (!crcPresent))
            {
                return false;
            }

            return CrcChecker.CheckCrc(GetCrc(out crcPresent, backup), data);
        }

        /// <summary>
        /// The primary CRC lives at block 3, byte 0.
        /// </summary>
        public override void GetCRCLocalization(out int blockAddres, out int bytePosition)
        {
            blockAddres = NC10120123V1Addresses.CRC_ADDR;
            bytePosition = NC10120123V1Addresses.CRC_OFFSET;
        }

        /// <summary>
        /// Reads the primary CRC at block 3 byte 0 or the backup CRC at block 0x23 byte 0. valid is
        /// true when the block exists, and both missing cases return 0 with valid set to false.
        /// </summary>
        internal byte ReadCRC(out bool valid, bool backup)
        {
            if (backup)
            {
                if (!this.HasBackup())
                {
                    valid = false;
                    return 0;
                }
                else if (memory.ContainsAddress(NC10120123V1Addresses.BACKUP_CRC_ADDR))
                {
                    valid = true;
                    return memory.GetRegister(NC10120123V1Addresses.BACKUP_CRC_ADDR).GetByte(NC10120123V1Addresses.BACKUP_CRC_OFFSET);
                }
                else
                {
                    valid = false;
                    return 0;
                }
            }
            else
            {
                if (memory.ContainsAddress(NC10120123V1Addresses.CRC_ADDR))
                {
                    valid = true;
                    return memory.GetRegister(NC10120123V1Addresses.CRC_ADDR).GetByte(NC10120123V1Addresses.CRC_OFFSET);
                }
                else
                {
                    valid = false;
                    return 0;
                }
            }
        }

        /// <summary>
        /// Replaces only byte 0 of block 3; if that block is absent, nothing is written and no
        /// error is raised.
        /// </summary>
        internal void WriteCRC(byte crc)
        {
            if (memory.ContainsAddress(NC10120123V1Addresses.CRC_ADDR))
            {
                Block block = memory.GetRegister(NC10120123V1Addresses.CRC_ADDR);
                block.SetByte(crc, NC10120123V1Addresses.CRC_OFFSET);
                memory.SetMemory(block);
            }
        }

        #endregion CRC

        /// <summary>
        /// Loads a fixed memory image: primary blocks 0–5, backup blocks 32–37 (0x20–0x25) with the
        /// same bytes as blocks 0–5, and block 248 (0xF8, PWM1).
        /// </summary>
        public override void FillVirtualDevice()
        {
            memory.SetMemory(new Block(248, 0x40, 0x06, 0x65, 0x85));
            memory.SetMemory(new Block(37, 0x00, 0x00, 0x00, 0x00));
            memory.SetMemory(new Block(36, 0x00, 0x00, 0x00, 0x00));
            memory.SetMemory(new Block(35, 0x00, 0x00, 0x5A, 0x05));
            memory.SetMemory(new Block(34, 0x46, 0x02, 0x00, 0x00));
            memory.SetMemory(new Block(33, 0x00, 0x00, 0x00, 0x00));
            memory.SetMemory(new Block(32, 0x61, 0x77, 0x4D, 0x13));

            memory.SetMemory(new Block(5, 0x00, 0x00, 0x00, 0x00));
            memory.SetMemory(new Block(4, 0x00, 0x00, 0x00, 0x00));
            memory.SetMemory(new Block(3, 0x00, 0x00, 0x5A, 0x05));
            memory.SetMemory(new Block(2, 0x46, 0x02, 0x00, 0x00));
            memory.SetMemory(new Block(1, 0x00, 0x00, 0x00, 0x00));
            memory.SetMemory(new Block(0, 0x61, 0x77, 0x4D, 0x13));

            // Only the primary CRC byte (block 3 byte 0) is recomputed; the backup CRC byte in
            // block 35 keeps the value written above.
            UpdateCrc();

            // Publishes the event with null rather than the memory object.
            Ea.GetEvent<MemoryChangedEvent>().Publish(null);
        }

        /// <summary>
        /// Decides by interface name: IAuth and IAocV1 can be locked, ITraceability and any other
        /// name cannot.
        /// </summary>
        public override bool IsFeatureProtectable(FeatureBase feature)
        {
            switch (feature.InterfaceName)
            {
                case "IAuth":
                    return true;

                case "ITraceability":
                    return false;

                case "IAocV1":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Lists the blocks a feature needs to read. IAuth needs blocks 3 (lock bits), 4 and 5
        /// (keys), ITraceability needs blocks 1 and 2, and IAocV1 needs calibration blocks 2 and 3
        /// plus 0xF8.
        /// </summary>
        public override List<int> GetReadRequiredFeatureDataAdresses(FeatureBase feature)
        {
            switch (feature.InterfaceName)
            {
                case "IAuth":
                    return new List<int>() { NC10120123V1Addresses.BIT_FIELD_ADDR, NC10120123V1Addresses.AUTH_LEVEL_1_B0_ADDR, NC10120123V1Addresses.AUTH_LEVEL_3_B0_ADDR };

                case "ITraceability":
                    return new List<int>() { NC10120123V1Addresses.LOT_NUMBER_B0_ADDR, NC10120123V1Addresses.SERIAL_NUMBER_B0_ADDR };

                case "IAocV1":
                    return new List<int>() { NC10120123V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR, NC10120123V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR, NC10120123V1Addresses.PWM1_CONTROL_ADDR };

                default:
                    return new List<int>();
            }
        }

        public override List<int> GetWriteRequiredFeatureDataAdresses(FeatureBase feature)
        {
            switch (feature.InterfaceName)
            {
                case "IAuth":
                    return new List<int>() { NC10120123V1Addresses.BIT_FIELD_ADDR, NC10120123V1Addresses.AUTH_LEVEL_1_B0_ADDR, NC10120123V1Addresses.AUTH_LEVEL_3_B0_ADDR };

                case "ITraceability":
                    return new List<int>() { NC10120123V1Addresses.LOT_NUMBER_B0_ADDR, NC10120123V1Addresses.SERIAL_NUMBER_B0_ADDR };

                case "IAocV1":
                    // The AOC feature writes only the pulse width in block 0xF8; the calibration
                    // blocks are only read.
                    return new List<int>() { NC10120123V1Addresses.PWM1_CONTROL_ADDR };

                default:
                    return new List<int>();
            }
        }

        /// <summary>
        /// Always true, so ReadCRC with backup set goes on to check for block 0x23.
        /// </summary>
        public override bool HasBackup()
        { return true; }

        /// <summary>
        /// The primary blocks 0–5 shifted by BACKUP_OFFSET; this order is the byte order that
        /// GetBackupDataForCrc feeds to the CRC.
        /// </summary>
        public override List<int> GetBackupDataAdresses()
        {
            // 20 21 22 23 24 25
            return new List<int>() { 0x20, 0x21, 0x22, 0x23, 0x24, 0x25 };
        }

        /// <summary>
        /// Copying proceeds only when the backup CRC block is present and matches the backup data.
        /// Only blocks 3–5 are restored from 0x23–0x25; blocks 0–2 are left as they are.
        /// </summary>
        public override bool RestoreFromBackup()
        {
            bool valid;
            // valid only says that block 0x23 exists; crcCheck compares its CRC byte with the
            // backup data, and both must hold before anything is copied.
            bool crcCheck = CrcChecker.CheckCrc(this.GetCrc(out valid, true), this.GetBackupDataForCrc());

            if (valid && crcCheck)
            {
                // Each tuple is (backup source block, primary destination block).
                List<Tuple<int, int>> registersToCopy = new List<Tuple<int, int>>()
                {
                    new Tuple<int, int>(0x23,0x03),
                    new Tuple<int, int>(0x24,0x04),
                    new Tuple<int, int>(0x25,0x05)
                };

                foreach (Tuple<int, int> copy in registersToCopy)
                {
                    // A missing source block is skipped, and the method still returns true.
                    if (memory.ContainsAddress(copy.Item1))
                    {
                        memory.SetBlocksData(copy.Item2, memory.GetRegister(copy.Item1).GetData());
                    }
                }
                return true;
            }
            else
                return false;
        }
    }
}
