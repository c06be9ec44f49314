/*
 * Describes the memory map of one device model and gives the model its memory geometry. Each field
 * group in NC10120124V1Addresses names three things: a 4-byte block address (ADDR), a byte index
 * inside that block (OFFSET) and a bit mask (MSK). NC10120124V1Feature reads and writes every
 * device value through these constants. NC10120124V1Base returns the block size and block count
 * for the DeviceBase abstract methods and sets the display name when it is constructed.
 */
namespace mset.NSDevice.NSConcrateDevice.NC10120124V1
{
    public static class NC10120124V1Addresses
    {
        /// <summary>
        /// All PWM1 fields live in block 0xF8. The period is in bytes 0–1 and the pulse width in
        /// bytes 2–3. Each is 15 bits wide, because bytes 1 and 3 keep only their low 7 bits (mask
        /// 0x7F).
        /// </summary>
        public static int PWM1_CONTROL_ADDR = 0xF8;
        public static int PWM1_PERIOD_B0_OFFSET = 0x0;
        public static int PWM1_PERIOD_B0_MSK = 0xFF;
        public static int PWM1_PERIOD_B1_OFFSET = 0x1;
        public static int PWM1_PERIOD_B1_MSK = 0x7F;
        public static int PWM1_PULSEW_B0_OFFSET = 0x2;
        public static int PWM1_PULSEW_B0_MSK = 0xFF;
        public static int PWM1_PULSEW_B1_OFFSET = 0x3;
        public static int PWM1_PULSEW_B1_MSK = 0x7F;
        /// <summary>
        /// The enable flag is bit 7 of the same byte that holds the pulse width's high bits, so a
        /// write to PWM1_PULSEW_B1 also decides this bit; WritePwm1PulseW always sets it.
        /// </summary>
        public static int PWM1_ENABLE_OFFSET = 0x3;
        public static int PWM1_ENABLE_MASK = 0x80;

        /// <summary>
        /// Backup blocks sit at the primary address plus 0x20. For example, the primary CRC block
        /// 0x03 has its copy at 0x23, which is BACKUP_CRC_ADDR.
        /// </summary>
        public static int BACKUP_OFFSET = 0x20;

        public static int HEADER_ADDR = 0x00;

        public static int BACKUP_CRC_ADDR = 0x23;
        public static int BACKUP_CRC_OFFSET = 0x00;
        public static int BACKUP_CRC_MSK = 0xFF;

        /// <summary>
        /// Block 0x03 is packed: byte 0 holds the CRC, byte 1 the bit field, and bytes 2–3 the
        /// calibration max ticks.
        /// </summary>
        public static int CRC_ADDR = 0x03;
        public static int CRC_OFFSET = 0x00;
        public static int CRC_MSK = 0xFF;

        /// <summary>
        /// Byte 0 of block 0x01 is shared. Its high nibble (0xF0) is the lowest lot-number nibble
        /// and its low nibble (0x0F) is the top of the serial number (SERIAL_NUMBER_B2). Each
        /// writer reuses the other's mask to keep the other half intact.
        /// </summary>
        public static int LOT_NUMBER_B0_ADDR = 0x01;
        public static int LOT_NUMBER_B0_OFFSET = 0x00;
        public static int LOT_NUMBER_B0_MSK = 0xF0;

        public static int LOT_NUMBER_B1_ADDR = 0x01;
        public static int LOT_NUMBER_B1_OFFSET = 0x01;
        public static int LOT_NUMBER_B1_MSK = 0xFF;

        public static int LOT_NUMBER_B2_ADDR = 0x01;
        public static int LOT_NUMBER_B2_OFFSET = 0x02;
        public static int LOT_NUMBER_B2_MSK = 0xFF;

        public static int LOT_NUMBER_B3_ADDR = 0x01;
        public static int LOT_NUMBER_B3_OFFSET = 0x03;
        public static int LOT_NUMBER_B3_MSK = 0xFF;

        /// <summary>
        /// Block 0x02 holds the calibration min ticks in bytes 0–1 and the low 16 serial bits in
        /// bytes 2–3.
        /// </summary>
        public static int SERIAL_NUMBER_B0_ADDR = 0x02;
        public static int SERIAL_NUMBER_B0_OFFSET = 0x02;
        public static int SERIAL_NUMBER_B0_MSK = 0xFF;

        public static int SERIAL_NUMBER_B1_ADDR = 0x02;
        public static int SERIAL_NUMBER_B1_OFFSET = 0x03;
        public static int SERIAL_NUMBER_B1_MSK = 0xFF;

