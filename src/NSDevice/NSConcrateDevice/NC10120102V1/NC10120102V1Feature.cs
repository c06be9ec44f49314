/*
 * Maps one device's register memory onto authentication keys, lot and serial numbers, an output
 * current in mA, an on/off count, operating times and a CRC byte, by reading and writing bit
 * fields inside blocks fetched with memory.GetRegister and stored back with memory.SetMemory. Each
 * accessor first checks memory.ContainsAddress and then either throws
 * Memory.EXCEPTION_NO_REGISTER_AVAILABLE or returns 0 or does nothing, depending on the method.
 * Some values share a register: lot and serial share one byte, and the on/off count register also
 * holds the low part of the operating time, so writers mask to keep the neighbour's bits. None of
 * the setters recompute the CRC; only UpdateCrc does, and FillVirtualDevice calls it after filling
 * memory.
 */
using mset.NSFeatures;
using mset.NSDevice.NSAuth;
using mset.NSFeatures.NSTraceability;
using mset.NSFeatures.NSAocV1;
using mset.NSFeatures.NSOnOffCountV1;
using System;
using System.Collections.Generic;
using mset.NSTools;
using mset.NSDevice.NSMemory;
using mset.NSFeatures.NSTimeOperationV1;
using mset.NSEventAggregator;

namespace mset.NSDevice.NSConcrateDevice.NC10120102V1
{
    /// <summary>
    /// Feature set for the NC10120102V1 device; the current range is fixed by the constructor and
    /// the register layout comes from NC10120102V1Addresses.
    /// </summary>
    class NC10120102V1Feature : DeviceFeatures, IAuth, ITraceability, IAocV1
    {
        /// <summary>
        /// how many bytes are needed for authentication
        /// </summary>
        private const int authLength = 2;
        /// <summary>
        /// current device has 1 level
        /// </summary>
        private const int authLevels = 1;

        /// <summary>
        /// Lower end of the output current in mA, 300. It is the current given to the calibrated
        /// minimum tick count and the floor that SetAOCCurrent clamps to.
        /// </summary>
        private readonly int iMin;

        /// <summary>
        /// Upper end of the output current in mA, 1000. It is the current given to the calibrated
        /// maximum tick count and the ceiling that SetAOCCurrent clamps to.
        /// </summary>
        private readonly int iMax;

        public NC10120102V1Feature(Device baseDev) : base(baseDev)
        {
            this.iMin = 300;
            this.iMax = 1000;
        }

