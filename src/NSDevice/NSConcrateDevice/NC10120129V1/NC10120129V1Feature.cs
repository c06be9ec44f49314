/*
 * Reads and writes this chip's features as bit fields inside the device memory's blocks: lot and
 * serial numbers, a two-byte auth key, per-feature lock levels, the AOC current, the on/off count,
 * operating and total time, and a CRC. Accessors test memory.ContainsAddress, fetch a Block with
 * GetRegister, change bytes and hand the block back with SetMemory. Where a byte or block holds
 * two fields, masks keep the other field's bits. Depending on the method, a missing register gives
 * 0, a skipped write, or Memory.EXCEPTION_NO_REGISTER_AVAILABLE. Setters leave the CRC alone, so
 * UpdateCrc has to run after covered blocks change for CRCValid to agree with memory.
 */
using System;
using System.Collections.Generic;
using mset.NSDevice.NSMemory;
using mset.NSEventAggregator;
using mset.NSFeatures;
using mset.NSTools;

namespace mset.NSDevice.NSConcrateDevice.NC10120129V1
{
    /// <summary>
    /// Class for features of NC10120129V1 chip
    /// </summary>
    class NC10120129V1Feature : DeviceFeatures, NSAuth.IAuth, NSFeatures.NSTraceability.ITraceability, NSFeatures.NSAocV1.IAocV1
    {
        /// <summary>
        /// Key length in bytes reported by GetKeyLength; it matches the two-byte arrays GetAuthKey
        /// returns and the length SetAuthKey requires.
        /// </summary>
        private const int authLength = 2;
        /// <summary>
        /// Level count reported by GetAuthLevelsCount; SetAuthKey also uses it as the highest level
        /// it writes, so only level 1 can be set.
        /// </summary>
        private const int authLevels = 1;


        /// <summary>
        /// Lower end, in mA, of the AOC range: the calibrated minimum tick count maps to this
        /// value, and SetAOCCurrent raises smaller requests to it.
        /// </summary>
        private readonly int iMin = 400;
        /// <summary>
        /// Upper end, in mA, of the AOC range: the calibrated maximum tick count maps here, and
        /// SetAOCCurrent lowers larger requests to it.
        /// </summary>
        private readonly int iMax = 1050;
        /// <summary>
        /// Constructor of NC10120129V1 features class
        /// </summary>
        /// <param name="baseDev">Feature's device</param>
        public NC10120129V1Feature(Device baseDev) : base(baseDev){}

        
        /// <summary>
        /// Decimal text of the lot number, or "0" when the lot register is missing.
        /// </summary>
        public string GetBatchNumber()
        {
            return ReadLOTNumber().ToString();
        }

        /// <summary>
        /// Decimal text of the serial number, or "0" when either serial register is missing.
        /// </summary>
        public string GetSerialNumber()
        {
            return ReadSerialNumber().ToString();
        }

        /// <summary>
        /// Read module's lot number
        /// </summary>
        /// <returns>Reaad lot number</returns>
        public int ReadLOTNumber()
        {
            // A missing register reads as 0, which cannot be told apart from a stored lot of 0.
            if (memory.ContainsAddress(NC10120129V1Addresses.LOT_NUMBER_B0_ADDR))
            {
                Block reg = memory.GetRegister(NC10120129V1Addresses.LOT_NUMBER_B0_ADDR);

                // The lot is 28 bits: the upper nibble of byte 0 gives bits 0-3, and bytes 1, 2
                // and 3 give bits 4-11, 12-19 and 20-27. For bytes {0x50, 0x01, 0x00, 0x00} the
                // result is 5 | (1 << 4) = 21.
                return ((reg.GetByte(0) >> 4) |
                        ((reg.GetByte(1) & 0xFF) << 4) |
                        ((reg.GetByte(2) & 0xFF) << 12) |
                        ((reg.GetByte(3) & 0xFF) << 20));
            }

            return 0;
        }
        /// <summary>
        /// Write module's batch number
        /// </summary>
        /// <param name="lot">New lot number to write</param>
        public void WriteLOTNumber(int lot)
        {
            // When the lot register is absent nothing is written and no error is raised.
            if (memory.ContainsAddress(NC10120129V1Addresses.LOT_NUMBER_B0_ADDR))
            {
                Block reg = memory.GetRegister(NC10120129V1Addresses.LOT_NUMBER_B0_ADDR);

                // Byte 0 is shared with other bits. Those kept by SERIAL_NUMBER_B2_MSK survive,
                // and the lot's low four bits go into the upper nibble. Bits of lot above 27 are
                // lost in the byte casts.
                int preB0 = reg.GetByte(NC10120129V1Addresses.LOT_NUMBER_B0_OFFSET);
                preB0 &= NC10120129V1Addresses.SERIAL_NUMBER_B2_MSK;
                preB0 |= (lot & 0x0F) << 4;

                // Example: lot 21 (0x15) puts 5 in the upper nibble of byte 0, 0x01 in byte 1 and
                // 0 in bytes 2 and 3, the exact reverse of ReadLOTNumber.
                reg.SetByte((byte)(preB0), 0x0);
                reg.SetByte((byte)(lot >> 4), 0x1);
                reg.SetByte((byte)(lot >> 12), 0x2);
                reg.SetByte((byte)(lot >> 20), 0x3);

                memory.SetMemory(reg);
            }
        }
        /// <summary>
        /// Read module's serial number (module ID in particular batch)
        /// </summary>
        /// <returns></returns>
        public int ReadSerialNumber()
        {
            // Both serial registers must exist; otherwise the serial reads as 0.
            if (memory.ContainsAddress(NC10120129V1Addresses.SERIAL_NUMBER_B2_ADDR)
                && memory.ContainsAddress(NC10120129V1Addresses.SERIAL_NUMBER_B0_ADDR))
            {
                Block regB2 = memory.GetRegister(NC10120129V1Addresses.SERIAL_NUMBER_B2_ADDR);
                Block regB0 = memory.GetRegister(NC10120129V1Addresses.SERIAL_NUMBER_B0_ADDR);

                // The bytes at the B0 and B1 offsets give bits 0-7 and 8-15. The byte at the B2
                // offset, filtered by SERIAL_NUMBER_B2_MSK, is shifted up to start at bit 16.
                return (regB0.GetByte(NC10120129V1Addresses.SERIAL_NUMBER_B0_OFFSET) & 0xFF) |
                       ((regB0.GetByte(NC10120129V1Addresses.SERIAL_NUMBER_B1_OFFSET) & 0xFF) << 8) |
                       ((regB2.GetByte(NC10120129V1Addresses.SERIAL_NUMBER_B2_OFFSET) & NC10120129V1Addresses.SERIAL_NUMBER_B2_MSK) << 16);
            }

            return 0;
        }
        /// <summary>
        ///  Write module's serial number (shall be in interval: 0-1048575)
        /// </summary>
        /// <param name="serial">New serial number to write</param>
        public void WriteSerialNumber(int serial)
        {
            // Same guard as the read: if either register is missing, the write is skipped without
            // error.
            if (memory.ContainsAddress(NC10120129V1Addresses.SERIAL_NUMBER_B2_ADDR)
               && memory.ContainsAddress(NC10120129V1Addresses.SERIAL_NUMBER_B0_ADDR))
            {
                Block regB2 = memory.GetRegister(NC10120129V1Addresses.SERIAL_NUMBER_B2_ADDR);
                Block regB0 = memory.GetRegister(NC10120129V1Addresses.SERIAL_NUMBER_B0_ADDR);

                // The high part shares a byte with other data. Bits selected by LOT_NUMBER_B0_MSK
                // are kept, and serial bits 16-19 fill the low nibble, so any serial bits above 19
                // are dropped.
                int preB2 = regB2.GetByte(NC10120129V1Addresses.SERIAL_NUMBER_B2_OFFSET);
                preB2 &= NC10120129V1Addresses.LOT_NUMBER_B0_MSK;
                preB2 |= (serial >> 16) & 0x0F;

                regB2.SetByte((byte)(preB2 & 0xFF), 0x0);

                // Example: serial 0x12345 stores 0x1 in the low nibble of the shared byte, 0x23 in
                // byte 3 and 0x45 in byte 2 of the B0 register.
                regB0.SetByte((byte)((serial >> 8) & 0xFF), 0x3);
                regB0.SetByte((byte)(serial & 0xFF), 0x2);

                memory.SetMemory(regB2);
                memory.SetMemory(regB0);
            }
        }