        public static int SERIAL_NUMBER_B2_ADDR = 0x01;
        public static int SERIAL_NUMBER_B2_OFFSET = 0x00;
        public static int SERIAL_NUMBER_B2_MSK = 0x0F;

        public static int CAL_MIN_CURRENT_TICKS_B0_ADDR = 0x02;
        public static int CAL_MIN_CURRENT_TICKS_B0_OFFSET = 0x00;
        public static int CAL_MIN_CURRENT_TICKS_B0_MSK = 0xFF;

        public static int CAL_MIN_CURRENT_TICKS_B1_ADDR = 0x02;
        public static int CAL_MIN_CURRENT_TICKS_B1_OFFSET = 0x01;
        public static int CAL_MIN_CURRENT_TICKS_B1_MSK = 0xFF;

        public static int CAL_MAX_CURRENT_TICKS_B0_ADDR = 0x03;
        public static int CAL_MAX_CURRENT_TICKS_B0_OFFSET = 0x02;
        public static int CAL_MAX_CURRENT_TICKS_B0_MSK = 0xFF;

        public static int CAL_MAX_CURRENT_TICKS_B1_ADDR = 0x03;
        public static int CAL_MAX_CURRENT_TICKS_B1_OFFSET = 0x03;
        public static int CAL_MAX_CURRENT_TICKS_B1_MSK = 0xFF;

        public static int BIT_FIELD_ADDR = 0x03;
        public static int BIT_FIELD_OFFSET = 0x01;
        public static int BIT_FIELD_MSK = 0x3F;

        public static int AUTH_LEVEL_1_B0_ADDR = 0x04;
        public static int AUTH_LEVEL_1_B0_OFFSET = 0x00;
        public static int AUTH_LEVEL_1_B0_MSK = 0xFF;

        public static int AUTH_LEVEL_1_B1_ADDR = 0x04;
        public static int AUTH_LEVEL_1_B1_OFFSET = 0x01;
        public static int AUTH_LEVEL_1_B1_MSK = 0xFF;

        public static int AUTH_LEVEL_2_B0_ADDR = 0x04;
        public static int AUTH_LEVEL_2_B0_OFFSET = 0x02;
        public static int AUTH_LEVEL_2_B0_MSK = 0xFF;

        public static int AUTH_LEVEL_2_B1_ADDR = 0x04;
        public static int AUTH_LEVEL_2_B1_OFFSET = 0x03;
        public static int AUTH_LEVEL_2_B1_MSK = 0xFF;

        public static int AUTH_LEVEL_3_B0_ADDR = 0x05;
        public static int AUTH_LEVEL_3_B0_OFFSET = 0x00;
        public static int AUTH_LEVEL_3_B0_MSK = 0xFF;

        public static int AUTH_LEVEL_3_B1_ADDR = 0x05;
        public static int AUTH_LEVEL_3_B1_OFFSET = 0x01;
        public static int AUTH_LEVEL_3_B1_MSK = 0xFF;

        /// <summary>
        /// The AOC lock level is the low two bits (values 0–3) of the bit-field byte, a subset of
        /// BIT_FIELD_MSK 0x3F.
        /// </summary>
        public static int AOC_AUTH_LEVEL_ADDR = BIT_FIELD_ADDR;
        public static int AOC_AUTH_LEVEL_OFFSET = BIT_FIELD_OFFSET;
        public static int AOC_AUTH_LEVEL_MSK = 0x03;
    }

    /// <summary>
    /// Memory geometry for this model is 12 blocks of 4 bytes, reported through the
    /// GetMemoryBlockSize and GetMemorySizeInBlocks overrides.
    /// </summary>
    internal class NC10120124V1Base : DeviceBase
    {
        private const int MemoryBlockSize = 4;
        private const int MemorySizeInBlocks = 0x0C;

        #region Konstruktory

        public NC10120124V1Base()
        {
            Name = "LED Driver 80W 65-200V 0.1-0.42A NFC-L280";
            // Raised explicitly so that listeners for property changes see the Name assigned in
            // the constructor.
            NotifyPropertyChanged("Name");
        }

        #endregion

        #region Implementacja metod abstrakcyjnych

        public override int GetMemoryBlockSize()
        {
            return MemoryBlockSize;
        }

        public override int GetMemorySizeInBlocks()
        {
            return MemorySizeInBlocks;
        }

        #endregion
    }
}
