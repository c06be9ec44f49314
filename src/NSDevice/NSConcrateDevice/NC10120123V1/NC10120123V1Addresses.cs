/*
 * Register map of the NC10120123V1 driver memory. For each field it gives the block address
 * (ADDR), the byte index inside that block (OFFSET) and the bit mask within that byte (MSK).
 * Multi-byte values are split into parts B0, B1 and so on, lowest part first, and the feature
 * class joins them with shifts. Some fields share a block and a few share a single byte, so
 * writers must mask and keep the neighbouring bits. These are public static fields, not constants,
 * so they can be reassigned at run time.
 */
namespace mset.NSDevice.NSConcrateDevice.NC10120123V1
{
    public static class NC10120123V1Addresses
    {
        /// <summary>
        /// Block 0xF8 holds PWM1: a 15-bit period in bytes 0–1 and a 15-bit pulse width in bytes
        /// 2–3, with bit 7 of byte 3 as the enable flag.
        /// </summary>
        public static int PWM1_CONTROL_ADDR = 0xF8;

        public static int PWM1_PERIOD_B0_OFFSET = 0x0;
        public static int PWM1_PERIOD_B0_MSK = 0xFF; //bity [7:0]

        public static int PWM1_PERIOD_B1_OFFSET = 0x1;
        public static int PWM1_PERIOD_B1_MSK = 0x7F; //bity [14:8]

        public static int PWM1_PULSEW_B0_OFFSET = 0x2;
        public static int PWM1_PULSEW_B0_MSK = 0xFF; //bity [7:0]

        public static int PWM1_PULSEW_B1_OFFSET = 0x3;
        public static int PWM1_PULSEW_B1_MSK = 0x7F; //bity [14:8]

        public static int PWM1_ENABLE_OFFSET = 0x3;
        public static int PWM1_ENABLE_MASK = 0x80; //bit  [15]

        /// <summary>
        /// Backup copies sit 0x20 above the primary blocks, so primary block 3 is mirrored at 0x23
        /// (BACKUP_CRC_ADDR).
        /// </summary>
        public static int BACKUP_OFFSET = 0x20;

        public static int HEADER_ADDR = 0x00;

        /// <summary>
        /// Block 3 is shared: byte 0 holds the CRC, byte 1 the bit field and bytes 2–3 the maximum
        /// calibration ticks.
        /// </summary>
        public static int CRC_ADDR = 0x3;
        public static int CRC_OFFSET = 0x0;
        public static int CRC_MSK = 0xFF;

        public static int BACKUP_CRC_ADDR = 0x23;
        public static int BACKUP_CRC_OFFSET = 0x0;
        public static int BACKUP_CRC_MSK = 0xFF;

        /// <summary>
        /// The lot number spans 28 bits: the high nibble of block 1 byte 0 (mask 0xF0) gives bits
        /// 0–3, and bytes 1–3 give bits 4–27.
        /// </summary>
        public static int LOT_NUMBER_B0_ADDR = 0x1;
        public static int LOT_NUMBER_B0_OFFSET = 0x0;
        public static int LOT_NUMBER_B0_MSK = 0xF0;

        public static int LOT_NUMBER_B1_ADDR = 0x1;
        public static int LOT_NUMBER_B1_OFFSET = 0x1;
        public static int LOT_NUMBER_B1_MSK = 0xFF;

        public static int LOT_NUMBER_B2_ADDR = 0x1;
        public static int LOT_NUMBER_B2_OFFSET = 0x2;
        public static int LOT_NUMBER_B2_MSK = 0xFF;

        public static int LOT_NUMBER_B3_ADDR = 0x1;
        public static int LOT_NUMBER_B3_OFFSET = 0x3;
        public static int LOT_NUMBER_B3_MSK = 0xFF;

        /// <summary>
        /// The serial number spans 20 bits: block 2 bytes 2–3 give bits 0–15, and the low nibble of
        /// block 1 byte 0 gives bits 16–19, so that byte is split between lot and serial.
        /// </summary>
        public static int SERIAL_NUMBER_B0_ADDR = 0x2;
        public static int SERIAL_NUMBER_B0_OFFSET = 0x2;
        public static int SERIAL_NUMBER_B0_MSK = 0xFF;

