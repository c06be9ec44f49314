/*
 * Implements traceability numbers, authorization keys, adjustable output current (AOC) and
 * CRC/backup handling for one device model, on top of the block memory inherited from
 * DeviceFeatures. The register accessors share one pattern: check memory.ContainsAddress for the
 * block, fetch it with GetRegister, change bytes with SetByte, and hand it back through SetMemory,
 * using the layout in NC10120124V1Addresses. Several values share a block (serial number and
 * calibration min in 0x02; CRC, bit field and calibration max in 0x03), so each writer touches
 * only its own bytes or bits. Setting the current is a linear map between calibration ticks and
 * the PWM pulse width. The CRC covers blocks 0x00–0x05 plus the PWM block, while the backup copy
 * at 0x20–0x25 carries its own CRC, which gates restoring blocks 0x03–0x05.
 */
using System;
using mset.NSDevice.NSAuth;
using mset.NSDevice.NSMemory;
using mset.NSEventAggregator;
using mset.NSFeatures;
using mset.NSFeatures.NSAocV1;
using mset.NSFeatures.NSTraceability;
using mset.NSTools;
using System.Collections.Generic;

namespace mset.NSDevice.NSConcrateDevice.NC10120124V1
{
    internal class NC10120124V1Feature : DeviceFeatures, IAuth, ITraceability, IAocV1
    {
        #region Pola

        /// <summary>
        /// Each key is two bytes long; SetAuthKey ignores codes of any other length.
        /// </summary>
        private const int authLength = 2;
        /// <summary>
        /// This count is reported by GetAuthLevelsCount, and GetFeatureLockLevel returns it plus
        /// one (2) for features it does not map. GetAuthKey and SetAuthKey still accept levels 1–3.
        /// </summary>
        private const int authLevels = 1;

        /// <summary>
        /// Output current range, in the unit GetAOCUnit reports, fixed at 100–420 by the
        /// constructor; the AOC conversion maps calibration ticks onto this range.
        /// </summary>
        private readonly int iMin;
        private readonly int iMax;

        #endregion

        #region Konstruktory

        public NC10120124V1Feature(Device baseDev) : base(baseDev)
        {
            iMin = 100;
            iMax = 420;
        }

        #endregion

        #region ITracability

        /// <summary>
        /// Returns the lot number as decimal text, which is "0" when block 0x01 is missing.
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
        /// The lot number is 28 bits. Its lowest nibble is the high nibble of byte 0, and bytes 1,
        /// 2 and 3 follow at shifts 4, 12 and 20. For example, bytes 0x7_, 0x56, 0x34, 0x12 give
        /// 0x1234567. Byte indices are fixed at 0–3 here rather than taken from the OFFSET
        /// constants.
        /// </summary>
        public int ReadLOTNumber()
        {
            if (memory.ContainsAddress(NC10120124V1Addresses.LOT_NUMBER_B0_ADDR))
            {
                var block = memory.GetRegister(NC10120124V1Addresses.LOT_NUMBER_B0_ADDR);

                var lot = (block.GetByte(0) >> 4) |
                          ((block.GetByte(1) & 0xFF) << 4) |
                          ((block.GetByte(2) & 0xFF) << 12) |
                          ((block.GetByte(3) & 0xFF) << 20);

                return lot;
            }
            return 0;
        }

        public void WriteLOTNumber(int lot)
        {
            if (memory.ContainsAddress(NC10120124V1Addresses.LOT_NUMBER_B0_ADDR))
            {
                var block = memory.GetRegister(NC10120124V1Addresses.LOT_NUMBER_B0_ADDR);

                // Keeps the low nibble (serial bits 16–19, mask 0x0F) and puts lot bits 0–3 in the
                // high nibble. For example, lot 0x1234567 stores 0x7_ in byte 0, then 0x56, 0x34
                // and 0x12. Bits above 27 are dropped by the byte casts.
                int data = block.GetByte(NC10120124V1Addresses.LOT_NUMBER_B0_OFFSET);
                data &= NC10120124V1Addresses.SERIAL_NUMBER_B2_MSK;
                data |= ((lot & 0x0F) << 4);

                block.SetByte((byte) (data), 0);
                block.SetByte((byte) (lot >> 4), 1);
                block.SetByte((byte) (lot >> 12), 2);
                block.SetByte((byte) (lot >> 20), 3);

                memory.SetMemory(block);
            }
        }

