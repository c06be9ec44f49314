/*
 * Maps a device's register memory onto typed values: lot and serial numbers, two-byte
 * authorization keys, per-feature lock levels, a calibrated output current in mA, an on/off
 * counter, operating and total time, and an 8-bit CRC. Each accessor checks
 * memory.ContainsAddress, fetches a Block with GetRegister, changes bytes in it and hands it back
 * with SetMemory; the class keeps no copy of register values, so every call sees current memory.
 * Some values share a register with others, such as the on/off count and the operating-time
 * fraction, so writers keep the bits they don't own. None of the setters recompute the CRC;
 * UpdateCrc does that, and FillVirtualDevice calls it last.
 */
using mset.NSDevice.NSMemory;
using mset.NSEventAggregator;
using mset.NSFeatures;
using mset.NSFeatures.NSAocV1;
using mset.NSFeatures.NSOnOffCountV1;
using mset.NSFeatures.NSTimeOperationV1;
using mset.NSFeatures.NSTraceability;
using mset.NSTools;
using System;
using System.Collections.Generic;
using System.Linq;
using mset.NSDevice.NSAuth;

namespace mset.NSDevice.NSConcrateDevice.NC10120103V1
{
    /// <summary>
    /// memory and Ea are not declared here and come from DeviceFeatures; a missing register makes
    /// some methods return 0 or do nothing and others throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE,
    /// as noted per method.
    /// </summary>
    class NC10120103V1Feature : DeviceFeatures, IAuth, ITraceability, IAocV1
    {

        /// <summary>
        /// Number of bytes in an authorization key: SetAuthKey rejects any code array of another
        /// length, and GetKeyLength reports it.
        /// </summary>
        private const int authLength = 2;
        /// <summary>
        /// Highest level SetAuthKey accepts, although GetAuthKey still reads level 2.
        /// </summary>
        private const int authLevels = 1;

        /// <summary>
        /// Output current range in mA: SetAOCCurrent clamps to it, and the calibration maps the
        /// minimum tick count to iMin and the maximum tick count to iMax.
        /// </summary>
        private readonly int iMin;
        private readonly int iMax;

        public NC10120103V1Feature(Device baseDev) : base(baseDev)
        {
            iMin = 700;
            iMax = 2000;
        }

        public string GetBatchNumber()
        {
            // Decimal text of ReadLOTNumber, so a missing register yields "0".
            return ReadLOTNumber().ToString();
        }

        public string GetSerialNumber()
        {
            // Decimal text of ReadSerialNumber, so a missing register yields "0".
            return ReadSerialNumber().ToString();
        }