        /// <summary>
        /// Get auth levels count
        /// </summary>
        /// <returns>Number of supported auth levels</returns>
        public int GetAuthLevelsCount()
        {
            return authLevels;
        }

        /// <summary>
        /// Get length of auth key
        /// </summary>
        /// <returns>Key length</returns>
        public int GetKeyLength()
        {
            return authLength;
        }

        /// <summary>
        /// Test, if key for specific level is presented (not only written in memory, but if is it not all zeroes)
        /// </summary>
        /// <param name="level">level index</param>
        /// <returns>True, if key is present, false otherwise</returns>
        public bool IsKeyLevelPresent(int level)
        {
            // Levels other than 1 and 2 come back from GetAuthKey as a new two-byte array, so they
            // report false. A missing key register makes GetAuthKey throw rather than return
            // false.
            byte[] key = GetAuthKey(level);
            string x = "";
            bool keyIsPresent = false;
            foreach (byte b in key)
            {
                x += b + ",";

                if(b>0)
                { keyIsPresent = true; }
            }
            return keyIsPresent;
        }
        /// <summary>
        /// Read auth key for specific level
        /// </summary>
        /// <param name="level">Level of which the key is read</param>
        /// <returns>Auth key</returns>
        public byte[] GetAuthKey(int level)
        {
            // The level selects the registers and byte offsets of the key's two bytes; part1
            // becomes element 0 of the result and part2 element 1.
            byte part1 = 0, part2 = 0;

            int addressPart1;
            int offsetPart1;
            int addressPart2;
            int offsetPart2;
            switch (level)
            {
                case 1:
                    addressPart1 = NC10120129V1Addresses.AUTH_LEVEL_1_B0_ADDR;
                    offsetPart1 = NC10120129V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
                    addressPart2 = NC10120129V1Addresses.AUTH_LEVEL_1_B1_ADDR;
                    offsetPart2 = NC10120129V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
                    break;
                case 2:
                    addressPart1 = NC10120129V1Addresses.AUTH_LEVEL_2_B0_ADDR;
                    offsetPart1 = NC10120129V1Addresses.AUTH_LEVEL_2_B0_OFFSET;
                    addressPart2 = NC10120129V1Addresses.AUTH_LEVEL_2_B1_ADDR;
                    offsetPart2 = NC10120129V1Addresses.AUTH_LEVEL_2_B1_OFFSET;
                    break;
                // Unknown levels, including 0 and negative values, get a new two-byte array
                // instead of an error.
                default:
                    return new byte[2];
            }


            // Each part's register is checked on its own. A missing one throws
            // Memory.EXCEPTION_NO_REGISTER_AVAILABLE, so no partial key is ever returned.
            if (memory.ContainsAddress(addressPart1))
            {
                Block regPart1 = memory.GetRegister(addressPart1);
                part1 = regPart1.GetByte(offsetPart1);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            if (memory.ContainsAddress(addressPart2))
            {
                Block regPart2 = memory.GetRegister(addressPart2);
                part2 = regPart2.GetByte(offsetPart2);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            return new byte[] { part1, part2 };
        }
        /// <summary>
        /// Save auth key for specific level
        /// </summary>
        /// <param name="level">Level of which the key is written</param>
        /// <param name="code">Auth key</param>
        public void SetAuthKey(int level, byte[] code)
        {
            // Keys that are not exactly two bytes, and levels other than 1, are ignored without
            // error: level 2's bytes hold the total time. A null code throws on the Length check.
            if (code.Length != 2 || level > authLevels)
            {
                return;
            }

            Block regPart1 = null;
            Block regPart2 = null;

            int addressPart1;
            int offsetPart1;
            int addressPart2;
            int offsetPart2;
            switch (level)
            {
                case 1:
                    addressPart1 = NC10120129V1Addresses.AUTH_LEVEL_1_B0_ADDR;
                    offsetPart1 = NC10120129V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
                    addressPart2 = NC10120129V1Addresses.AUTH_LEVEL_1_B1_ADDR;
                    offsetPart2 = NC10120129V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
                    break;
                case 2:
                    addressPart1 = NC10120129V1Addresses.AUTH_LEVEL_2_B0_ADDR;
                    offsetPart1 = NC10120129V1Addresses.AUTH_LEVEL_2_B0_OFFSET;
                    addressPart2 = NC10120129V1Addresses.AUTH_LEVEL_2_B1_ADDR;
                    offsetPart2 = NC10120129V1Addresses.AUTH_LEVEL_2_B1_OFFSET;
                    break;
                // Levels below 1 pass the length and level check above and end here, leaving
                // memory unchanged.
                default:
                    return;
            }

            // Both registers are looked up before any byte is set, so a missing register throws
            // before either key byte changes.
            if (memory.ContainsAddress(addressPart1))
            {
                regPart1 = memory.GetRegister(addressPart1);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            if (memory.ContainsAddress(addressPart2))
            {
                regPart2 = memory.GetRegister(addressPart2);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            // code[0] goes to the B0 position and code[1] to the B1 position, the same order in
            // which GetAuthKey reads them back.
            regPart1.SetByte(code[0], offsetPart1);
            regPart2.SetByte(code[1], offsetPart2);

            memory.SetMemory(regPart1);
            memory.SetMemory(regPart2);
        }

        public int GetFeatureLockLevel(string featureClassName)
        {
            // Feature names are matched exactly and case-sensitively. Any other name reports level
            // 0 and writes a console line, without touching memory.
            switch (featureClassName)
            {
                case "AocV1":
                    if (memory.ContainsAddress(NC10120129V1Addresses.AOC_AUTH_LEVEL_ADDR))
                    {
                        Block r = memory.GetRegister(NC10120129V1Addresses.AOC_AUTH_LEVEL_ADDR);

                        // The AocV1 level is the masked byte with no shift, matching
                        // SetFeatureLockLevel, which also writes that field unshifted.
                        byte x = r.GetByte(NC10120129V1Addresses.AOC_AUTH_LEVEL_OFFSET);
                        x &= (byte)NC10120129V1Addresses.AOC_AUTH_LEVEL_MSK;

                        return x;
                    }
                    else
                    {
                        throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
                    }

                case "TimeOperationV1":
                    if (memory.ContainsAddress(NC10120129V1Addresses.TIME_OP_AUTH_LEVEL_ADDR))
                    {
                        Block r = memory.GetRegister(NC10120129V1Addresses.TIME_OP_AUTH_LEVEL_ADDR);

                        // Masking and then shifting right by TIME_OP_AUTH_LEVEL_MSK_OFFSET moves
                        // the field down to bit 0. For example, a field in bits 2-3 of byte 0x0B
                        // gives (0x0B & 0x0C) >> 2 = 2.
                        byte x = r.GetByte(NC10120129V1Addresses.TIME_OP_AUTH_LEVEL_OFFSET);
                        x &= (byte)NC10120129V1Addresses.TIME_OP_AUTH_LEVEL_MSK;
                        x >>= NC10120129V1Addresses.TIME_OP_AUTH_LEVEL_MSK_OFFSET;

                        return x;
                    }
                    else
                    {
                        throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
                    }

                case "OnOffCountV1":
                    if (memory.ContainsAddress(NC10120129V1Addresses.ON_OFF_COUNT_AUTH_LEVEL_ADDR))
                    {
                        Block r = memory.GetRegister(NC10120129V1Addresses.ON_OFF_COUNT_AUTH_LEVEL_ADDR);

                        // Same extraction as the time lock, applied to the on/off count lock
                        // field; the level is also written to the console.
                        byte x = r.GetByte(NC10120129V1Addresses.ON_OFF_COUNT_AUTH_LEVEL_OFFSET);
                        x &= (byte)NC10120129V1Addresses.ON_OFF_COUNT_AUTH_LEVEL_MSK;
                        x >>= NC10120129V1Addresses.ON_OFF_COUNT_AUTH_LEVEL_MSK_OFFSET;

                        System.Console.WriteLine("OnOffCountV1 lock: " +x);
                        return x;
                    }
                    else
                    {
                        throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
                    }

                default:
                    System.Console.WriteLine("Default (" + featureClassName + ") lock: 0");
                    return 0;
            }
        }

        public void SetFeatureLockLevel(string featureClassName, int level)
        {
            // Each case reads the byte, clears the field's mask bits, ORs in the new level and
            // stores the block, so other bits in that byte survive. Unknown names change nothing.
            switch (featureClassName)
            {
                case "AocV1":
                    if (memory.ContainsAddress(NC10120129V1Addresses.AOC_AUTH_LEVEL_ADDR))
                    {
                        Block r = memory.GetRegister(NC10120129V1Addresses.AOC_AUTH_LEVEL_ADDR);

                        byte x = r.GetByte(NC10120129V1Addresses.AOC_AUTH_LEVEL_OFFSET);
                        x &= (byte)~NC10120129V1Addresses.AOC_AUTH_LEVEL_MSK;
                        // Level bits outside AOC_AUTH_LEVEL_MSK are dropped rather than rejected.
                        x |= (byte)((byte)level & NC10120129V1Addresses.AOC_AUTH_LEVEL_MSK);

                        r.SetByte(x, NC10120129V1Addresses.AOC_AUTH_LEVEL_OFFSET);
                        memory.SetMemory(r);
                    }
                    else
                    {
                        throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
                    }

                    break;
                case "TimeOperationV1":
                        Block Rtime;
                        Rtime = memory.GetRegister(NC10120129V1Addresses.TIME_OP_AUTH_LEVEL_ADDR);

                        byte xtime;
                        xtime = Rtime.GetByte(NC10120129V1Addresses.TIME_OP_AUTH_LEVEL_OFFSET);
                        xtime &= (byte)~NC10120129V1Addresses.TIME_OP_AUTH_LEVEL_MSK;
                        // The level is shifted up to the field's position before masking, the
                        // inverse of the shift in GetFeatureLockLevel. With a field in bits 2-3,
                        // level 2 becomes 0x08; bits that land outside the mask are lost.
                        xtime |= (byte)((byte)(level << NC10120129V1Addresses.TIME_OP_AUTH_LEVEL_MSK_OFFSET) & NC10120129V1Addresses.TIME_OP_AUTH_LEVEL_MSK);


                        Rtime.SetByte(xtime, NC10120129V1Addresses.TIME_OP_AUTH_LEVEL_OFFSET);
                        memory.SetMemory(Rtime);
                    break;

                case "OnOffCountV1":
                    Block Rcount;
                    Rcount = memory.GetRegister(NC10120129V1Addresses.ON_OFF_COUNT_AUTH_LEVEL_ADDR);

                    byte xcount;
                    xcount = Rcount.GetByte(NC10120129V1Addresses.ON_OFF_COUNT_AUTH_LEVEL_OFFSET);
                    xcount &= (byte)~NC10120129V1Addresses.ON_OFF_COUNT_AUTH_LEVEL_MSK;
                    // Same read-modify-write as the time lock, applied to the on/off count lock
                    // field.
                    xcount |= (byte)((byte)(level << NC10120129V1Addresses.ON_OFF_COUNT_AUTH_LEVEL_MSK_OFFSET) & NC10120129V1Addresses.ON_OFF_COUNT_AUTH_LEVEL_MSK);


                    Rcount.SetByte(xcount, NC10120129V1Addresses.ON_OFF_COUNT_AUTH_LEVEL_OFFSET);
                    memory.SetMemory(Rcount);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Reports an address, offset and mask of 0 for every level.
        /// </summary>
        public void GetAocAuthorizationBitPosition(int level, out int address, out int offset, out int mask)
        {
            address = 0;
            offset = 0;
            mask = 0;
        }

        /// <summary>
        /// Test if AOC parameters (IMIN and IMAX) are initialized by programmer
        /// </summary>
        /// <returns>True, IMIN and IMAX are initialized, false otherwise</returns>
        public bool IsAOCInitialized()
        {
            // Only the presence of the three registers is tested. Their values are not inspected,
            // so zero calibration values still count as initialized.
            return memory.ContainsAddress(NC10120129V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR)
                   && memory.ContainsAddress(NC10120129V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR)
                   && memory.ContainsAddress(NC10120129V1Addresses.DUTY_CYCLE_IMAX_ADDR);
        }
        /// <summary>
        /// Test, if AOC function is allowed
        /// </summary>
        /// <returns>True, if AOC function allowed, false otherwise</returns>
        public bool IsAOCEnable()
        {
            // Reports the AOC function as allowed whatever the memory holds.
            return true;
        }
        /// <summary>
        /// Get value of AOC current in mA
        /// </summary>
        /// <returns>AOC in mA</returns>
        public int GetAOCCurrent()
        {
            // ReadDutyCycleIMax and ReadCalMaxCurrentTicks throw when their registers are missing,
            // while a missing minimum register reads as 0 ticks.
            int dutyCycleIMax = ReadDutyCycleIMax();

            int ticksDiff = ReadCalMaxCurrentTicks() - ReadCalMinCurrentTicks();

            if(ticksDiff > 0)//In calc place is subtraction of currrent ticks
            {
                // This is a linear map through the two calibration points: k is mA per tick and q
                // the offset, so calMax ticks gives iMax and calMin ticks gives iMin. Example:
                // calMin 100 and calMax 750 give k = 650 / 650 = 1 and q = 1050 - 750 = 300, so a
                // duty value of 400 yields 700 mA.
                double k = (double)(iMax - iMin) / ticksDiff;
                double q = iMax - ReadCalMaxCurrentTicks() * k;

                // Math.Round with no mode given rounds halves to the even neighbour.
                return (int)Math.Round(k * dutyCycleIMax + q);
            }
            {
                // Reached only when the calibration is not increasing, because the branch above
                // returns. Callers then see 0 mA instead of an error.
                return 0;
            }
        }
        /// <summary>
        /// Set new AOC current value in mA
        /// </summary>
        /// <param name="value">New value of AOC</param>
        public void SetAOCCurrent(int value)
        {
            // Out-of-range requests are written as the nearest limit of 400-1050 mA rather than
            // refused.
            if (value < iMin)
            {
                value = iMin;
            }

            if (value > iMax)
            {
                value = iMax;
            }

            int ticksDiff = ReadCalMaxCurrentTicks() - ReadCalMinCurrentTicks();

            // When the maximum ticks do not exceed the minimum, nothing is written and no error is
            // raised.
            if (ticksDiff > 0)
            {
                // This inverts GetAOCCurrent's line: ticks = (mA - q) / k. With the example
                // calibration (k 1, q 300), 700 mA gives 400 ticks. After clamping, the result
                // lies between calMin and calMax, which are 16-bit reads, so it fits the two bytes
                // WriteDutyCycleIMax stores.
                double k = (double)(iMax - iMin) / ticksDiff;
                double q = iMax - ReadCalMaxCurrentTicks() * k;

                int part = (int)Math.Round((value - q) / k);

                WriteDutyCycleIMax(part);
            }
        }
        /// <summary>
        /// Get minimum available mA current available for AOC function
        /// </summary>
        /// <returns>Minimal allowed current</returns>
        public int GetAOCMinCurrent()
        {
            return iMin;
        }
        /// <summary>
        /// Get maximum available mA current available for AOC function
        /// </summary>
        /// <returns>Maximal allowed current</returns>
        public int GetAOCMaxCurrent()
        {
            return iMax;
        }
        /// <summary>
        /// Get units, in which AOC current is set
        /// </summary>
        /// <returns>Units as string</returns>
        public string GetAOCUnit()
        {
            return "mA";
        }
        /// <summary>
        /// Read AOC IMax tick value (duty cycle value)
        /// </summary>
        /// <returns>AOC IMax ticks</returns>
        public int ReadDutyCycleIMax()
        {
            if (memory.ContainsAddress(NC10120129V1Addresses.DUTY_CYCLE_IMAX_ADDR))
            {
                Block r = memory.GetRegister(NC10120129V1Addresses.DUTY_CYCLE_IMAX_ADDR);

                // A 16-bit value: byte 3 is the high byte and byte 2 the low byte, giving 0-65535.
                // Bytes 0 and 1 of the register are not part of it.
                int x = ((r.GetByte(3) << 8) & 0xFF00) | (r.GetByte(2) & 0xFF);

                return (x);
            }else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }
        /// <summary>
        /// Write AOC IMax tick value (duty cycle value)
        /// </summary>
        /// <param name="iMax">AOC IMax ticks</param>
        public void WriteDutyCycleIMax(int iMax)
        {
            // Inside this method, iMax is the parameter (a tick count), which hides the field of
            // the same name.
            if (memory.ContainsAddress(NC10120129V1Addresses.DUTY_CYCLE_IMAX_ADDR))
            {
                Block r = memory.GetRegister(NC10120129V1Addresses.DUTY_CYCLE_IMAX_ADDR);

                // Only the low 16 bits are stored, high byte in byte 3 and low byte in byte 2; the
                // block's other two bytes keep their contents.
                r.SetByte((byte)((iMax >> 8) & 0xFF), 0x3);
                r.SetByte((byte)(iMax & 0xFF), 0x2);

                memory.SetMemory(r);
            }else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }
        /// <summary>
        /// Read current tick values measured by programmer
        /// </summary>
        /// <returns></returns>
        public int ReadCalMinCurrentTicks()
        {
            if (memory.ContainsAddress(NC10120129V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR))
            {
                Block r = memory.GetRegister(NC10120129V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR);

                // The byte at the B1 offset is the high byte and the one at the B0 offset the low
                // byte. A missing register reads as 0 here, whereas ReadCalMaxCurrentTicks throws.
                int x = ((r.GetByte(NC10120129V1Addresses.CAL_MIN_CURRENT_TICKS_B1_OFFSET) << 8) & 0xFF00) | (r.GetByte(NC10120129V1Addresses.CAL_MIN_CURRENT_TICKS_B0_OFFSET) & 0xFF);

                return (x);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Stores the low 16 bits of data, with the high byte at the B1 offset. Throws when the
        /// register is missing.
        /// </summary>
        public void WriteCalMinCurrentTicks(int data)
        {
            if (memory.ContainsAddress(NC10120129V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR))
            {
                Block r = memory.GetRegister(NC10120129V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR);

                r.SetByte((byte)((data >> 8) & 0xFF), NC10120129V1Addresses.CAL_MIN_CURRENT_TICKS_B1_OFFSET);
                r.SetByte((byte)(data & 0xFF), NC10120129V1Addresses.CAL_MIN_CURRENT_TICKS_B0_OFFSET);

                memory.SetMemory(r);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        public int ReadCalMaxCurrentTicks()
        {
            if (memory.ContainsAddress(NC10120129V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR))
            {
                Block r = memory.GetRegister(NC10120129V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR);

                // Same 16-bit layout as the minimum calibration value.
                int x = ((r.GetByte(NC10120129V1Addresses.CAL_MAX_CURRENT_TICKS_B1_OFFSET) << 8) & 0xFF00) | (r.GetByte(NC10120129V1Addresses.CAL_MAX_CURRENT_TICKS_B0_OFFSET) & 0xFF);

                return (x);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Mirror of WriteCalMinCurrentTicks for the maximum; values above 65535 lose their upper
        /// bits.
        /// </summary>
        public void WriteCalMaxCurrentTicks(int data)
        {
            if (memory.ContainsAddress(NC10120129V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR))
            {
                Block r = memory.GetRegister(NC10120129V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR);

                r.SetByte((byte)((data >> 8) & 0xFF), NC10120129V1Addresses.CAL_MAX_CURRENT_TICKS_B1_OFFSET);
                r.SetByte((byte)(data & 0xFF), NC10120129V1Addresses.CAL_MAX_CURRENT_TICKS_B0_OFFSET);

                memory.SetMemory(r);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        public int GetOnOffCount()
        {
            return ReadOnOffCount();
        }

        public void SetOnOffCount(int count)
        {
            WriteOnOffCount(count);
        }

        public void ResetOnOffCounter()
        {
        }

        /// <summary>
        /// Read ON-OFF cycles count
        /// </summary>
        /// <returns>ON-OFF count</returns>
        public int ReadOnOffCount()
        {
            // The count uses bytes 2-3 of the ON_OFF_COUNT register. Bytes 0-1 of the same
            // register hold the operating time's minute field written by WriteOperatingTime.
            if (memory.ContainsAddress(NC10120129V1Addresses.ON_OFF_COUNT_ADDR))
            {
                Block r = memory.GetRegister(NC10120129V1Addresses.ON_OFF_COUNT_ADDR);

                // Byte 3 is the high byte and byte 2 the low byte, giving 0-65535; a missing
                // register reads as 0.
                return ((r.GetByte(3) << 8) & 0xFF00) | (r.GetByte(2) & 0xFF);
            }else
            {
                return 0;
            }
        }
        /// <summary>
        /// Write ON-OFF cycles count
        /// </summary>
        /// <param name="count">New ON-OFF count</param>
        public void WriteOnOffCount(int count)
        {
            if (memory.ContainsAddress(NC10120129V1Addresses.ON_OFF_COUNT_ADDR))
            {
                Block r = memory.GetRegister(NC10120129V1Addresses.ON_OFF_COUNT_ADDR);

                // Only bytes 2 and 3 change, so the operating-time bits in bytes 0-1 survive.
                // Counts above 65535 keep only their low 16 bits.
                r.SetByte((byte)(count & 0xFF), 2);
                r.SetByte((byte)((count >> 8) & 0xFF), 3);

                memory.SetMemory(r);
            }else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        public double GetOperatingTime()
        {
            return ReadOperatingTime();
        }

        public double GetTotalOperatingTime()
        {
            return ReadTotalOperatingTime();
        }

        public void SetOperatingTime(double time)
        {
            WriteOperatingTime(time);
        }

        /// <summary>
        /// The double is truncated toward zero before it is stored, so any fraction is dropped.
        /// </summary>
        public void SetTotalOperatingTime(double time)
        {
            WriteTotalOperatingTime((int)time);
        }

        public void ResetOperatingTime()
        {
            // The operating time is added into the total, then the operating time is zeroed. The
            // sum is cast to int, so 100 + 13.5 stores 113 and the half is lost. Both writes are
            // skipped without error if their registers are missing.
            double total = GetTotalOperatingTime();
            total += GetOperatingTime(); //move operating time to total
            WriteOperatingTime(0);
            WriteTotalOperatingTime((int)total);
        }

        public double ReadOperatingTime()
        {
            if(memory.ContainsAddress(NC10120129V1Addresses.OPERATING_TIME_ADDR)
               && memory.ContainsAddress(NC10120129V1Addresses.ON_OFF_COUNT_ADDR))
            {
                Block rOper = memory.GetRegister(NC10120129V1Addresses.OPERATING_TIME_ADDR);
                Block rOnOff = memory.GetRegister(NC10120129V1Addresses.ON_OFF_COUNT_ADDR);

                // Bytes 0 and 1 of the on/off register each hold one nibble, passed through
                // ECC.Ecc_corr. Together they form an 8-bit value whose upper two bits are the
                // hours mod 4 and whose lower six bits are minutes.
                int secondSingleDigits = ECC.Ecc_corr(rOnOff.GetByte(1) & 0xFF) << 4 |
                                         ECC.Ecc_corr(rOnOff.GetByte(0) & 0xFF);


                // The four bytes of the operating-time register give four nibbles that form a
                // 16-bit count of whole hours divided by 4.
                int oldTimeFormat = ECC.Ecc_corr(rOper.GetByte(3) & 0xFF) << 12 |
                                    ECC.Ecc_corr(rOper.GetByte(2) & 0xFF) << 8 |
                                    ECC.Ecc_corr(rOper.GetByte(1) & 0xFF) << 4 |
                                    ECC.Ecc_corr(rOper.GetByte(0) & 0xFF);

                // Example: a stored count of 3 with 0x5E in the minute byte pair gives 3 * 4 +
                // (0x5E >> 6) = 13 hours. Adding (0x5E & 0x3F) = 30 minutes returns 13.5.
                oldTimeFormat = oldTimeFormat *4 + (secondSingleDigits >> 6);
                
                double ret = oldTimeFormat + ((secondSingleDigits & 0x3F)) / 60.0;

                return ret;
            }

            // Returns 0.0 when either register is missing.
            return 0.0;
        }
        /// <summary>
        /// Write module's operating hours
        /// </summary>
        /// <param name="time">Operating time in hours</param>
        public void WriteOperatingTime(double time)
        {
            if (memory.ContainsAddress(NC10120129V1Addresses.OPERATING_TIME_ADDR)
                && memory.ContainsAddress(NC10120129V1Addresses.ON_OFF_COUNT_ADDR))
            {
                // Splits the time into whole hours M and minutes s, the truncated fraction times
                // 60. For example, 13.5 gives M 13 and s 30, while 13.999 gives 59, so seconds are
                // lost.
                int M = (int)time;

                int s = (int)((time - M) * 60);
                // The hours mod 4 go into bits 6-7 of s and the minutes into bits 0-5, so 13.5
                // gives 30 | (1 << 6) = 0x5E. M / 4 = 3 is stored in the operating-time register.
                s = (s & 0xFF) | ((M & 0x3) << 6);

                M = (M / 4);

                Block rOnOff = memory.GetRegister(NC10120129V1Addresses.ON_OFF_COUNT_ADDR);
                // Each nibble passes through ECC.Ecc_gen and fills a whole byte. Bytes 2 and 3 of
                // the on/off register, which hold the on/off count, are left alone.
                rOnOff.SetByte((byte)ECC.Ecc_gen(s & 0xF), 0);
                rOnOff.SetByte((byte)ECC.Ecc_gen(s >> 4 & 0xF), 1);

                Block rOper = memory.GetRegister(NC10120129V1Addresses.OPERATING_TIME_ADDR);
                // Only 16 bits of M / 4 are kept, so times above 262143 hours lose their upper
                // bits.
                rOper.SetByte((byte)ECC.Ecc_gen(M & 0xF), 0);
                rOper.SetByte((byte)ECC.Ecc_gen(M >> 4 & 0xF), 1);
                rOper.SetByte((byte)ECC.Ecc_gen(M >> 8 & 0xF), 2);
                rOper.SetByte((byte)ECC.Ecc_gen(M >> 12 & 0xF), 3);

                memory.SetMemory(rOnOff);
                memory.SetMemory(rOper);
            }
        }

        public double ReadTotalOperatingTime()
        {
            if (memory.ContainsAddress(NC10120129V1Addresses.TOTAL_TIME_B0_ADDR) &&
                memory.ContainsAddress(NC10120129V1Addresses.TOTAL_TIME_B2_ADDR))
            {
                Block rB2 = memory.GetRegister(NC10120129V1Addresses.TOTAL_TIME_B2_ADDR);
                Block rB0 = memory.GetRegister(NC10120129V1Addresses.TOTAL_TIME_B0_ADDR);

                // An 18-bit value: bits 6-7 of byte 1 in the B2 register give bits 16-17, byte 3
                // of the B0 register gives bits 8-15 and byte 2 gives bits 0-7. The range is
                // 0-262143, returned as a whole-number double.
                int h8 = (rB2.GetByte(1) & 0b11000000) >> 6;
                int h7 = rB0.GetByte(2) & 0xFF;
                int h6 = rB0.GetByte(3) & 0xFF;

                double unitsOf15s = h8 << 16 | (h6 << 8 | h7);
                return unitsOf15s;
            }

            return 0.0;
        }

        public void WriteTotalOperatingTime(int time)
        {
            // If either register is missing, the write is skipped without error.
            if (memory.ContainsAddress(NC10120129V1Addresses.TOTAL_TIME_B0_ADDR) &&
                memory.ContainsAddress(NC10120129V1Addresses.TOTAL_TIME_B2_ADDR))
            {

                Block rB2 = memory.GetRegister(NC10120129V1Addresses.TOTAL_TIME_B2_ADDR);
                Block rB0 = memory.GetRegister(NC10120129V1Addresses.TOTAL_TIME_B0_ADDR);

                // Byte 1 of the B2 register keeps its lower six bits and takes time bits 16-17 in
                // its top two. Example: 70000 (0x11170) sets the top bits to 01, byte 3 to 0x11
                // and byte 2 to 0x70; bits above 17 are dropped.
                int h8 = (rB2.GetByte(1) & 0b00111111) | (((time >> 16) & 0x3) << 6);
                int h7 = time & 0xFF;
                int h6 = (time >> 8) & 0xFF;

                rB2.SetByte(((byte)h8), 1);
                rB0.SetByte(((byte)h7), 2);
                rB0.SetByte(((byte)h6), 3);

                memory.SetMemory(rB2);
                memory.SetMemory(rB0);
            }
        }

        /// <summary>
        /// Update CRC value in device's memory (for actual values in memory)
        /// </summary>
        public override void UpdateCrc()
        {
            // Computes the checksum over the bytes GetDataForCrc gathers and stores it in the CRC
            // byte. WriteCRC does nothing when the CRC register is absent.
            WriteCRC(Crc8.ComputeChecksum(GetDataForCrc()));
        }
        /// <summary>
        /// Get memory block with CRC
        /// </summary>
        /// <returns>Block with CRC</returns>
        public override Block GetCrcBlock()
        {
            return memory.GetRegister(NC10120129V1Addresses.CRC_ADDR);
        }
        /// <summary>
        /// Get memory blocks addresses, which data are necessary for CRC calculation
        /// </summary>
        /// <returns>List, with all correct memory blocks addresses, which is required for CRC calculation</returns>
        public override List<int> GetCrcRequiredDataAdresses()
        {
            // These blocks are concatenated in this order for the CRC, so changing the list or its
            // order changes every computed CRC.
            return new List<int>() { 0, 4, 5, 6, 7, 8, 11 };
        }
        /// <summary>
        /// Get byte array of data for crc
        /// </summary>
        /// <returns>Byte array of data, which is required for CRC calculation</returns>
        public override byte[] GetDataForCrc()
        {
            List<byte> buf = new List<byte>();

            // Each address is narrowed to a byte before lookup, which leaves these small values
            // unchanged.
            foreach (int adres in GetCrcRequiredDataAdresses())
            {
                byte tmpAdr = (byte)adres;
                // A missing covered block makes the whole result null instead of a partial buffer,
                // and CRCValid treats null as invalid.
                if (memory.ContainsAddress(tmpAdr))
                {
                    Block r = memory.GetRegister(tmpAdr);
                    for (int bytePos = 0; bytePos < memory.BlockSize; bytePos++)
                    {
                        // Every byte of each block is taken, except the CRC byte itself when the
                        // CRC block is in the list. That way, writing the CRC does not change the
                        // data it covers.
                        if (tmpAdr != NC10120129V1Addresses.CRC_ADDR)
                        {
                            buf.Add(r.GetByte(bytePos));
                        }
                        else
                        {
                            if (bytePos != NC10120129V1Addresses.CRC_OFFSET)
                            {
                                buf.Add(r.GetByte(bytePos));
                            }
                        }
                    }
                }
                else
                {
                    return null;
                }
            }

            return buf.ToArray();
        }

        protected override byte GetCrc(out bool valid,bool backup)
        {
            return ReadCRC(out valid,backup);
        }

        /// <summary>
        /// Validate actual values in memory of device
        /// </summary>
        /// <returns>True, if CRC value is valid</returns>
        public override bool CRCValid()
        {
            // Checks the main copy only, passing backup as false.
            return CRCValid(GetDataForCrc(),false); 
        }

        public override bool CRCValid(byte[] data, bool backup)
        {
            // Null data, which GetDataForCrc returns when a covered block is missing, counts as
            // invalid.
            if (data == null)
            {
                return false;
            }

            bool validCrc;
            // The first read only checks that a CRC is available; a missing CRC register, or any
            // backup request, gives false. The stored byte is then read again and compared with
            // the data by CrcChecker.CheckCrc.
            GetCrc(out validCrc,backup);
            if (data == null || validCrc == false)
            {
                return false;
            }

            return CrcChecker.CheckCrc(GetCrc(out validCrc,backup), data);
        }
        /// <summary>
        /// Get crc localization
        /// </summary>
        /// <param name="blockAddres">address of memory block with crc</param>
        /// <param name="bytePosition">byte position in memory block with CRC</param>
        public override void GetCRCLocalization(out int blockAddres, out int bytePosition)
        {
            blockAddres = NC10120129V1Addresses.CRC_ADDR;
            bytePosition = NC10120129V1Addresses.CRC_OFFSET;
        }
        /// <summary>
        /// Read CRC value from memory block with CRC
        /// </summary>
        /// <returns>Current CRC value in device's memory</returns>
        internal byte ReadCRC(out bool valid, bool backup = false)
        {
            // This chip keeps no backup copy, so a backup request always reports invalid with the
            // value 0.
            if(backup)
            {
                valid = false;
                return 0;
            }
            if (memory.ContainsAddress(NC10120129V1Addresses.CRC_ADDR))
            {
                valid = true;
                return memory.GetRegister(NC10120129V1Addresses.CRC_ADDR).GetByte(NC10120129V1Addresses.CRC_OFFSET);
            }

            valid = false;
            return 0;
        }
        /// <summary>
        /// Write CRC value in device's memory 
        /// </summary>
        /// <param name="crc">New CRC value</param>
        internal void WriteCRC(byte crc)
        {
            // Nothing is written when the CRC register is absent.
            if (memory.ContainsAddress(NC10120129V1Addresses.CRC_ADDR))
            {
                Block crcBlock = memory.GetRegister(NC10120129V1Addresses.CRC_ADDR);

                crcBlock.SetByte(crc, NC10120129V1Addresses.CRC_OFFSET);
                memory.SetMemory(crcBlock);
            }
        }

       public override void FillVirtualDevice()
        {
            // Fills a virtual device by storing fixed contents in blocks 12 down to 0, replacing
            // whatever those addresses held.
            memory.SetMemory(new Block(12, new byte[] { 0, 0, 0, 0 }));
            memory.SetMemory(new Block(11, new byte[] { 0, 0, 152, 10 }));
            memory.SetMemory(new Block(10, new byte[] { 0, 0, 0, 0 }));
            memory.SetMemory(new Block(9, new byte[] { 0, 0, 2, 0 }));
            memory.SetMemory(new Block(8, new byte[] { 0, 0, 0, 0 }));
            memory.SetMemory(new Block(7, new byte[] { 167, 0, 233, 6 }));
            memory.SetMemory(new Block(6, new byte[] { 64, 1, 0, 0 }));
            memory.SetMemory(new Block(5, new byte[] { 0, 0, 0, 0 }));
            memory.SetMemory(new Block(4, new byte[] { 33, 120, 77, 19 }));
            memory.SetMemory(new Block(3, new byte[] { 0, 0, 0, 0 }));
            memory.SetMemory(new Block(2, new byte[] { 240, 241, 242, 243 }));
            memory.SetMemory(new Block(1, new byte[] { 244, 245, 246, 247 }));
            memory.SetMemory(new Block(0, new byte[] { 255, 255, 64, 1 }));

            // Update crc
            UpdateCrc();
            // Published after UpdateCrc, so handlers see the filled blocks together with their
            // CRC; the event carries no payload.
            Ea.GetEvent<MemoryChangedEvent>().Publish(null);
        }

        public override bool IsFeatureProtectable(FeatureBase feature)
        {
            // Decided by the feature's InterfaceName, while the address lists below match on
            // ClassName. "ITracability" is matched as spelled and returns false, the same as
            // unknown names.
            switch (feature.InterfaceName)
            {
                case "IAuth": return true;
                case "ITracability": return false;
                case "IAocV1": return true;
                case "IOnOffCountV1": return true;
                case "ITimeOperationV1": return true;

                default: return false;
            }
        }

        public override List<int> GetReadRequiredFeatureDataAdresses(FeatureBase feature)
        {
            // Lists the register addresses a feature needs for reading; unknown class names get an
            // empty list.
            switch (feature.ClassName)
            {
                case "Auth": return new List<int>() { NC10120129V1Addresses.BIT_FIELD_ADDR, NC10120129V1Addresses.AUTH_LEVEL_1_B0_ADDR };
                case "Traceability": return new List<int>() { NC10120129V1Addresses.LOT_NUMBER_B0_ADDR, NC10120129V1Addresses.SERIAL_NUMBER_B0_ADDR };
                case "AocV1": return new List<int>() { NC10120129V1Addresses.PWM_PERIOD_IMAX_ADDR, NC10120129V1Addresses.DUTY_CYCLE_IMAX_ADDR };
                case "OnOffCountV1": return new List<int>() { NC10120129V1Addresses.ON_OFF_COUNT_ADDR };
                case "TimeOperationV1": return new List<int>() { NC10120129V1Addresses.OPERATING_TIME_ADDR, NC10120129V1Addresses.ON_OFF_COUNT_ADDR };
                default: return new List<int>();
            }
        }

        public override List<int> GetWriteRequiredFeatureDataAdresses(FeatureBase feature)
        {
            // Traceability has no entry here, so it gets an empty write list even though
            // WriteLOTNumber and WriteSerialNumber exist.
            switch (feature.ClassName)
            {
                case "Auth": return new List<int>() { NC10120129V1Addresses.BIT_FIELD_ADDR, NC10120129V1Addresses.AUTH_LEVEL_1_B0_ADDR };
                case "AocV1": return new List<int>() { NC10120129V1Addresses.PWM_PERIOD_IMAX_ADDR, NC10120129V1Addresses.DUTY_CYCLE_IMAX_ADDR };
                case "OnOffCountV1": return new List<int>() { NC10120129V1Addresses.ON_OFF_COUNT_ADDR };
                case "TimeOperationV1": return new List<int>() { NC10120129V1Addresses.OPERATING_TIME_ADDR, NC10120129V1Addresses.ON_OFF_COUNT_ADDR };
                default: return new List<int>();
            }
        }

        #region Backup
        /// <summary>
        /// This chip keeps no backup, so the backup members report none: no addresses, an empty CRC
        /// data array and no restore.
        /// </summary>
        public override bool HasBackup()
        {
            return false;
        }

        public override List<int> GetBackupDataAdresses()
        {
            return new List<int>();
        }

        public override byte[] GetBackupDataForCrc()
        {
            List<byte> buf = new List<byte>();

            return buf.ToArray();
        }

        public override bool RestoreFromBackup()
        {
           return false;
        }
        #endregion
    }

}