        /// <summary>
        /// The serial number is 20 bits. Bytes 2 (low) and 3 of block 0x02 give bits 0–15, and the
        /// low nibble of byte 0 of block 0x01 gives bits 16–19. For example, 0xDE, 0xBC and nibble
        /// 0xA give 0xABCDE. Returns 0 if either block is missing.
        /// </summary>
        public int ReadSerialNumber()
        {
            if (memory.ContainsAddress(NC10120124V1Addresses.SERIAL_NUMBER_B2_ADDR) &&
                memory.ContainsAddress(NC10120124V1Addresses.SERIAL_NUMBER_B0_ADDR))
            {
                var block_2 = memory.GetRegister(NC10120124V1Addresses.SERIAL_NUMBER_B2_ADDR);
                var b = memory.GetRegister(NC10120124V1Addresses.SERIAL_NUMBER_B0_ADDR);
                var serial = (b.GetByte(NC10120124V1Addresses.SERIAL_NUMBER_B0_OFFSET) & 0xFF) |
                        ((b.GetByte(NC10120124V1Addresses.SERIAL_NUMBER_B1_OFFSET) & 0xFF) << 8) |
                        ((block_2.GetByte(NC10120124V1Addresses.SERIAL_NUMBER_B2_OFFSET) &
                          NC10120124V1Addresses.SERIAL_NUMBER_B2_MSK) << 16);

                return serial;
            }
            return 0;
        }

        public void WriteSerialNumber(int serial)
        {
            if (memory.ContainsAddress(NC10120124V1Addresses.SERIAL_NUMBER_B2_ADDR) &&
                memory.ContainsAddress(NC10120124V1Addresses.SERIAL_NUMBER_B0_ADDR))
            {
                var block_2 = memory.GetRegister(NC10120124V1Addresses.SERIAL_NUMBER_B2_ADDR);
                var b = memory.GetRegister(NC10120124V1Addresses.SERIAL_NUMBER_B0_ADDR);

                // Keeps the lot nibble (mask 0xF0) and replaces the low nibble with serial bits
                // 16–19; bits above 19 are discarded. Both blocks go back to memory, block 0x01
                // first.
                int blck2 = block_2.GetByte(NC10120124V1Addresses.SERIAL_NUMBER_B2_OFFSET);
                blck2 &= NC10120124V1Addresses.LOT_NUMBER_B0_MSK;
                blck2 |= (byte) ((serial >> 0x10) & 0x0F);

                block_2.SetByte((byte) (blck2 & 0xFF), 0);
                b.SetByte((byte) ((serial >> 8) & 0xFF), 3);
                b.SetByte((byte) (serial & 0xFF), 2);

                memory.SetMemory(block_2);
                memory.SetMemory(b);
            }
        }

        #endregion

        #region IAuth

        public int GetAuthLevelsCount()
        {
            return authLevels;
        }

        public int GetKeyLength()
        {
            return authLength;
        }