        /// <summary>
        /// Decimal text of ReadLOTNumber, so an absent register gives "0".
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
        /// Builds a 28-bit lot number: the upper nibble of byte 0 gives bits 0-3, and bytes 1, 2
        /// and 3 give bits 4-11, 12-19 and 20-27. Returns 0 when the register is absent.
        /// </summary>
        public int ReadLOTNumber()
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.LOT_NUMBER_B0_ADDR))
            {

                Block lotBlock = this.memory.GetRegister(NC10120102V1Addresses.LOT_NUMBER_B0_ADDR);
                // Example: bytes {0x5A, 0x12, 0x00, 0x00} give 0x5 | 0x120 = 0x125 = 293; the low
                // nibble 0xA of byte 0 is not part of the lot.
                return ((lotBlock.GetByte(0)) >> 4 | ((lotBlock.GetByte(1) & 0xFF) << 4) | ((lotBlock.GetByte(2) & 0xFF) << 12) | ((lotBlock.GetByte(3) & 0xFF) << 20));
            }
            return 0;
        }        

        public void WriteLOTNumber(int lot)
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.LOT_NUMBER_B0_ADDR))
            {
                Block lotBlock = this.memory.GetRegister(NC10120102V1Addresses.LOT_NUMBER_B0_ADDR);
                int k = lotBlock.GetByte(NC10120102V1Addresses.LOT_NUMBER_B0_OFFSET);

                // Keeps the bits of the shared byte selected by SERIAL_NUMBER_B2_MSK, so the
                // serial number's top part survives, and then puts the lot's low 4 bits into the
                // upper nibble.
                k &= NC10120102V1Addresses.SERIAL_NUMBER_B2_MSK;
                k |= ((lot & 0x0F) << 4);
                lotBlock.SetByte((byte)k, 0);
                // The byte casts keep 8 bits each, so lot bits above bit 27 are dropped.
                lotBlock.SetByte((byte)(lot >> 4), 1);
                lotBlock.SetByte((byte)(lot >> 12), 2);
                lotBlock.SetByte((byte)(lot >> 20), 3);

                this.memory.SetMemory(lotBlock);
            }
        }

        /// <summary>
        /// Builds the serial number from the B0 block's low and middle bytes plus the masked shared
        /// byte of the B2 block shifted to bit 16. Returns 0 if either register is absent.
        /// </summary>
        public int ReadSerialNumber()
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.SERIAL_NUMBER_B2_ADDR) && memory.ContainsAddress(NC10120102V1Addresses.SERIAL_NUMBER_B0_ADDR))
            {
                Block serialB2Block = this.memory.GetRegister(NC10120102V1Addresses.SERIAL_NUMBER_B2_ADDR);
                Block serialB0Block = this.memory.GetRegister(NC10120102V1Addresses.SERIAL_NUMBER_B0_ADDR);
                return ((serialB0Block.GetByte(NC10120102V1Addresses.SERIAL_NUMBER_B0_OFFSET) & 0xFF) | ((serialB0Block.GetByte(NC10120102V1Addresses.SERIAL_NUMBER_B1_OFFSET) & 0xFF) << 8) | ((serialB2Block.GetByte(NC10120102V1Addresses.SERIAL_NUMBER_B2_OFFSET) & NC10120102V1Addresses.SERIAL_NUMBER_B2_MSK) << 16));
            }
            return 0;
        }

        public void WriteSerialNumber(int serial)
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.SERIAL_NUMBER_B2_ADDR) && memory.ContainsAddress(NC10120102V1Addresses.SERIAL_NUMBER_B0_ADDR))
            {
                Block serialB2Block = this.memory.GetRegister(NC10120102V1Addresses.SERIAL_NUMBER_B2_ADDR);
                Block serialB0Block = this.memory.GetRegister(NC10120102V1Addresses.SERIAL_NUMBER_B0_ADDR);
                int k = serialB2Block.GetByte(NC10120102V1Addresses.SERIAL_NUMBER_B2_OFFSET);
                
                // Keeps the lot bits of the shared byte and puts bits 16-19 of the serial into its
                // low nibble, so 20 bits of the serial are stored.
                k &= NC10120102V1Addresses.LOT_NUMBER_B0_MSK;
                k |= ((serial >> 16) & 0x0F);
                serialB2Block.SetByte((byte)(k & 0xFF), 0);
                // Example: serial 0x12345 puts 0x1 in the shared byte's low nibble, 0x23 in byte 3
                // and 0x45 in byte 2 of the B0 block.
                serialB0Block.SetByte((byte)((serial >> 8) & 0xFF), 3);
                serialB0Block.SetByte((byte)(serial & 0xFF), 2);
                this.memory.SetMemory(serialB2Block);
                this.memory.SetMemory(serialB0Block);
            }
        }

        #region IAuth Members

        public int GetAuthLevelsCount()
        {
            return authLevels;
        }

        public int GetKeyLength()
        {
            return authLength;
        }

        /// <summary>
        /// Returns false only when every key byte is 0. Levels other than 1 and 2 give a zero array
        /// and so report false, and a missing register throws through GetAuthKey.
        /// </summary>
        public bool IsKeyLevelPresent(int level)
        {
            byte[] b = GetAuthKey(level);
            foreach (byte bb in b)
            {
                if (bb > 0)
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// Levels 1 and 2 each read one byte from each of two registers. Any other level returns a
        /// zero-filled array without touching memory, and a missing register throws instead of
        /// returning a partial key.
        /// </summary>
        public byte[] GetAuthKey(int level)
        {
            byte c0 = 0;
            byte c1 = 0;
            int addr0 = 0;
            int off0 = 0;
            int addr1 = 0;
            int off1 = 0;
            switch (level)
            {
                case 1:
                    addr0 = NC10120102V1Addresses.AUTH_LEVEL_1_B0_ADDR;
                    off0 = NC10120102V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
                    addr1 = NC10120102V1Addresses.AUTH_LEVEL_1_B1_ADDR;
                    off1 = NC10120102V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
                    break;
                case 2:
                    addr0 = NC10120102V1Addresses.AUTH_LEVEL_2_B0_ADDR;
                    off0 = NC10120102V1Addresses.AUTH_LEVEL_2_B0_OFFSET;
                    addr1 = NC10120102V1Addresses.AUTH_LEVEL_2_B1_ADDR;
                    off1 = NC10120102V1Addresses.AUTH_LEVEL_2_B1_OFFSET;
                    break;
                default:
                    return new byte[authLength];
            }

            if (memory.ContainsAddress(addr0))
            {
                Block b = memory.GetRegister(addr0);
                c0 = b.GetByte(off0);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
            if(memory.ContainsAddress(addr1))
            {
                Block b = memory.GetRegister(addr1);
                c1 = b.GetByte(off1);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
            return new byte[authLength] { c0, c1 };
        }

        public void SetAuthKey(int level, byte[] code)
        {
            // A key of the wrong length, or for a level past the driver's one level, is ignored
            // silently: level 2's bytes hold the total time. A null key throws on Length.
            if (code.Length != authLength || level > authLevels)
                return;
            Block b0 = null;
            Block b1 = null;
            int addr0 = NC10120102V1Addresses.AUTH_LEVEL_1_B0_ADDR;
            int off0 = NC10120102V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
            int addr1 = NC10120102V1Addresses.AUTH_LEVEL_1_B1_ADDR;
            int off1 = NC10120102V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
            // After the guard above, only level 1 and levels below 1 get here. Levels below 1 fall
            // to the default and return with nothing written.
            switch (level)
            {
                case 1:
                    addr0 = NC10120102V1Addresses.AUTH_LEVEL_1_B0_ADDR;
                    off0 = NC10120102V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
                    addr1 = NC10120102V1Addresses.AUTH_LEVEL_1_B1_ADDR;
                    off1 = NC10120102V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
                    break;
                case 2:
                    addr0 = NC10120102V1Addresses.AUTH_LEVEL_2_B0_ADDR;
                    off0 = NC10120102V1Addresses.AUTH_LEVEL_2_B0_OFFSET;
                    addr1 = NC10120102V1Addresses.AUTH_LEVEL_2_B1_ADDR;
                    off1 = NC10120102V1Addresses.AUTH_LEVEL_2_B1_OFFSET;
                    break;
                default:
                    return;
            }

            if (memory.ContainsAddress(addr0))
            {
                b0 = memory.GetRegister(addr0);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
            if (memory.ContainsAddress(addr1))
            {
                b1 = memory.GetRegister(addr1);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            b0.SetByte(code[0], off0);
            b1.SetByte(code[1], off1);

            memory.SetMemory(b0);
            memory.SetMemory(b1);

            // The change event is published only after both bytes have been stored.
            Ea.GetEvent <MemoryChangedEvent>().Publish(memory);
        }
        #endregion

        #region Feature Locks

        /// <summary>
        /// AocV1 and TimeOperationV1 have a stored lock level. Every other feature reports 0.
        /// </summary>
        public int GetFeatureLockLevel(string featureClassName)
        {
            switch(featureClassName)
            {
                case "AocV1":
                    if (memory.ContainsAddress(NC10120102V1Addresses.AOC_AUTH_LEVEL_ADDR))
                    {
                        Block b = memory.GetRegister(NC10120102V1Addresses.AOC_AUTH_LEVEL_ADDR);
                        byte level = b.GetByte(NC10120102V1Addresses.AOC_AUTH_LEVEL_OFFSET);
                        // The AocV1 level is returned as masked, with no shift, while the
                        // TimeOperationV1 level below is also shifted down by
                        // TIME_OP_AUTH_LEVEL_MSK_OFFSET.
                        level &= (byte)NC10120102V1Addresses.AOC_AUTH_LEVEL_MSK;
                        return level;
                    }
                    else
                    {
                        throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
                    }
                case "TimeOperationV1":
                    if (memory.ContainsAddress(NC10120102V1Addresses.TIME_OP_AUTH_LEVEL_ADDR))
                    {
                        Block b = memory.GetRegister(NC10120102V1Addresses.TIME_OP_AUTH_LEVEL_ADDR);
                        byte level = b.GetByte(NC10120102V1Addresses.TIME_OP_AUTH_LEVEL_OFFSET);
                        level &= (byte)NC10120102V1Addresses.TIME_OP_AUTH_LEVEL_MSK;
                        return level >> NC10120102V1Addresses.TIME_OP_AUTH_LEVEL_MSK_OFFSET;
                    }
                    else
                    {
                        throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
                    }
                default:
                    return 0;
            }
            
        }

        /// <summary>
        /// Read-modify-write: clears the field's mask bits, ORs in the new level and so keeps the
        /// other bits of the byte. Level bits outside the mask are dropped, unknown feature names
        /// are ignored, and no change event is published.
        /// </summary>
        public void SetFeatureLockLevel(string featureClassName, int level)
        {
            Block b;
            byte v;
            switch (featureClassName)
            {
                case "AocV1":
                    if (memory.ContainsAddress(NC10120102V1Addresses.AOC_AUTH_LEVEL_ADDR))
                    {
                        Block blck = memory.GetRegister(NC10120102V1Addresses.AOC_AUTH_LEVEL_ADDR);
                        byte r = blck.GetByte(NC10120102V1Addresses.AOC_AUTH_LEVEL_OFFSET);
                        r &= (byte)~NC10120102V1Addresses.AOC_AUTH_LEVEL_MSK;
                        r |= (byte)((byte)level & NC10120102V1Addresses.AOC_AUTH_LEVEL_MSK);
                        blck.SetByte(r, NC10120102V1Addresses.AOC_AUTH_LEVEL_OFFSET);

                        memory.SetMemory(blck);
                        return;
                    }
                    else
                    {
                        throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
                    }
                case "TimeOperationV1":
                    // Unlike the AocV1 branch, no ContainsAddress check runs here, so an absent
                    // register is left to memory.GetRegister itself.
                    b = memory.GetRegister(NC10120102V1Addresses.TIME_OP_AUTH_LEVEL_ADDR);
                    v = b.GetByte(NC10120102V1Addresses.TIME_OP_AUTH_LEVEL_OFFSET);
                    v &= (byte)~NC10120102V1Addresses.TIME_OP_AUTH_LEVEL_MSK;
                    v |= (byte)((byte)(level << NC10120102V1Addresses.TIME_OP_AUTH_LEVEL_MSK_OFFSET) & NC10120102V1Addresses.TIME_OP_AUTH_LEVEL_MSK);
                    b.SetByte(v, NC10120102V1Addresses.TIME_OP_AUTH_LEVEL_OFFSET);

                    memory.SetMemory(b);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// All three outputs are set to 0 for any level.
        /// </summary>
        public void GetAocAuthorizationBitPosition(int level, out int address, out int offset, out int mask)
        {
            address = 0;
            offset = 0;
            mask = 0;
        }

        #endregion

        #region AOC

        /// <summary>
        /// True only when all three registers that the current conversion reads are present.
        /// </summary>
        public bool IsAOCInitialized()
        {
            return memory.ContainsAddress(NC10120102V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR)
                   && memory.ContainsAddress(NC10120102V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR)
                   && memory.ContainsAddress(NC10120102V1Addresses.DUTY_CYCLE_IMAX_ADDR);
        }

        public bool IsAOCEnable()
        {
            return true;
        }

        /// <summary>
        /// Maps the stored duty cycle linearly to mA, so the calibrated minimum ticks map to iMin
        /// and the maximum ticks to iMax. Returns 0 when the maximum is not above the minimum,
        /// which also avoids dividing by zero.
        /// </summary>
        public int GetAOCCurrent()
        {
            int dcMax = ReadDutyCycleIMax();
            int ticks = (ReadCalMaxCurrentTicks() - ReadCalMinCurrentTicks());
            if (ticks > 0)
            {
                // Example: minimum ticks 100 and maximum 800 give m = 700 / 700 = 1 and c = 1000 -
                // 800 = 200, so a duty cycle of 500 gives 700 mA.
                Double m = (Double)(iMax - iMin) / (Double)(ticks);
                Double c = (Double)iMax - (Double)ReadCalMaxCurrentTicks() * m;
                return (int)Math.Round(m * (Double)dcMax + c);
            }
            return 0;

        }

        /// <summary>
        /// Inverse of GetAOCCurrent: clamps the request to the iMin..iMax range, converts it to a
        /// duty-cycle value with the same line and stores it.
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

            int ticks = (ReadCalMaxCurrentTicks() - ReadCalMinCurrentTicks());

            if (ticks > 0)
            {
                Double m = (Double)(iMax - iMin) / (Double)(ticks);
                Double c = (Double)iMax - (Double)ReadCalMaxCurrentTicks() * m;


                // Example with the calibration above (m = 1, c = 200): 700 mA gives 500, and a
                // request of 1200 is clamped to 1000 and gives 800, the maximum tick count.
                int dcMax = (int)Math.Round(((Double)value - c) / m);
                WriteDutyCycleIMax(dcMax);
            }
            // Published even when the calibration span is not positive and nothing was written.
            Ea.GetEvent<MemoryChangedEvent>().Publish(memory);
        }


        public int GetAOCMinCurrent()
        {
            return this.iMin;
        }

        public int GetAOCMaxCurrent()
        {
            return this.iMax;
        }

        public string GetAOCUnit()
        {
            return "mA";
        }


        /// <summary>
        /// A 16-bit value, with byte 2 as the low byte and byte 3 as the high byte.
        /// </summary>
        public int ReadDutyCycleIMax()
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.DUTY_CYCLE_IMAX_ADDR))
            {
                Block block = memory.GetRegister(NC10120102V1Addresses.DUTY_CYCLE_IMAX_ADDR);
                int dutyCycle = ((block.GetByte(3)) << 8) & 0xFF00 | block.GetByte(2) & 0xFF;
                return dutyCycle;
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }            
        }

        /// <summary>
        /// The parameter iMax hides the field of the same name, so the argument, a duty-cycle value
        /// and not mA, is what gets written. Only its low 16 bits are kept, so -1 is stored as
        /// 0xFFFF.
        /// </summary>
        public void WriteDutyCycleIMax(int iMax)
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.DUTY_CYCLE_IMAX_ADDR))
            {
                Block block = memory.GetRegister(NC10120102V1Addresses.DUTY_CYCLE_IMAX_ADDR);
                block.SetByte((byte)((iMax >> 8) & 0xFF), 3);
                block.SetByte((byte)(iMax & 0xFF), 2);

                memory.SetMemory(block);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }            
        }

        /// <summary>
        /// A 16-bit value whose low and high bytes sit at the B0 and B1 offsets; the writer below
        /// splits the value the same way.
        /// </summary>
        public int ReadCalMinCurrentTicks()
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR))
            {
                Block block = memory.GetRegister(NC10120102V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR);
                int v = ((block.GetByte(NC10120102V1Addresses.CAL_MIN_CURRENT_TICKS_B1_OFFSET)) << 8) & 0xFF00 | block.GetByte(NC10120102V1Addresses.CAL_MIN_CURRENT_TICKS_B0_OFFSET) & 0xFF;
                return v;
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        public void WriteCalMinCurrentTicks(int data)
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR))
            {
                Block block = memory.GetRegister(NC10120102V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR);
                block.SetByte((byte)((data >> 8) & 0xFF), NC10120102V1Addresses.CAL_MIN_CURRENT_TICKS_B1_OFFSET);
                block.SetByte((byte)(data & 0xFF), NC10120102V1Addresses.CAL_MIN_CURRENT_TICKS_B0_OFFSET);
                memory.SetMemory(block);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// A 16-bit value whose low and high bytes sit at the B0 and B1 offsets, read the same way
        /// as the minimum and used by both current conversions.
        /// </summary>
        public int ReadCalMaxCurrentTicks()
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR))
            {
                Block block = memory.GetRegister(NC10120102V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR);
                int v = ((block.GetByte(NC10120102V1Addresses.CAL_MAX_CURRENT_TICKS_B1_OFFSET)) << 8) & 0xFF00 | (block.GetByte(NC10120102V1Addresses.CAL_MAX_CURRENT_TICKS_B0_OFFSET) & 0xFF);
                return v;
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        public void WriteCalMaxCurrentTicks(int data)
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR))
            {
                Block block = memory.GetRegister(NC10120102V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR);
                block.SetByte((byte)((data >> 8) & 0xFF), NC10120102V1Addresses.CAL_MAX_CURRENT_TICKS_B1_OFFSET);
                block.SetByte((byte)(data & 0xFF), NC10120102V1Addresses.CAL_MAX_CURRENT_TICKS_B0_OFFSET);
                memory.SetMemory(block);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        #endregion

        #region On/Off-Count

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
        /// The count is 16 bits in bytes 2 (low) and 3 (high). Bytes 0 and 1 of the same register
        /// hold the low part of the operating time, so WriteOnOffCount sets only bytes 2 and 3.
        /// </summary>
        public int ReadOnOffCount()
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.ON_OFF_COUNT_ADDR))
            {
                Block block = memory.GetRegister(NC10120102V1Addresses.ON_OFF_COUNT_ADDR);
                int v = (block.GetByte(3)) << 8 & 0xFF00 | block.GetByte(2) & 0xFF;
                return v;
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        public void WriteOnOffCount(int count)
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.ON_OFF_COUNT_ADDR))
            {
                Block block = memory.GetRegister(NC10120102V1Addresses.ON_OFF_COUNT_ADDR);
                block.SetByte((byte)(count & 0xFF), 2);
                block.SetByte((byte)((count >> 8) & 0xFF), 3);
                memory.SetMemory(block);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        #endregion

        #region Time Operation

        public double GetOperatingTime()
        {
            return ReadOperatingTime();
        }

        public double GetTotalOperatingTime()
        {
            return ReadTotalOperatingTime();
        }

        public void SetOperatingTime(Double time)
        {
            WriteOperatingTime(time);
        }

        /// <summary>
        /// The fraction is dropped, because the total is stored as a whole number.
        /// </summary>
        public void SetTotalOperatingTime(Double time)
        {
            WriteTotalOperatingTime((int)time);
        }

        /// <summary>
        /// Reads both times before writing either, because zeroing the operating time first would
        /// make it add nothing. Example: total 100 and operating 10.5 give total 110 and operating
        /// 0; the fraction of the sum is lost.
        /// </summary>
        public void ResetOperatingTime() {
            Double total = GetTotalOperatingTime();
            total += GetOperatingTime();
            WriteOperatingTime(0.0);
            WriteTotalOperatingTime((int)total);
        }

        /// <summary>
        /// Each stored byte is passed through ECC.Ecc_corr and used as a nibble. The on/off
        /// register gives 8 bits: the top 2 bits are the hours mod 4 and the low 6 bits are
        /// minutes. The operating time register gives 16 bits of hours divided by 4. Returns 0 if
        /// either register is absent.
        /// </summary>
        public double ReadOperatingTime()
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.OPERATING_TIME_ADDR) && memory.ContainsAddress(NC10120102V1Addresses.ON_OFF_COUNT_ADDR))
            {
                Block block1 = this.memory.GetRegister(NC10120102V1Addresses.OPERATING_TIME_ADDR);
                Block block2 = this.memory.GetRegister(NC10120102V1Addresses.ON_OFF_COUNT_ADDR);
                int value1 = (ECC.Ecc_corr(block2.GetByte(1) & 0xFF) << 4) | (ECC.Ecc_corr(block2.GetByte(0) & 0xFF));
                int value2 = (ECC.Ecc_corr(block1.GetByte(3) & 0xFF) << 12) | (ECC.Ecc_corr(block1.GetByte(2) & 0xFF) << 8) | (ECC.Ecc_corr(block1.GetByte(1) & 0xFF) << 4) | (ECC.Ecc_corr(block1.GetByte(0) & 0xFF));
                // Example: nibbles 0x9E and 2 give 2 * 4 + (0x9E >> 6 = 2) = 10 hours, plus (0x9E
                // & 0x3F = 30) / 60, which is 10.5.
                value2 = (value2 * 4) + (value1 >> 6);
                Double res = (Double)value2 + (Double)(value1 & 0x3F) / 60;
                return res;
            }
            return 0;

        }
        
        /// <summary>
        /// Splits the time into whole hours and whole minutes and writes each 4-bit nibble through
        /// ECC.Ecc_gen into its own byte. Writing does nothing if either register is absent.
        /// </summary>
        public void WriteOperatingTime(Double time)
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.OPERATING_TIME_ADDR) && memory.ContainsAddress(NC10120102V1Addresses.ON_OFF_COUNT_ADDR))
            {
                int i = (int)time;
                // The fraction is cut down to whole minutes, so 2.999 h stores 59 minutes.
                int j = (int)((time - i) * 60);
                // Example: 10.5 gives i = 10 and j = 30 | ((10 & 3) << 6) = 158 = 0x9E, and then i
                // = 10 / 4 = 2.
                j = j & 0xFF | ((i & 0x03) << 6);
                // Hours divided by 4 are kept in four nibbles, so times above 262143 hours lose
                // their high bits.
                i = i / 4;
                Block block1 = this.memory.GetRegister(NC10120102V1Addresses.ON_OFF_COUNT_ADDR);
                block1.SetByte((byte)ECC.Ecc_gen(j & 0xF), 0);
                block1.SetByte((byte)ECC.Ecc_gen((j >> 4) & 0xF), 1);
                Block block2 = this.memory.GetRegister(NC10120102V1Addresses.OPERATING_TIME_ADDR);
                block2.SetByte((byte)ECC.Ecc_gen(i & 0xF), 0);
                block2.SetByte((byte)ECC.Ecc_gen((i >> 4) & 0xF), 1);
                block2.SetByte((byte)ECC.Ecc_gen((i >> 8) & 0xF), 2);
                block2.SetByte((byte)ECC.Ecc_gen((i >> 12) & 0xF), 3);
                this.memory.SetMemory(block1);
                this.memory.SetMemory(block2);
            }
        }

        /// <summary>
        /// An 18-bit whole number: bits 16-17 come from the top two bits of byte 1 of the B2 block,
        /// and bytes 3 (high) and 2 (low) of the B0 block give the rest. Returns 0 if either
        /// register is absent.
        /// </summary>
        public double ReadTotalOperatingTime()
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.TOTAL_TIME_B0_ADDR) && this.memory.ContainsAddress(NC10120102V1Addresses.TOTAL_TIME_B2_ADDR))
            {
                Block block1 = this.memory.GetRegister(NC10120102V1Addresses.TOTAL_TIME_B2_ADDR);
                Block block2 = this.memory.GetRegister(NC10120102V1Addresses.TOTAL_TIME_B0_ADDR);
                int value1 = (block1.GetByte(1) & 0xC0) >> 6;
                int value2 = block2.GetByte(2) & 0xFF;
                int value3 = block2.GetByte(3) & 0xFF;
                return (value1 << 16) | ((value3 << 8) | value2);
            }
            return 0;
        }

        public void WriteTotalOperatingTime(int time)
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.TOTAL_TIME_B0_ADDR) && this.memory.ContainsAddress(NC10120102V1Addresses.TOTAL_TIME_B2_ADDR))
            {
                Block block1 = this.memory.GetRegister(NC10120102V1Addresses.TOTAL_TIME_B2_ADDR);
                Block block2 = this.memory.GetRegister(NC10120102V1Addresses.TOTAL_TIME_B0_ADDR);
                // Keeps the low 6 bits of the shared byte. Example: 70000 = 0x11170 stores 01 in
                // its top bits, 0x11 in byte 3 and 0x70 in byte 2, which read back as 65536 +
                // 4464.
                int v1 = (block1.GetByte(1) & 0x3F) | (((time >> 16) & 0x03) << 6);
                int v2 = (time) & 0xFF;
                int v3 = (time >> 8) & 0xFF;
                block1.SetByte((byte)v1, 1);
                block2.SetByte((byte)v2, 2);
                block2.SetByte((byte)v3, 3);
                this.memory.SetMemory(block1);
                this.memory.SetMemory(block2);
            }
        }

        #endregion


        #region Base Feature

        /// <summary>
        /// Recomputes the CRC from the current contents of the covered blocks and stores it in the
        /// CRC byte.
        /// </summary>
        public override void UpdateCrc()
        {
            WriteCRC(Crc8.ComputeChecksum(GetDataForCrc()));
        }

        public override Block GetCrcBlock()
        {
            return this.memory.GetRegister(NC10120102V1Addresses.CRC_ADDR);
        }

        public override List<int> GetCrcRequiredDataAdresses()
        {
            // Blocks covered by the checksum, in the order their bytes are joined.
            return new List<int>() { 0, 4, 5, 6, 7, 8, 11 };
        }

        /// <summary>
        /// Joins every byte of each covered block in list order, leaving out the CRC byte itself so
        /// the checksum does not cover its own value. Returns null as soon as any covered block is
        /// absent.
        /// </summary>
        public override byte[] GetDataForCrc()
        {
            List<Byte> res = new List<byte>();
            foreach (int i in GetCrcRequiredDataAdresses())
            {
                byte add = (byte)i;
                if (memory.ContainsAddress(add))
                {
                    Block b = memory.GetRegister(add);
                    for (int k = 0; k < memory.BlockSize; k++)
                    {
                        if ((add != NC10120102V1Addresses.CRC_ADDR) || (k != NC10120102V1Addresses.CRC_OFFSET))
                        {
                            res.Add(b.GetByte(k));
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            return res.ToArray();
        }

        protected override byte GetCrc(out bool valid, bool backup)
        {
            return (byte)ReadCRC(out valid, backup);
        }

        

        public override bool CRCValid()
        {
            return CRCValid(GetDataForCrc(), false);
        }

        /// <summary>
        /// A null data array fails. The first GetCrc call gives only the validity flag, and a
        /// missing CRC register or a backup request fails before the comparison.
        /// </summary>
        public override bool CRCValid(byte[] data, bool backup)
        {
            if (data == null)
            {
                return false;
            }
            bool valid;
            GetCrc(out valid, backup);
            if ((data == null) || (!valid))
                return false;

            return CrcChecker.CheckCrc(GetCrc(out valid, backup), data);
        }

        public override void GetCRCLocalization(out int blockAddres, out int bytePosition)
        {
            blockAddres = NC10120102V1Addresses.CRC_ADDR;
            bytePosition = NC10120102V1Addresses.CRC_OFFSET;
        }

        #endregion

        #region ReadOverloads

        /// <summary>
        /// With backup requested, returns 0 marked invalid, because this device keeps no backup
        /// copy.
        /// </summary>
        internal byte ReadCRC(out bool valid, bool backup)
        {
            if (backup)
            {
                valid = false;
                return 0;
            }

            if (memory.ContainsAddress(NC10120102V1Addresses.CRC_ADDR))
            {
                valid = true;
                return memory.GetRegister(NC10120102V1Addresses.CRC_ADDR).GetByte(NC10120102V1Addresses.CRC_OFFSET);
            }
            else
            {
                valid = false;
                return 0;
            }
        }

        #endregion

        #region WriteOverloads

        /// <summary>
        /// Does nothing when the CRC register is absent.
        /// </summary>
        internal void WriteCRC(byte crc)
        {
            if (memory.ContainsAddress(NC10120102V1Addresses.CRC_ADDR))
            {
                Block block = memory.GetRegister(NC10120102V1Addresses.CRC_ADDR);
                block.SetByte(crc, NC10120102V1Addresses.CRC_OFFSET);
                memory.SetMemory(block);
            }
        }

        #endregion

        /// <summary>
        /// Fills blocks 12 down to 0 with fixed 4-byte contents. UpdateCrc then runs after all of
        /// them, so the checksum matches the final bytes. Unlike the other publishers, this one
        /// sends null instead of memory.
        /// </summary>
        public override void FillVirtualDevice()
        {
            memory.SetMemory(new Block(12, new byte[4] { 0, 0, 0, 0 }));
            memory.SetMemory(new Block(11, new byte[4] { 0, 0, 152, 10 }));
            memory.SetMemory(new Block(10, new byte[4] { 0, 0, 0, 0 }));
            memory.SetMemory(new Block(9, new byte[4] { 0, 0, 0, 0 }));
            memory.SetMemory(new Block(8, new byte[4] { 0, 0, 0, 0 }));
            memory.SetMemory(new Block(7, new byte[4] { 243, 0, 210, 8 }));
            memory.SetMemory(new Block(6, new byte[4] { 159, 2, 0, 0 }));
            memory.SetMemory(new Block(5, new byte[4] { 0, 0, 0, 0 }));
            memory.SetMemory(new Block(4, new byte[4] { 193, 116, 77, 19 }));
            memory.SetMemory(new Block(3, new byte[4] { 0, 0, 0, 0 }));
            memory.SetMemory(new Block(2, new byte[4] { 240, 241, 242, 243 }));
            memory.SetMemory(new Block(1, new byte[4] { 244, 245, 246, 247 }));
            memory.SetMemory(new Block(0, new byte[4] { 255, 255, 159, 2 }));
            UpdateCrc();

            Ea.GetEvent<MemoryChangedEvent>().Publish(null);
        }

        #region backup & restore

        /// <summary>
        /// Every listed feature except ITraceability is protectable; unknown interfaces are not.
        /// </summary>
        public override bool IsFeatureProtectable(FeatureBase feature)
        {
            switch (feature.InterfaceName)
            {
                case nameof(IAuth):
                    return true;
                case nameof(ITraceability):
                    return false;
                case nameof(IAocV1):
                    return true;
                case nameof(IOnOffCountV1):
                    return true;
                case nameof(ITimeOperationV1):
                    return true;
                default:
                    return false;

            }
        }

        /// <summary>
        /// Register addresses a feature needs for reading; the write list below holds the same
        /// addresses for each feature.
        /// </summary>
        public override List<int> GetReadRequiredFeatureDataAdresses(FeatureBase feature)
        {
            switch (feature.InterfaceName)
            {
                case nameof(IAuth):
                    return new List<int>() {
                        NC10120102V1Addresses.BIT_FIELD_ADDR,
                        NC10120102V1Addresses.AUTH_LEVEL_1_B0_ADDR};
                case nameof(ITraceability):
                    return new List<int>() {
                        NC10120102V1Addresses.LOT_NUMBER_B0_ADDR,
                        NC10120102V1Addresses.SERIAL_NUMBER_B0_ADDR };
                case nameof(IAocV1):
                    return new List<int>() {
                        NC10120102V1Addresses.PWM_PERIOD_IMAX_ADDR,
                        NC10120102V1Addresses.DUTY_CYCLE_IMAX_ADDR
                    };
                case nameof(IOnOffCountV1):
                    return new List<int>() {
                        NC10120102V1Addresses.ON_OFF_COUNT_ADDR};
                // The on/off register is included because the low part of the operating time is
                // stored in it.
                case nameof(ITimeOperationV1):
                    return new List<int>() {
                        NC10120102V1Addresses.OPERATING_TIME_ADDR,
                        NC10120102V1Addresses.ON_OFF_COUNT_ADDR
                    };
                default:
                    return new List<int>();

            }
        }

        public override List<int> GetWriteRequiredFeatureDataAdresses(FeatureBase feature)
        {
            switch (feature.InterfaceName)
            {
                case nameof(IAuth):
                    return new List<int>() {
                            NC10120102V1Addresses.BIT_FIELD_ADDR,
                            NC10120102V1Addresses.AUTH_LEVEL_1_B0_ADDR};
                case nameof(ITraceability):
                    return new List<int>() {
                        NC10120102V1Addresses.LOT_NUMBER_B0_ADDR,
                        NC10120102V1Addresses.SERIAL_NUMBER_B0_ADDR};
                case nameof(IAocV1):
                    return new List<int>() {
                        NC10120102V1Addresses.PWM_PERIOD_IMAX_ADDR,
                        NC10120102V1Addresses.DUTY_CYCLE_IMAX_ADDR
                        };
                case nameof(IOnOffCountV1):
                    return new List<int>() {
                        NC10120102V1Addresses.ON_OFF_COUNT_ADDR};
                case nameof(ITimeOperationV1):
                    return new List<int>() {
                        NC10120102V1Addresses.OPERATING_TIME_ADDR,
                        NC10120102V1Addresses.ON_OFF_COUNT_ADDR
                    };
                default:
                    return new List<int>();

            }
        }

        /// <summary>
        /// The device keeps no backup copy: no backup addresses or data, and a restore reports
        /// failure.
        /// </summary>
        public override bool HasBackup()
        {
            return false;
        }

        public override List<int> GetBackupDataAdresses()
        {
            return new List<int>() {  };
        }

        public override byte[] GetBackupDataForCrc()
        {
            List<Byte> res = new List<byte>();
            

            return res.ToArray();
        }

        public override bool RestoreFromBackup()
        {
            return false;
        }

        #endregion
    }
}