        /// <summary>
        /// Assembles a 28-bit value: the upper nibble of byte 0 gives bits 0-3, and bytes 1, 2 and
        /// 3 give bits 4-11, 12-19 and 20-27. For bytes 0x5A, 0x34, 0x12, 0x00 that is 0x5 | 0x340
        /// | 0x12000 = 0x12345. Returns 0 when the register is absent.
        /// </summary>
        public int ReadLOTNumber()
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.LOT_NUMBER_B0_ADDR))
            {
                Block b = memory.GetRegister(NC10120103V1Addresses.LOT_NUMBER_B0_ADDR);
                int value = (b.GetByte(0) >> 4);
                value |= ((b.GetByte(1) & 0xFF) << 4);
                value |= ((b.GetByte(2) & 0xFF) << 12);
                value |= ((b.GetByte(3) & 0xFF) << 20);
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Reverses ReadLOTNumber; lot bits above 27 are lost, and nothing happens when the
        /// register is absent.
        /// </summary>
        public void WriteLOTNumber(int lot)
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.LOT_NUMBER_B0_ADDR))
            {
                Block b = memory.GetRegister(NC10120103V1Addresses.LOT_NUMBER_B0_ADDR);
                int val = b.GetByte(NC10120103V1Addresses.LOT_NUMBER_B0_OFFSET);

                // Keeps the bits of the existing byte selected by SERIAL_NUMBER_B2_MSK, then puts
                // the lot's low nibble in the upper four bits, so the other bits of byte 0 survive
                // the write.
                val &= NC10120103V1Addresses.SERIAL_NUMBER_B2_MSK;
                val |= ((lot & 0xF) << 4);

                b.SetByte((byte)val, 0);
                b.SetByte((byte)(lot >> 4), 1);
                b.SetByte((byte)(lot >> 12), 2);
                b.SetByte((byte)(lot >> 20), 3);
                // The block is stored once, after all four bytes have been changed.
                memory.SetMemory(b);
            }
        }

        /// <summary>
        /// Bytes at the B0 and B1 offsets give bits 0-15, and the masked byte in the B2 register
        /// gives bits 16 and up. Returns 0 unless both registers exist.
        /// </summary>
        public int ReadSerialNumber()
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.SERIAL_NUMBER_B2_ADDR) && memory.ContainsAddress(NC10120103V1Addresses.SERIAL_NUMBER_B0_ADDR))
            {
                Block serialB2Block = memory.GetRegister(NC10120103V1Addresses.SERIAL_NUMBER_B2_ADDR);
                Block serialB0Block = memory.GetRegister(NC10120103V1Addresses.SERIAL_NUMBER_B0_ADDR);
                int value = (serialB0Block.GetByte(NC10120103V1Addresses.SERIAL_NUMBER_B0_OFFSET) & 0xff);
                value |= ((serialB0Block.GetByte(NC10120103V1Addresses.SERIAL_NUMBER_B1_OFFSET) & 0xff) << 8);
                value |= ((serialB2Block.GetByte(NC10120103V1Addresses.SERIAL_NUMBER_B2_OFFSET) & NC10120103V1Addresses.SERIAL_NUMBER_B2_MSK) << 16);
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Stores bits 16-19 in the low nibble of byte 0 of the B2 register, keeping the bits
        /// selected by LOT_NUMBER_B0_MSK, and bits 0-15 in bytes 2 (low) and 3 (high) of the B0
        /// register. For serial 0x51234 that is nibble 0x5, byte 2 = 0x34 and byte 3 = 0x12; bits
        /// above 19 are dropped. Nothing happens unless both registers exist.
        /// </summary>
        public void WriteSerialNumber(int serial)
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.SERIAL_NUMBER_B2_ADDR) && memory.ContainsAddress(NC10120103V1Addresses.SERIAL_NUMBER_B0_ADDR))
            {
                Block serialB2Block = memory.GetRegister(NC10120103V1Addresses.SERIAL_NUMBER_B2_ADDR);
                Block serialB0Block = memory.GetRegister(NC10120103V1Addresses.SERIAL_NUMBER_B0_ADDR);

                int bin = serialB2Block.GetByte(NC10120103V1Addresses.SERIAL_NUMBER_B2_OFFSET);

                bin &= NC10120103V1Addresses.LOT_NUMBER_B0_MSK;
                bin |= ((serial >> 16) & 0x0F);

                serialB2Block.SetByte((byte)(bin & 0xFF), 0);
                serialB0Block.SetByte((byte)((serial >> 8) & 0xFF), 3);
                serialB0Block.SetByte((byte)(serial & 0xFF), 2);

                memory.SetMemory(serialB2Block);
                memory.SetMemory(serialB0Block);
            }
        }

        public int GetAuthLevelsCount()
        {
            return authLevels;
        }

        public int GetKeyLength()
        {
            return authLength;
        }

        /// <summary>
        /// Returns true as soon as any key byte is non-zero. Levels other than 1 and 2 come back
        /// from GetAuthKey as two zero bytes and so report false; for levels 1 and 2 a missing
        /// register throws instead.
        /// </summary>
        public bool IsKeyLevelPresent(int level)
        {
            byte[] key = GetAuthKey(level);
            foreach (byte b in key)
            {
                if (b > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads one key byte from each of two registers, at offsets chosen by level. Unsupported
        /// levels get a fresh two-byte zero array without touching memory, while for levels 1 and 2
        /// each missing register throws.
        /// </summary>
        public byte[] GetAuthKey(int level)
        {
            byte b0 = 0;
            byte b1 = 0;

            int a0 = 0;
            int m0 = 0;

            int a1 = 0;
            int m1 = 0;

            switch (level)
            {
                case 1:
                    a0 = NC10120103V1Addresses.AUTH_LEVEL_1_B0_ADDR;
                    m0 = NC10120103V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
                    a1 = NC10120103V1Addresses.AUTH_LEVEL_1_B1_ADDR;
                    m1 = NC10120103V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
                    break;
                case 2:
                    a0 = NC10120103V1Addresses.AUTH_LEVEL_2_B0_ADDR;
                    m0 = NC10120103V1Addresses.AUTH_LEVEL_2_B0_OFFSET;
                    a1 = NC10120103V1Addresses.AUTH_LEVEL_2_B1_ADDR;
                    m1 = NC10120103V1Addresses.AUTH_LEVEL_2_B1_OFFSET;
                    break;
                default:
                    return new byte[2];
            }

            if (memory.ContainsAddress(a0))
            {
                Block b = memory.GetRegister(a0);
                b0 = b.GetByte(m0);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            if (memory.ContainsAddress(a1))
            {
                Block b = memory.GetRegister(a1);
                b1 = b.GetByte(m1);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            return new byte[] { b0, b1 };
        }

        /// <summary>
        /// Only a code of exactly authLength bytes with a level no higher than authLevels passes
        /// the guard; levels below 1 pass it but hit the switch default, so they also return
        /// without writing. A null code throws NullReferenceException at the length check.
        /// </summary>
        public void SetAuthKey(int level, byte[] code)
        {
            // Level 2's bytes hold the total time, so only the driver's one level is written.
            if (code.Length != authLength || level > authLevels)
            {
                return;
            }

            Block block0 = null, block1 = null;

            int a0 = NC10120103V1Addresses.AUTH_LEVEL_1_B0_ADDR;
            int m0 = NC10120103V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
            int a1 = NC10120103V1Addresses.AUTH_LEVEL_1_B1_ADDR;
            int m1 = NC10120103V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
            switch (level)
            {
                case 1:
                    a0 = NC10120103V1Addresses.AUTH_LEVEL_1_B0_ADDR;
                    m0 = NC10120103V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
                    a1 = NC10120103V1Addresses.AUTH_LEVEL_1_B1_ADDR;
                    m1 = NC10120103V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
                    break;
                case 2:
                    a0 = NC10120103V1Addresses.AUTH_LEVEL_2_B0_ADDR;
                    m0 = NC10120103V1Addresses.AUTH_LEVEL_2_B0_OFFSET;
                    a1 = NC10120103V1Addresses.AUTH_LEVEL_2_B1_ADDR;
                    m1 = NC10120103V1Addresses.AUTH_LEVEL_2_B1_OFFSET;
                    break;
                default:
                    return;
            }

            // Both registers are fetched before either byte is set, so a missing second register
            // throws before the first block is changed or stored.
            if (memory.ContainsAddress(a0))
            {
                block0 = memory.GetRegister(a0);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            if (memory.ContainsAddress(a1))
            {
                block1 = memory.GetRegister(a1);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            block0.SetByte(code[0], m0);
            block1.SetByte(code[1], m1);

            memory.SetMemory(block0);
            memory.SetMemory(block1);

            // Listeners hear of the change only after both blocks are stored; the lot and serial
            // writers publish no such event.
            Ea.GetEvent<MemoryChangedEvent>().Publish(memory);
        }

        /// <summary>
        /// AocV1 and TimeOperationV1 have a lock level here; any other name returns 0.
        /// </summary>
        public int GetFeatureLockLevel(string featureClassName)
        {
            switch (featureClassName)
            {
                case "AocV1":
                    if (memory.ContainsAddress(NC10120103V1Addresses.AOC_AUTH_LEVEL_ADDR))
                    {
                        Block b = memory.GetRegister(NC10120103V1Addresses.AOC_AUTH_LEVEL_ADDR);
                        byte value = b.GetByte(NC10120103V1Addresses.AOC_AUTH_LEVEL_OFFSET);
                        // AocV1's level is read from the masked bits without a shift, while
                        // TimeOperationV1's field is shifted down by TIME_OP_AUTH_LEVEL_MSK_OFFSET
                        // after masking; for both names a missing register throws rather than
                        // returning 0.
                        value &= (byte)NC10120103V1Addresses.AOC_AUTH_LEVEL_MSK;
                        return value;
                    }
                    throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
                case "TimeOperationV1":
                    if (memory.ContainsAddress(NC10120103V1Addresses.TIME_OP_AUTH_LEVEL_ADDR))
                    {
                        Block b = memory.GetRegister(NC10120103V1Addresses.TIME_OP_AUTH_LEVEL_ADDR);
                        byte value = b.GetByte(NC10120103V1Addresses.TIME_OP_AUTH_LEVEL_OFFSET);
                        value &= (byte)NC10120103V1Addresses.TIME_OP_AUTH_LEVEL_MSK;
                        return value >> NC10120103V1Addresses.TIME_OP_AUTH_LEVEL_MSK_OFFSET;
                    }
                    throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
            return 0;
        }

        /// <summary>
        /// Read-modify-write of the fields GetFeatureLockLevel reads: clear the masked bits, then
        /// OR in level, shifted into position for TimeOperationV1. Bits of level that fall outside
        /// the mask are dropped and the byte's other bits are kept; any other name changes nothing.
        /// </summary>
        public void SetFeatureLockLevel(string featureClassName, int level)
        {
            switch (featureClassName)
            {
                case "AocV1":
                    if (memory.ContainsAddress(NC10120103V1Addresses.AOC_AUTH_LEVEL_ADDR))
                    {
                        Block b = memory.GetRegister(NC10120103V1Addresses.AOC_AUTH_LEVEL_ADDR);
                        byte value = b.GetByte(NC10120103V1Addresses.AOC_AUTH_LEVEL_OFFSET);
                        value &= (byte)~NC10120103V1Addresses.AOC_AUTH_LEVEL_MSK;
                        value |= (byte)((byte)level & NC10120103V1Addresses.AOC_AUTH_LEVEL_MSK);
                        b.SetByte(value, NC10120103V1Addresses.AOC_AUTH_LEVEL_OFFSET);
                        memory.SetMemory(b);
                        return;
                    }
                    throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;

                case "TimeOperationV1":
                    Block bt = memory.GetRegister(NC10120103V1Addresses.TIME_OP_AUTH_LEVEL_ADDR);
                    byte v = bt.GetByte(NC10120103V1Addresses.TIME_OP_AUTH_LEVEL_OFFSET);
                    v &= (byte)~NC10120103V1Addresses.TIME_OP_AUTH_LEVEL_MSK;
                    v |= (byte)((byte)(level << NC10120103V1Addresses.TIME_OP_AUTH_LEVEL_MSK_OFFSET) & NC10120103V1Addresses.TIME_OP_AUTH_LEVEL_MSK);
                    bt.SetByte(v, NC10120103V1Addresses.TIME_OP_AUTH_LEVEL_OFFSET);
                    memory.SetMemory(bt);
                    break;
            }
        }

        public void GetAocAuthorizationBitPosition(int level, out int address, out int offset, out int mask)
        {
            // this device has only one security level, so no bit position is returned
            address = 0;
            offset = 0;
            mask = 0;
        }

        /// <summary>
        /// True only when all three registers used by GetAOCCurrent and SetAOCCurrent are present.
        /// </summary>
        public bool IsAOCInitialized()
        {
            return memory.ContainsAddress(NC10120103V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR)
                   && memory.ContainsAddress(NC10120103V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR)
                   && memory.ContainsAddress(NC10120103V1Addresses.DUTY_CYCLE_IMAX_ADDR);
        }

        public bool IsAOCEnable()
        {
            return true;
        }

        /// <summary>
        /// Maps the duty-cycle tick count onto a straight line through (minTicks, iMin) and
        /// (maxTicks, iMax). With minTicks 100 and maxTicks 1400, slope is 1300/1300 = 1.0 and the
        /// offset is 2000 - 1400 = 600, so 500 ticks give 1100 mA.
        /// </summary>
        public int GetAOCCurrent()
        {
            // Read before the range check, so a missing duty-cycle register throws even when the
            // calibration is unusable.
            int currentIm = ReadDutyCycleIMax();
            int ticksRange = ReadCalMaxCurrentTicks() - ReadCalMinCurrentTicks();
            // A zero or negative tick range gives no usable line, so 0 is returned instead of
            // dividing by it.
            if (ticksRange > 0)
            {
                double slope = (iMax - iMin) / (double)ticksRange;
                double b = (iMax - (ReadCalMaxCurrentTicks() * slope));
                return (int)Math.Round(slope * currentIm + b);
            }
            else
                return 0;
        }

        /// <summary>
        /// Clamps value to iMin..iMax, then inverts the line from GetAOCCurrent. With the
        /// calibration above, 1100 mA gives (1100 - 600) / 1.0 = 500 ticks, and 2500 mA is first
        /// clamped to 2000 and gives 1400.
        /// </summary>
        public void SetAOCCurrent(int value)
        {
            if (value < iMin)
            {
                value = iMin;
            }

            if (value > iMax)
            {
                value = iMax;
            }

            int ticksRange = ReadCalMaxCurrentTicks() - ReadCalMinCurrentTicks();
            if (ticksRange > 0)
            {
                double slope = (iMax - iMin) / (double)ticksRange;
                double b = (iMax - (ReadCalMaxCurrentTicks() * slope));
                // Because value is clamped, the rounded result lies between the two calibration
                // tick counts and fits the 16-bit field that WriteDutyCycleIMax stores.
                int currentIm = (int)Math.Round((value - b) / slope);
                WriteDutyCycleIMax(currentIm);
            }
            // Published even when the tick range is unusable and nothing was written.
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
        /// 16-bit value with byte 3 high and byte 2 low; bytes 0xF4 at 2 and 0x01 at 3 give 0x01F4
        /// = 500 ticks.
        /// </summary>
        public int ReadDutyCycleIMax()
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.DUTY_CYCLE_IMAX_ADDR))
            {
                Block b = memory.GetRegister(NC10120103V1Addresses.DUTY_CYCLE_IMAX_ADDR);
                int value = ((b.GetByte(3) << 8) & 0xFF00) | (b.GetByte(2) & 0xFF);
                return value;
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// The parameter iMax hides the field of the same name inside this method and holds a raw
        /// tick count, not mA. Only bits 0-15 are stored, and bytes 0 and 1 of the block are left
        /// as they were.
        /// </summary>
        public void WriteDutyCycleIMax(int iMax)
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.DUTY_CYCLE_IMAX_ADDR))
            {
                Block b = memory.GetRegister(NC10120103V1Addresses.DUTY_CYCLE_IMAX_ADDR);
                b.SetByte((byte)((iMax >> 8) & 0xFF), 3);
                b.SetByte((byte)((iMax >> 0) & 0xFF), 2);
                memory.SetMemory(b);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// 16-bit tick count, low byte at the B0 offset and high byte at the B1 offset;
        /// GetAOCCurrent treats it as the point where the current equals iMin.
        /// </summary>
        public int ReadCalMinCurrentTicks()
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR))
            {
                Block b = memory.GetRegister(NC10120103V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR);
                int value = ((b.GetByte(NC10120103V1Addresses.CAL_MIN_CURRENT_TICKS_B1_OFFSET) << 8) & 0xFF00) | (b.GetByte(NC10120103V1Addresses.CAL_MIN_CURRENT_TICKS_B0_OFFSET) & 0xFF);
                return value;
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Writes only the two tick bytes back into the fetched block, so the block's other bytes
        /// are kept; bits above 15 are dropped.
        /// </summary>
        public void WriteCalMinCurrentTicks(int data)
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR))
            {
                Block b = memory.GetRegister(NC10120103V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR);
                b.SetByte((byte)((data >> 8) & 0xFF), NC10120103V1Addresses.CAL_MIN_CURRENT_TICKS_B1_OFFSET);
                b.SetByte((byte)((data >> 0) & 0xFF), NC10120103V1Addresses.CAL_MIN_CURRENT_TICKS_B0_OFFSET);
                memory.SetMemory(b);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Same layout as the minimum, at the max-ticks offsets; GetAOCCurrent treats it as the
        /// point where the current equals iMax.
        /// </summary>
        public int ReadCalMaxCurrentTicks()
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR))
            {
                Block b = memory.GetRegister(NC10120103V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR);
                int value = ((b.GetByte(NC10120103V1Addresses.CAL_MAX_CURRENT_TICKS_B1_OFFSET) << 8) & 0xFF00) | (b.GetByte(NC10120103V1Addresses.CAL_MAX_CURRENT_TICKS_B0_OFFSET) & 0xFF);
                return value;
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Writes only the two tick bytes, keeping the rest of the block; bits above 15 are
        /// dropped.
        /// </summary>
        public void WriteCalMaxCurrentTicks(int data)
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR))
            {
                Block b = memory.GetRegister(NC10120103V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR);
                b.SetByte((byte)((data >> 8) & 0xFF), NC10120103V1Addresses.CAL_MAX_CURRENT_TICKS_B1_OFFSET);
                b.SetByte((byte)((data >> 0) & 0xFF), NC10120103V1Addresses.CAL_MAX_CURRENT_TICKS_B0_OFFSET);
                memory.SetMemory(b);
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
        /// The count is bytes 2 (low) and 3 (high) of this register; bytes 0 and 1 of the same
        /// register hold part of the operating time.
        /// </summary>
        public int ReadOnOffCount()
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.ON_OFF_COUNT_ADDR))
            {
                Block b = memory.GetRegister(NC10120103V1Addresses.ON_OFF_COUNT_ADDR);
                return (((b.GetByte(3) << 8) & 0xFF00) | (b.GetByte(2) & 0xFF));
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Changes only bytes 2 and 3, leaving the operating-time bytes 0 and 1 intact; counts
        /// above 65535 lose their upper bits.
        /// </summary>
        public void WriteOnOffCount(int count)
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.ON_OFF_COUNT_ADDR))
            {
                Block b = memory.GetRegister(NC10120103V1Addresses.ON_OFF_COUNT_ADDR);
                b.SetByte((byte)(count & 0xFF), 2);
                b.SetByte((byte)((count >> 8) & 0xFF), 3);
                memory.SetMemory(b);
            }
            else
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
        /// The int cast truncates any fraction before storing.
        /// </summary>
        public void SetTotalOperatingTime(double time)
        {
            WriteTotalOperatingTime((int)time);
        }

        /// <summary>
        /// Both times are read before either is written. For total 100 and operating 10.5,
        /// operating becomes 0 and total becomes 110, because the cast drops the .5.
        /// </summary>
        public void ResetOperatingTime()
        {
            // reset transfers actual operation time to total operation time

            double previous = GetTotalOperatingTime();
            previous += GetOperatingTime();

            WriteOperatingTime(0.0);
            WriteTotalOperatingTime((int)previous);
        }

        /// <summary>
        /// Each stored byte holds one nibble encoded with ECC.Ecc_gen and is decoded with
        /// ECC.Ecc_corr. Two bytes of the on/off register give an 8-bit value whose top 2 bits are
        /// the low bits of the whole part and whose low 6 bits are sixtieths; four bytes of the
        /// time register give the whole part divided by 4. Returns 0.0 unless both registers exist.
        /// </summary>
        public double ReadOperatingTime()
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.OPERATING_TIME_ADDR) && memory.ContainsAddress(NC10120103V1Addresses.ON_OFF_COUNT_ADDR))
            {
                Block bd = memory.GetRegister(NC10120103V1Addresses.OPERATING_TIME_ADDR);
                Block bd2 = memory.GetRegister(NC10120103V1Addresses.ON_OFF_COUNT_ADDR);
                int ppm = ECC.Ecc_corr(bd2.GetByte(1) & 0xFF) << 4 | ECC.Ecc_corr(bd2.GetByte(0) & 0xFF);
                int corrected = (ECC.Ecc_corr(bd.GetByte(3) & 0xFF ) << 12) | (ECC.Ecc_corr(bd.GetByte(2) & 0xFF) << 8) | (ECC.Ecc_corr(bd.GetByte(1) & 0xFF) << 4) | ECC.Ecc_corr(bd.GetByte(0) & 0xFF);
                // Example: a time nibble value of 2 and an 8-bit value of 0x9E (158) give 2 * 4 +
                // (158 >> 6 = 2) = 10, plus (158 & 0x3F = 30) / 60 = 0.5, so 10.5.
                corrected = corrected * 4 + ((ppm >> 6));
                return (double)(corrected + ((ppm & 0x3F) / 60.0));
            }
            else
                return 0.0;
        }

        /// <summary>
        /// Inverse of ReadOperatingTime, touching only bytes 0 and 1 of the on/off register so the
        /// count in bytes 2 and 3 survives. The whole part keeps 16 bits after division by 4, so
        /// values above 262143 lose their high bits. Nothing happens unless both registers exist.
        /// </summary>
        public void WriteOperatingTime(double time)
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.OPERATING_TIME_ADDR) && memory.ContainsAddress(NC10120103V1Addresses.ON_OFF_COUNT_ADDR))
            {
                int intTime = (int)time;
                // The fraction is truncated to whole sixtieths, so 10.51 gives (int)30.6 = 30 and
                // reads back as 10.5.
                int decTime = (int)((time - intTime) * 60.0);
                // Packs the two low bits of the whole part above the 6-bit fraction: for 10.5, 30
                // | (2 << 6) = 158, and the whole part stored becomes 10 / 4 = 2.
                decTime = (decTime & 0xFF) | ((intTime & 0x3) << 6);
                intTime = intTime / 4;

                Block bd2 = memory.GetRegister(NC10120103V1Addresses.ON_OFF_COUNT_ADDR);
                bd2.SetByte((byte)ECC.Ecc_gen((decTime >> 0) & 0x0F), 0);
                bd2.SetByte((byte)ECC.Ecc_gen((decTime >> 4) & 0x0F), 1);

                Block bd = memory.GetRegister(NC10120103V1Addresses.OPERATING_TIME_ADDR);
                bd.SetByte((byte)ECC.Ecc_gen((intTime >> 0) & 0x0F), 0);
                bd.SetByte((byte)ECC.Ecc_gen((intTime >> 4) & 0x0F), 1);
                bd.SetByte((byte)ECC.Ecc_gen((intTime >> 8) & 0x0F), 2);
                bd.SetByte((byte)ECC.Ecc_gen((intTime >> 12) & 0x0F), 3);

                memory.SetMemory(bd2);
                memory.SetMemory(bd);
            }
        }

        /// <summary>
        /// 18-bit value: the top two bits of byte 1 in the B2 register give bits 16-17, and bytes 3
        /// and 2 of the B0 register give bits 8-15 and 0-7. Byte 1 = 0x40, byte 3 = 0x86 and byte 2
        /// = 0xA0 give 0x186A0 = 100000. Returns 0.0 unless both registers exist.
        /// </summary>
        public double ReadTotalOperatingTime()
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.TOTAL_TIME_B0_ADDR) && memory.ContainsAddress(NC10120103V1Addresses.TOTAL_TIME_B2_ADDR))
            {
                Block bd = memory.GetRegister(NC10120103V1Addresses.TOTAL_TIME_B2_ADDR);
                Block bd2 = memory.GetRegister(NC10120103V1Addresses.TOTAL_TIME_B0_ADDR);
                int fix = ((bd.GetByte(1) & 0xC0) >> 6);
                int byte1 = (bd2.GetByte(2) & 0xFF);
                int byte2 = (bd2.GetByte(3) & 0xFF);
                return ((fix << 16) | (byte2 << 8) | (byte1));
            }
            else
                return 0.0;
        }

        /// <summary>
        /// Keeps the low 6 bits of byte 1 in the B2 register and replaces only its top two; time
        /// bits above 17 are dropped. Nothing happens unless both registers exist.
        /// </summary>
        public void WriteTotalOperatingTime(int time)
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.TOTAL_TIME_B0_ADDR) && memory.ContainsAddress(NC10120103V1Addresses.TOTAL_TIME_B2_ADDR))
            {
                Block bd = memory.GetRegister(NC10120103V1Addresses.TOTAL_TIME_B2_ADDR);
                Block bd2 = memory.GetRegister(NC10120103V1Addresses.TOTAL_TIME_B0_ADDR);

                int b1 = ((bd.GetByte(1) & 0x3F) | (((time >> 16) & 0x3) << 6));
                int byte1 = (time & 0xFF);
                int byte2 = ((time >> 8) & 0xFF);
                bd.SetByte((byte)(b1 & 0xFF), 1);
                bd2.SetByte((byte)(byte1), 2);
                bd2.SetByte((byte)(byte2), 3);
                memory.SetMemory(bd);
                memory.SetMemory(bd2);
            }
        }

        /// <summary>
        /// Stores an 8-bit checksum of the bytes gathered by GetDataForCrc.
        /// </summary>
        public override void UpdateCrc()
        {
            WriteCRC(Crc8.ComputeChecksum(GetDataForCrc()));
        }

        public override Block GetCrcBlock()
        {
            return memory.GetRegister(NC10120103V1Addresses.CRC_ADDR);
        }

        /// <summary>
        /// Registers covered by the checksum, in the order their bytes are concatenated; a new list
        /// is built on each call.
        /// </summary>
        public override List<int> GetCrcRequiredDataAdresses()
        {
            return new List<int> { 0, 4, 5, 6, 7, 8, 11 };
        }

        /// <summary>
        /// Concatenates memory.BlockSize bytes from each listed register in list order.
        /// </summary>
        public override byte[] GetDataForCrc()
        {
            List<byte> data = new List<byte>();
            foreach (int address in GetCrcRequiredDataAdresses())
            {
                byte a = (byte)address;
                if (memory.ContainsAddress(a))
                {
                    Block b = memory.GetRegister(a);
                    for (int i = 0; i < memory.BlockSize; i++)
                    {
                        // Inside the CRC register the checksum byte itself is left out, so the
                        // stored checksum never covers its own value; the register's other bytes
                        // are included.
                        if (a != NC10120103V1Addresses.CRC_ADDR)
                        {
                            data.Add(b.GetByte(i));
                        }
                        else
						{
                            if (i != NC10120103V1Addresses.CRC_OFFSET)
                            {
                                data.Add(b.GetByte(i));
                            }
                        }
                    }
                }
                else
                {
                    // Any missing register makes the whole result null rather than a partial
                    // array.
                    return null;
                }
            }
            return data.ToArray();
        }

        protected override byte GetCrc(out bool valid, bool backup)
        {
            return ReadCRC(out valid, backup);
        }

        public override bool CRCValid()
        {
            return CRCValid(GetDataForCrc(), false);
        }

        /// <summary>
        /// Returns false for null data or when ReadCRC reports no stored checksum; with backup true
        /// ReadCRC always reports invalid, so this returns false. Otherwise CrcChecker.CheckCrc
        /// compares the stored byte with the data.
        /// </summary>
        public override bool CRCValid(byte[] data, bool backup)
        {
            if (data == null)
            {
                return false;
            }
            bool crcValid = false;
            GetCrc(out crcValid, backup);
            if (data == null || !crcValid)
            {
                return false;
            }

            return CrcChecker.CheckCrc(GetCrc(out crcValid, backup), data);
        }

        public override void GetCRCLocalization(out int blockAddres, out int bytePosition)
        {
            blockAddres = NC10120103V1Addresses.CRC_ADDR;
            bytePosition = NC10120103V1Addresses.CRC_OFFSET;
        }

        /// <summary>
        /// Backup requests always come back invalid with 0, matching HasBackup returning false;
        /// otherwise valid only when the CRC register exists.
        /// </summary>
        internal byte ReadCRC(out bool valid, bool backup)
        {
            if (backup)
            {
                valid = false;
                return 0;
            }
            else
            {
                if (memory.ContainsAddress(NC10120103V1Addresses.CRC_ADDR))
                {
                    valid = true;
                    return memory.GetRegister(NC10120103V1Addresses.CRC_ADDR).GetByte(NC10120103V1Addresses.CRC_OFFSET);
                }
                else
                {
                    valid = false;
                    return 0;
                }
            }
        }

        /// <summary>
        /// Does nothing when the CRC register is absent, so the stored checksum is left as it was.
        /// </summary>
        internal void WriteCRC(byte crc)
        {
            if (memory.ContainsAddress(NC10120103V1Addresses.CRC_ADDR))
            {
                Block b = memory.GetRegister(NC10120103V1Addresses.CRC_ADDR);
                b.SetByte(crc, NC10120103V1Addresses.CRC_OFFSET);
                memory.SetMemory(b);
            }
        }

        /// <summary>
        /// Builds a memory image of 13 four-byte blocks with fixed contents, addresses 12 down to
        /// 0. UpdateCrc runs after every block is set because GetDataForCrc returns null while any
        /// covered register is absent. The event is published with a null Memory rather than the
        /// memory object.
        /// </summary>
        public override void FillVirtualDevice()
        {
            memory.SetMemory(new Block(12, new byte[4]));
            memory.SetMemory(new Block(11, new byte[4] { 0, 0, 0x98, 0x0A }));
            memory.SetMemory(new Block(10, new byte[4]));
            memory.SetMemory(new Block(9, new byte[4]));
            memory.SetMemory(new Block(8, new byte[4]));
            memory.SetMemory(new Block(7, new byte[4] { 0xF3, 0x00, 0xD2, 0x08 }));
            memory.SetMemory(new Block(6, new byte[4] { 0x9F, 0x02, 0x00, 0x00 }));
            memory.SetMemory(new Block(5, new byte[4]));
            memory.SetMemory(new Block(4, new byte[4] { 0xE1, 0x74, 0x4D, 0x13 }));
            memory.SetMemory(new Block(3, new byte[4]));
            memory.SetMemory(new Block(2, new byte[4] { 0xF0, 0xF1, 0xF2, 0xF3 }));
            memory.SetMemory(new Block(1, new byte[4] { 0xF4, 0xF5, 0xF6, 0xF7 }));
            memory.SetMemory(new Block(0, new byte[4] { 0xFF, 0xFF, 0x9F, 0x02 }));
            UpdateCrc();
            Ea.GetEvent<MemoryChangedEvent>().Publish((Memory)null);
        }

        /// <summary>
        /// Decides by the feature's InterfaceName: the auth, AOC, on/off count and time operation
        /// interfaces are protectable, while the traceability entry and any unlisted name are not.
        /// </summary>
        public override bool IsFeatureProtectable(FeatureBase feature)
        {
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

        /// <summary>
        /// Time operation needs the on/off count register too, because bytes 0 and 1 there hold the
        /// low bits and fraction of the operating time. Unknown interface names get an empty list.
        /// </summary>
        public override List<int> GetReadRequiredFeatureDataAdresses(FeatureBase feature)
        {
            switch (feature.InterfaceName)
            {
                case "IAuth": return new List<int> { NC10120103V1Addresses.BIT_FIELD_ADDR, NC10120103V1Addresses.AUTH_LEVEL_1_B0_ADDR };
                case "ITraceability": return new List<int> { NC10120103V1Addresses.LOT_NUMBER_B0_ADDR, NC10120103V1Addresses.SERIAL_NUMBER_B0_ADDR };
                case "IAocV1": return new List<int> { NC10120103V1Addresses.PWM_PERIOD_IMAX_ADDR, NC10120103V1Addresses.DUTY_CYCLE_IMAX_ADDR };
                case "IOnOffCountV1": return new List<int> { NC10120103V1Addresses.ON_OFF_COUNT_ADDR };
                case "ITimeOperationV1": return new List<int> { NC10120103V1Addresses.OPERATING_TIME_ADDR, NC10120103V1Addresses.ON_OFF_COUNT_ADDR };
                default: return new List<int> { };
            }
        }

        /// <summary>
        /// The same address lists as GetReadRequiredFeatureDataAdresses, built separately, so a
        /// change to one list leaves the other as it is.
        /// </summary>
        public override List<int> GetWriteRequiredFeatureDataAdresses(FeatureBase feature)
        {
            switch (feature.InterfaceName)
            {
                case "IAuth": return new List<int> { NC10120103V1Addresses.BIT_FIELD_ADDR, NC10120103V1Addresses.AUTH_LEVEL_1_B0_ADDR };
                case "ITraceability": return new List<int> { NC10120103V1Addresses.LOT_NUMBER_B0_ADDR, NC10120103V1Addresses.SERIAL_NUMBER_B0_ADDR };
                case "IAocV1": return new List<int> { NC10120103V1Addresses.PWM_PERIOD_IMAX_ADDR, NC10120103V1Addresses.DUTY_CYCLE_IMAX_ADDR };
                case "IOnOffCountV1": return new List<int> { NC10120103V1Addresses.ON_OFF_COUNT_ADDR };
                case "ITimeOperationV1": return new List<int> { NC10120103V1Addresses.OPERATING_TIME_ADDR, NC10120103V1Addresses.ON_OFF_COUNT_ADDR };
                default: return new List<int> { };
            }
        }
        /// <summary>
        /// This device keeps no backup copy: the backup members return false or empty, and ReadCRC
        /// reports backup requests as invalid.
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
            List<byte> data = new List<byte>();

            return data.ToArray();
        }

        public override bool RestoreFromBackup()
        {
            return false;
        }

    }
}