        /// <summary>
        /// Returns true as soon as one key byte is non-zero. An invalid level or a missing block
        /// makes GetAuthKey throw, and that exception propagates from here.
        /// </summary>
        public bool IsKeyLevelPresent(int level)
        {
            var key = GetAuthKey(level);
            foreach (var b in key)
            {
                if (b > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The level picks where the key is stored: level 1 is block 0x04 bytes 0–1, level 2 is
        /// block 0x04 bytes 2–3, and level 3 is block 0x05 bytes 0–1. Any other level throws, so
        /// the initial level-1 values are always replaced or never used.
        /// </summary>
        public byte[] GetAuthKey(int level)
        {
            byte authReg1 = 0;
            byte authReg2 = 0;

            var addressReg1 = NC10120124V1Addresses.AUTH_LEVEL_1_B0_ADDR;
            var offsetReg1 = NC10120124V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
            var addressReg2 = NC10120124V1Addresses.AUTH_LEVEL_1_B1_ADDR;
            var offsetReg2 = NC10120124V1Addresses.AUTH_LEVEL_1_B1_OFFSET;

            switch (level)
            {
                case 1:
                    addressReg1 = NC10120124V1Addresses.AUTH_LEVEL_1_B0_ADDR;
                    offsetReg1 = NC10120124V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
                    addressReg2 = NC10120124V1Addresses.AUTH_LEVEL_1_B1_ADDR;
                    offsetReg2 = NC10120124V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
                    break;
                case 2:
                    addressReg1 = NC10120124V1Addresses.AUTH_LEVEL_2_B0_ADDR;
                    offsetReg1 = NC10120124V1Addresses.AUTH_LEVEL_2_B0_OFFSET;
                    addressReg2 = NC10120124V1Addresses.AUTH_LEVEL_2_B1_ADDR;
                    offsetReg2 = NC10120124V1Addresses.AUTH_LEVEL_2_B1_OFFSET;
                    break;
                case 3:
                    addressReg1 = NC10120124V1Addresses.AUTH_LEVEL_3_B0_ADDR;
                    offsetReg1 = NC10120124V1Addresses.AUTH_LEVEL_3_B0_OFFSET;
                    addressReg2 = NC10120124V1Addresses.AUTH_LEVEL_3_B1_ADDR;
                    offsetReg2 = NC10120124V1Addresses.AUTH_LEVEL_3_B1_OFFSET;
                    break;
                default:
                    throw new Exception("Nie prawidłowy poziom zabezpieczeń [" + level + "]");
            }

            // Each key byte's block is checked on its own, and a missing block throws
            // Memory.EXCEPTION_NO_REGISTER_AVAILABLE instead of returning a partial key.
            if (memory.ContainsAddress(addressReg1))
            {
                var block = memory.GetRegister(addressReg1);
                authReg1 = (byte) ((block.GetByte(offsetReg1) & 0xFF));
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            if (memory.ContainsAddress(addressReg2))
            {
                var block = memory.GetRegister(addressReg2);
                authReg2 = (byte) ((block.GetByte(offsetReg2) & 0xFF));
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            byte[] reg = {authReg1, authReg2};
            return reg;
        }

        /// <summary>
        /// Writes code[0] and code[1] into the same locations GetAuthKey reads for that level. A
        /// code that is not exactly two bytes long returns without any change or error, while an
        /// invalid level throws.
        /// </summary>
        public void SetAuthKey(int level, byte[] code)
        {
            if (code.Length != authLength)
                return;

            Block block1 = null;
            Block block2 = null;

            var addressReg1 = NC10120124V1Addresses.AUTH_LEVEL_1_B0_ADDR;
            var offsetReg1 = NC10120124V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
            var addressReg2 = NC10120124V1Addresses.AUTH_LEVEL_1_B1_ADDR;
            var offsetReg2 = NC10120124V1Addresses.AUTH_LEVEL_1_B1_OFFSET;

            switch (level)
            {
                case 1:
                    addressReg1 = NC10120124V1Addresses.AUTH_LEVEL_1_B0_ADDR;
                    offsetReg1 = NC10120124V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
                    addressReg2 = NC10120124V1Addresses.AUTH_LEVEL_1_B1_ADDR;
                    offsetReg2 = NC10120124V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
                    break;
                case 2:
                    addressReg1 = NC10120124V1Addresses.AUTH_LEVEL_2_B0_ADDR;
                    offsetReg1 = NC10120124V1Addresses.AUTH_LEVEL_2_B0_OFFSET;
                    addressReg2 = NC10120124V1Addresses.AUTH_LEVEL_2_B1_ADDR;
                    offsetReg2 = NC10120124V1Addresses.AUTH_LEVEL_2_B1_OFFSET;
                    break;
                case 3:
                    addressReg1 = NC10120124V1Addresses.AUTH_LEVEL_3_B0_ADDR;
                    offsetReg1 = NC10120124V1Addresses.AUTH_LEVEL_3_B0_OFFSET;
                    addressReg2 = NC10120124V1Addresses.AUTH_LEVEL_3_B1_ADDR;
                    offsetReg2 = NC10120124V1Addresses.AUTH_LEVEL_3_B1_OFFSET;
                    break;
                default:
                    throw new Exception("Nieprawidłowy poziom zabezpieczeń [" + level + "]");
            }

            // Both blocks are fetched before any byte is set, so a missing block throws with
            // nothing modified.
            if (memory.ContainsAddress(addressReg1))
            {
                block1 = memory.GetRegister(addressReg1);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            if (memory.ContainsAddress(addressReg2))
            {
                block2 = memory.GetRegister(addressReg2);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }

            block1.SetByte(code[0], offsetReg1);
            block2.SetByte(code[1], offsetReg2);

            memory.SetMemory(block1);
            memory.SetMemory(block2);
        }

        /// <summary>
        /// Only AocV1 has a stored lock level, held in the low two bits of the bit-field byte
        /// (block 0x03 byte 1), so the value is 0–3. Any other name gets authLevels + 1, which is
        /// 2. For AocV1 with block 0x03 missing, the break reaches the throw below.
        /// </summary>
        public int GetFeatureLockLevel(string featureClassName)
        {
            switch (featureClassName)
            {
                case nameof(AocV1):
                    if (memory.ContainsAddress(NC10120124V1Addresses.AOC_AUTH_LEVEL_ADDR))
                    {
                        var block = memory.GetRegister(NC10120124V1Addresses.AOC_AUTH_LEVEL_ADDR);
                        var id = block.GetByte(NC10120124V1Addresses.AOC_AUTH_LEVEL_OFFSET);
                        id &= (byte) (NC10120124V1Addresses.AOC_AUTH_LEVEL_MSK);

                        return id;
                    }
                    break;
                default:
                    return GetAuthLevelsCount() + 1;
            }
            throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
        }

        public void SetFeatureLockLevel(string featureClassName, int level)
        {
            switch (featureClassName)
            {
                case nameof(AocV1):
                    if (memory.ContainsAddress(NC10120124V1Addresses.AOC_AUTH_LEVEL_ADDR))
                    {
                        var block = memory.GetRegister(NC10120124V1Addresses.AOC_AUTH_LEVEL_ADDR);
                        var id = block.GetByte(NC10120124V1Addresses.AOC_AUTH_LEVEL_OFFSET);

                        // Clears the two level bits ((byte)~0x03 is 0xFC) and ORs in level & 0x03,
                        // leaving the other bit-field bits unchanged. For example, level 5 stores
                        // 1. Unknown feature names return without change.
                        id &= (byte) ~(NC10120124V1Addresses.AOC_AUTH_LEVEL_MSK);
                        id |= (byte) (((byte) level) & (NC10120124V1Addresses.AOC_AUTH_LEVEL_MSK));

                        block.SetByte(id, NC10120124V1Addresses.AOC_AUTH_LEVEL_OFFSET);

                        memory.SetMemory(block);
                        return;
                    }
                    break;
                default:
                    return;
            }
            throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
        }

        #endregion

        #region IAocV1

        public void GetAocAuthorizationBitPosition(int level, out int address, out int offset, out int mask)
        {
            address = 0;
            offset = 0;
            mask = 0;
        }

        /// <summary>
        /// AOC needs both calibration blocks (0x02, 0x03) and the PWM block (0xF8). GetAOCCurrent
        /// and SetAOCCurrent throw through the calibration readers when those blocks are missing.
        /// </summary>
        public bool IsAOCInitialized()
        {
            return memory.ContainsAddress(NC10120124V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR)
                   && memory.ContainsAddress(NC10120124V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR)
                   && memory.ContainsAddress(NC10120124V1Addresses.PWM1_CONTROL_ADDR);
        }

        public List<int> GetAOCAddresses()
        {
            throw new NotImplementedException();
        }

        public bool IsAOCEnable()
        {
            return true;
        }

        /// <summary>
        /// A linear map whose result is mirrored. Example: with min ticks 200 and max ticks 1000, a
        /// = 800, p = 320/800 = 0.4, and offset = 420 − 1000·0.4 = 20. A pulse width of 300 gives
        /// round(120 + 20) = 140, so it returns 520 − 140 = 380. A larger pulse width means a
        /// smaller current. If max ticks do not exceed min ticks, it returns 0.
        /// </summary>
        public int GetAOCCurrent()
        {
            var pw = ReadPwm1PulseW();

            var a = ReadCalMaxCurrentTicks() - ReadCalMinCurrentTicks();
            if (a > 0)
            {
                double p = (iMax - iMin) / (double) a;
                var offset = iMax - ReadCalMaxCurrentTicks() * p;

                var value = (int) Math.Round((p * pw) + offset);
                return iMax + iMin - value;
            }

            return 0;
        }

        /// <summary>
        /// Inverse of GetAOCCurrent. The request is mirrored (520 − value) and then clamped to
        /// 100–420, which equals clamping the request itself. With the same calibration, 380
        /// becomes 140, giving pw = round((140 − 20)/0.4) = 300. A request of 50 becomes 470, is
        /// clamped to 420, and gives pw 1000, the max ticks. With a non-positive calibration span
        /// nothing is written, but the event below still fires.
        /// </summary>
        public void SetAOCCurrent(int value)
        {
            value = iMax + iMin - value;

            if (value < iMin)
            {
                value = iMin;
            }

            if (value > iMax)
            {
                value = iMax;
            }

            var a = ReadCalMaxCurrentTicks() - ReadCalMinCurrentTicks();

            if (a > 0)
            {
                double p = (iMax - iMin) / (double) a;
                double offset = iMax - ReadCalMaxCurrentTicks() * p;

                var pw = (int) Math.Round((value - offset) / p);
                WritePwm1PulseW(pw);
            }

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

        #endregion

        #region Własne

        /// <summary>
        /// Reads a 15-bit pulse width: byte 2 is the low byte and the low 7 bits of byte 3 are the
        /// high bits, with the enable bit 7 masked off. Returns 0 when the PWM block is missing.
        /// </summary>
        public int ReadPwm1PulseW()
        {
            if (memory.ContainsAddress(NC10120124V1Addresses.PWM1_CONTROL_ADDR))
            {
                var block = memory.GetRegister(NC10120124V1Addresses.PWM1_CONTROL_ADDR);
                byte b0 = block.GetByte(NC10120124V1Addresses.PWM1_PULSEW_B0_OFFSET);
                byte b1 = (byte) ((block.GetByte(NC10120124V1Addresses.PWM1_PULSEW_B1_OFFSET) &
                                   NC10120124V1Addresses.PWM1_PULSEW_B1_MSK));
                int res = (b1 << 8) | b0;
                return res;
            }
            return 0;
        }

        /// <summary>
        /// The parameter iMax is the pulse width and hides the field of the same name. Bits above
        /// 14 are dropped and bit 7 of byte 3 (the enable flag) is always set; for example, 300 =
        /// 0x12C writes 0x2C and 0x81. Unlike the reader, this throws when the block is missing.
        /// </summary>
        public void WritePwm1PulseW(int iMax)
        {
            if (memory.ContainsAddress(NC10120124V1Addresses.PWM1_CONTROL_ADDR))
            {
                var block = memory.GetRegister(NC10120124V1Addresses.PWM1_CONTROL_ADDR);
                var b0 = (byte) (iMax & 0xFF);
                var b1 = (byte) (((iMax >> 8) & 0x7F) | 0x80);

                block.SetByte(b0, NC10120124V1Addresses.PWM1_PULSEW_B0_OFFSET);
                block.SetByte(b1, NC10120124V1Addresses.PWM1_PULSEW_B1_OFFSET);
                memory.SetMemory(block);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Reads a little-endian 16-bit value from block 0x02, with byte 0 low and byte 1 high; it
        /// throws when the block is missing, which stops the AOC conversions.
        /// </summary>
        public int ReadCalMinCurrentTicks()
        {
            if (memory.ContainsAddress(NC10120124V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR))
            {
                var block = memory.GetRegister(NC10120124V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR);
                var value = ((block.GetByte(NC10120124V1Addresses.CAL_MIN_CURRENT_TICKS_B1_OFFSET) << 8) & 0xFF00) |
                            (block.GetByte(NC10120124V1Addresses.CAL_MIN_CURRENT_TICKS_B0_OFFSET) & 0xFF);
                return value;
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Stores the low 16 bits of data, high byte at offset 1 and low byte at offset 0; the
        /// serial bytes 2–3 of the block are left as they are.
        /// </summary>
        public void WriteCalMinCurrentTicks(int data)
        {
            if (memory.ContainsAddress(NC10120124V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR))
            {
                var block = memory.GetRegister(NC10120124V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR);
                block.SetByte((byte) ((data >> 8) & 0xFF), NC10120124V1Addresses.CAL_MIN_CURRENT_TICKS_B1_OFFSET);
                block.SetByte((byte) (data & 0xFF), NC10120124V1Addresses.CAL_MIN_CURRENT_TICKS_B0_OFFSET);
                memory.SetMemory(block);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Same 16-bit little-endian format, read from block 0x03 with byte 2 low and byte 3 high.
        /// </summary>
        public int ReadCalMaxCurrentTicks()
        {
            if (memory.ContainsAddress(NC10120124V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR))
            {
                var block = memory.GetRegister(NC10120124V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR);
                var value = ((block.GetByte(NC10120124V1Addresses.CAL_MAX_CURRENT_TICKS_B1_OFFSET) << 8) & 0xFF00) |
                            (block.GetByte(NC10120124V1Addresses.CAL_MAX_CURRENT_TICKS_B0_OFFSET) & 0xFF);
                return value;
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        /// <summary>
        /// Writes only bytes 2–3 of block 0x03, so the CRC and bit-field bytes keep their values;
        /// the CRC byte is not recomputed here.
        /// </summary>
        public void WriteCalMaxCurrentTicks(int data)
        {
            if (memory.ContainsAddress(NC10120124V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR))
            {
                var block = memory.GetRegister(NC10120124V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR);
                block.SetByte((byte) ((data >> 8) & 0xFF), NC10120124V1Addresses.CAL_MAX_CURRENT_TICKS_B1_OFFSET);
                block.SetByte((byte) (data & 0xFF), NC10120124V1Addresses.CAL_MAX_CURRENT_TICKS_B0_OFFSET);
                memory.SetMemory(block);
            }
            else
            {
                throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE;
            }
        }

        #endregion

        #region CRC

        /// <summary>
        /// Computes a CRC-8 over GetDataForCrc and stores it in byte 0 of block 0x03. Only the
        /// primary CRC is written; the backup CRC byte in block 0x23 is not touched.
        /// </summary>
        public override void UpdateCrc()
        {
            WriteCRC(Crc8.ComputeChecksum(GetDataForCrc()));
        }

        public override Block GetCrcBlock()
        {
            return memory.GetRegister(NC10120124V1Addresses.CRC_ADDR);
        }

        /// <summary>
        /// Blocks covered by the primary CRC: the six header blocks 0x00–0x05 and the PWM block
        /// 0xF8. Their order here is the order in which bytes are fed to the checksum.
        /// </summary>
        public override List<int> GetCrcRequiredDataAdresses()
        {
            var addresses = new List<int> {0x00, 0x01, 0x02, 0x03, 0x04, 0x05, NC10120124V1Addresses.PWM1_CONTROL_ADDR};

            return addresses;
        }

        /// <summary>
        /// Concatenates every byte of the listed blocks except the CRC byte itself. With 4-byte
        /// blocks that is 7·4 − 1 = 27 bytes. If any listed block is missing, the whole result is
        /// null.
        /// </summary>
        public override byte[] GetDataForCrc()
        {
            var data = new List<byte>();

            foreach (var address in GetCrcRequiredDataAdresses())
            {
                byte addressInByte = (byte) address;
                if (memory.ContainsAddress(addressInByte))
                {
                    Block actualBlock = memory.GetRegister(addressInByte);

                    for (int i = 0; i < memory.BlockSize; i++)
                    {
                        if (addressInByte != NC10120124V1Addresses.CRC_ADDR)
                        {
                            data.Add(actualBlock.GetByte(i));
                        }
                        else
                        {
                            if (i != NC10120124V1Addresses.CRC_OFFSET)
                            {
                                data.Add(actualBlock.GetByte(i));
                            }
                        }
                    }
                }
                else
                {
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
        /// Returns false when data is null or the stored CRC cannot be read. Otherwise it passes
        /// the stored byte (primary or backup, by the flag) and the data to CrcChecker.CheckCrc.
        /// </summary>
        public override bool CRCValid(byte[] data, bool backup)
        {
            if (data == null)
            {
                return false;
            }

            bool valid;
            GetCrc(out valid, backup);

            if (data == null || !valid)
            {
                return false;
            }

            return CrcChecker.CheckCrc(GetCrc(out valid, backup), data);
        }

        public override void GetCRCLocalization(out int blockAddres, out int bytePosition)
        {
            blockAddres = NC10120124V1Addresses.CRC_ADDR;
            bytePosition = NC10120124V1Addresses.CRC_OFFSET;
        }

        /// <summary>
        /// With backup set, it reads byte 0 of block 0x23, otherwise byte 0 of block 0x03. When the
        /// block is absent, or HasBackup is false for a backup read, valid is false and 0 is
        /// returned. Callers must check valid, because 0 is also a possible CRC value.
        /// </summary>
        internal byte ReadCRC(out bool valid, bool backup)
        {
            if (backup)
            {
                if (!HasBackup())
                {
                    valid = false;
                    return 0;
                }
                else if (memory.ContainsAddress(NC10120124V1Addresses.BACKUP_CRC_ADDR))
                {
                    valid = true;
                    return memory.GetRegister(NC10120124V1Addresses.BACKUP_CRC_ADDR)
                        .GetByte(NC10120124V1Addresses.BACKUP_CRC_OFFSET);
                }
                else
                {
                    valid = false;
                    return 0;
                }
            }
            else
            {
                if (memory.ContainsAddress(NC10120124V1Addresses.CRC_ADDR))
                {
                    valid = true;
                    return memory.GetRegister(NC10120124V1Addresses.CRC_ADDR)
                        .GetByte(NC10120124V1Addresses.CRC_OFFSET);
                }
                else
                {
                    valid = false;
                    return 0;
                }
            }
        }

        /// <summary>
        /// Does nothing when block 0x03 is missing, whereas the PWM and calibration writers throw.
        /// </summary>
        internal void WriteCRC(byte crc)
        {
            if (memory.ContainsAddress(NC10120124V1Addresses.CRC_ADDR))
            {
                Block block = memory.GetRegister(NC10120124V1Addresses.CRC_ADDR);
                block.SetByte(crc, NC10120124V1Addresses.CRC_OFFSET);
                memory.SetMemory(block);
            }
        }

        #endregion

        #region Implementacja metod abstrakcyjnych

        /// <summary>
        /// Loads fixed contents into the backup blocks 0x20–0x25, the header blocks 0x00–0x05 and
        /// the PWM block 0xF8. They are all set before UpdateCrc, because GetDataForCrc returns
        /// null if any covered block is missing. UpdateCrc then overwrites byte 0 of block 0x03,
        /// while the backup CRC byte in 0x23 keeps its literal value. The event is published with a
        /// null payload, whereas SetAOCCurrent passes the memory.
        /// </summary>
        public override void FillVirtualDevice()
        {
            memory.SetMemory(new Block(0xF8, new byte[] {0x40, 0x06, 0x65, 0x85}));
            memory.SetMemory(new Block(0x25, new byte[] {0x00, 0x00, 0x00, 0x00}));
            memory.SetMemory(new Block(0x24, new byte[] {0x00, 0x00, 0x00, 0x00}));
            memory.SetMemory(new Block(0x23, new byte[] {0x00, 0x00, 0x65, 0x05}));
            memory.SetMemory(new Block(0x22, new byte[] {0x51, 0x02, 0x00, 0x00}));
            memory.SetMemory(new Block(0x21, new byte[] {0x00, 0x00, 0x00, 0x00}));
            memory.SetMemory(new Block(0x20, new byte[] {0x81, 0x77, 0x4D, 0x13}));
            memory.SetMemory(new Block(0x05, new byte[] {0x00, 0x00, 0x00, 0x00}));
            memory.SetMemory(new Block(0x04, new byte[] {0x00, 0x00, 0x00, 0x00}));
            memory.SetMemory(new Block(0x03, new byte[] {0x00, 0x00, 0x65, 0x05}));
            memory.SetMemory(new Block(0x02, new byte[] {0x51, 0x02, 0x00, 0x00}));
            memory.SetMemory(new Block(0x01, new byte[] {0x00, 0x00, 0x00, 0x00}));
            memory.SetMemory(new Block(0x00, new byte[] {0x81, 0x77, 0x4D, 0x13}));
            UpdateCrc();

            Ea.GetEvent<MemoryChangedEvent>().Publish(null);
        }

        /// <summary>
        /// "ITraceability" is matched as a literal string and must equal exactly the InterfaceName
        /// the feature reports.
        /// </summary>
        public override bool IsFeatureProtectable(FeatureBase feature)
        {
            // IAuth and IAocV1 are protectable; ITraceability and every other interface name are
            // not.
            switch (feature.InterfaceName)
            {
                case nameof(IAuth):
                    return true;
                case "ITraceability":
                    return false;
                case nameof(IAocV1):
                    return true;
                default:
                    return false;
            }

        }

        /// <summary>
        /// Lists the blocks each feature's accessors read. IAuth uses the bit-field block 0x03 and
        /// the key blocks 0x04 and 0x05; ITraceability uses 0x01 and 0x02; IAocV1 uses calibration
        /// blocks 0x02 and 0x03 plus PWM 0xF8. Unknown names get an empty list.
        /// </summary>
        public override List<int> GetReadRequiredFeatureDataAdresses(FeatureBase feature)
        {
            switch (feature.InterfaceName)
            {
                case nameof(IAuth):
                    return new List<int>
                    {
                        NC10120124V1Addresses.BIT_FIELD_ADDR,
                        NC10120124V1Addresses.AUTH_LEVEL_1_B0_ADDR,
                        NC10120124V1Addresses.AUTH_LEVEL_3_B0_ADDR
                    };
                case "ITraceability":
                    return new List<int>
                    {
                        NC10120124V1Addresses.LOT_NUMBER_B0_ADDR,
                        NC10120124V1Addresses.SERIAL_NUMBER_B0_ADDR
                    };
                case nameof(IAocV1):
                    return new List<int>
                    {
                        NC10120124V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR,
                        NC10120124V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR,
                        NC10120124V1Addresses.PWM1_CONTROL_ADDR
                    };
                default:
                    return new List<int>();
            }
        }

        /// <summary>
        /// Matches the read lists except for IAocV1, whose only write target (SetAOCCurrent through
        /// WritePwm1PulseW) is the PWM block 0xF8.
        /// </summary>
        public override List<int> GetWriteRequiredFeatureDataAdresses(FeatureBase feature)
        {
            switch (feature.InterfaceName)
            {
                case nameof(IAuth):
                    return new List<int>
                    {
                        NC10120124V1Addresses.BIT_FIELD_ADDR,
                        NC10120124V1Addresses.AUTH_LEVEL_1_B0_ADDR,
                        NC10120124V1Addresses.AUTH_LEVEL_3_B0_ADDR
                    };
                case "ITraceability":
                    return new List<int>
                    {
                        NC10120124V1Addresses.LOT_NUMBER_B0_ADDR,
                        NC10120124V1Addresses.SERIAL_NUMBER_B0_ADDR
                    };
                case nameof(IAocV1):
                    return new List<int>
                    {
                        NC10120124V1Addresses.PWM1_CONTROL_ADDR
                    };
                default:
                    return new List<int>();
            }
        }

        #endregion

        #region Backup

        /// <summary>
        /// Always reports a backup, so ReadCRC with backup set goes on to look for block 0x23.
        /// </summary>
        public override bool HasBackup()
        {
            return true;
        }

        /// <summary>
        /// The backup region is 0x20–0x25, mirroring header blocks 0x00–0x05; the PWM block has no
        /// backup copy.
        /// </summary>
        public override List<int> GetBackupDataAdresses()
        {
            var addresses = new List<int>
            {
                NC10120124V1Addresses.BACKUP_OFFSET,
                NC10120124V1Addresses.BACKUP_OFFSET + 0x01,
                NC10120124V1Addresses.BACKUP_OFFSET + 0x02,
                NC10120124V1Addresses.BACKUP_OFFSET + 0x03,
                NC10120124V1Addresses.BACKUP_OFFSET + 0x04,
                NC10120124V1Addresses.BACKUP_OFFSET + 0x05,
            };

            return addresses;
        }

        /// <summary>
        /// Same scheme as GetDataForCrc but over the backup blocks, skipping the backup CRC byte
        /// (block 0x23 byte 0). That gives 6·4 − 1 = 23 bytes with 4-byte blocks, or null if any
        /// block is missing.
        /// </summary>
        public override byte[] GetBackupDataForCrc()
        {
            var data = new List<byte>();

            foreach (var address in GetBackupDataAdresses())
            {
                byte addressInByte = (byte) address;
                if (memory.ContainsAddress(addressInByte))
                {
                    Block actualBlock = memory.GetRegister(addressInByte);

                    for (int i = 0; i < memory.BlockSize; i++)
                    {
                        if (addressInByte != NC10120124V1Addresses.BACKUP_CRC_ADDR)
                        {
                            data.Add(actualBlock.GetByte(i));
                        }
                        else
                        {
                            if (i != NC10120124V1Addresses.BACKUP_CRC_OFFSET)
                            {
                                data.Add(actualBlock.GetByte(i));
                            }
                        }
                    }
                }
                else
                {
                    return null;
                }
            }

            return data.ToArray();
        }

        /// <summary>
        /// Restores only when the backup CRC byte is readable and matches the backup data. It then
        /// copies backup blocks 0x23–0x25 over 0x03–0x05, which hold the CRC, bit field,
        /// calibration max and auth keys. Blocks 0x00–0x02 are left as they are, and a missing
        /// source block is skipped while true is still returned. Block 0x03 receives the backup's
        /// CRC byte, and no new CRC is computed here.
        /// </summary>
        public override bool RestoreFromBackup()
        {
            bool b;
            bool crcMatches = CrcChecker.CheckCrc(GetCrc(out b, true), GetBackupDataForCrc());

            if (b && crcMatches)
            {
                var addresses = new List<Tuple<int, int>>
                {
                    new Tuple<int, int>(NC10120124V1Addresses.BACKUP_OFFSET + 0x03,
                        NC10120124V1Addresses.HEADER_ADDR + 0x03),
                    new Tuple<int, int>(NC10120124V1Addresses.BACKUP_OFFSET + 0x04,
                        NC10120124V1Addresses.HEADER_ADDR + 0x04),
                    new Tuple<int, int>(NC10120124V1Addresses.BACKUP_OFFSET + 0x05,
                        NC10120124V1Addresses.HEADER_ADDR + 0x05),
                };

                foreach (var address in addresses)
                {
                    if (memory.ContainsAddress(address.Item1))
                        memory.SetBlocksData(address.Item2, memory.GetRegister(address.Item1).GetData());
                }

                return true;
            }

            return false;
        }

        #endregion
    }
}