        public static int SERIAL_NUMBER_B1_ADDR = 0x2;
        public static int SERIAL_NUMBER_B1_OFFSET = 0x3;
        public static int SERIAL_NUMBER_B1_MSK = 0xFF;

        public static int SERIAL_NUMBER_B2_ADDR = 0x1;
        public static int SERIAL_NUMBER_B2_OFFSET = 0x0;
        public static int SERIAL_NUMBER_B2_MSK = 0x0F;

        /// <summary>
        /// Block 2 bytes 0–1 hold the minimum calibration ticks, low byte first.
        /// </summary>
        public static int CAL_MIN_CURRENT_TICKS_B0_ADDR = 0x2;
        public static int CAL_MIN_CURRENT_TICKS_B0_OFFSET = 0x0;
        public static int CAL_MIN_CURRENT_TICKS_B0_MSK = 0xFF;

        public static int CAL_MIN_CURRENT_TICKS_B1_ADDR = 0x2;
        public static int CAL_MIN_CURRENT_TICKS_B1_OFFSET = 0x1;
        public static int CAL_MIN_CURRENT_TICKS_B1_MSK = 0xFF;

        public static int CAL_MAX_CURRENT_TICKS_B0_ADDR = 0x3;
        public static int CAL_MAX_CURRENT_TICKS_B0_OFFSET = 0x2;
        public static int CAL_MAX_CURRENT_TICKS_B0_MSK = 0xFF;

        public static int CAL_MAX_CURRENT_TICKS_B1_ADDR = 0x3;
        public static int CAL_MAX_CURRENT_TICKS_B1_OFFSET = 0x3;
        public static int CAL_MAX_CURRENT_TICKS_B1_MSK = 0xFF;

        public static int BIT_FIELD_ADDR = 0x3;
        public static int BIT_FIELD_OFFSET = 0x1;
        public static int BIT_FIELD_MSK = 0x3F;

        /// <summary>
        /// Three two-byte keys: level 1 in block 4 bytes 0–1, level 2 in block 4 bytes 2–3, level 3
        /// in block 5 bytes 0–1.
        /// </summary>
        public static int AUTH_LEVEL_1_B0_ADDR = 0x4;
        public static int AUTH_LEVEL_1_B0_OFFSET = 0x0;
        public static int AUTH_LEVEL_1_B0_MSK = 0xFF;

        public static int AUTH_LEVEL_1_B1_ADDR = 0x4;
        public static int AUTH_LEVEL_1_B1_OFFSET = 0x1;
        public static int AUTH_LEVEL_1_B1_MSK = 0xFF;

        public static int AUTH_LEVEL_2_B0_ADDR = 0x4;
        public static int AUTH_LEVEL_2_B0_OFFSET = 0x2;
        public static int AUTH_LEVEL_2_B0_MSK = 0xFF;

        public static int AUTH_LEVEL_2_B1_ADDR = 0x4;
        public static int AUTH_LEVEL_2_B1_OFFSET = 0x3;
        public static int AUTH_LEVEL_2_B1_MSK = 0xFF;

        public static int AUTH_LEVEL_3_B0_ADDR = 0x5;
        public static int AUTH_LEVEL_3_B0_OFFSET = 0x0;
        public static int AUTH_LEVEL_3_B0_MSK = 0xFF;

        public static int AUTH_LEVEL_3_B1_ADDR = 0x5;
        public static int AUTH_LEVEL_3_B1_OFFSET = 0x1;
        public static int AUTH_LEVEL_3_B1_MSK = 0xFF;

        /// <summary>
        /// The AOC lock level is the low two bits of the bit field byte, so it takes values 0–3.
        /// </summary>
        public static int AOC_AUTH_LEVEL_ADDR = BIT_FIELD_ADDR;
        public static int AOC_AUTH_LEVEL_OFFSET = BIT_FIELD_OFFSET;
        public static int AOC_AUTH_LEVEL_MSK = 0x3;
    }
}
