
/*
 * Names where each of the driver's values sits in the tag's memory of 4-byte blocks. Each value
 * has a block address, and packed or multi-byte values also have a byte offset (0-3) within that
 * block and a bit mask for that byte. Wide values are split into B0, B1 and B2 parts, which may
 * lie in different blocks. Some single bytes are shared by two values through complementary masks.
 * The class holds only static int fields and no logic.
 */
namespace mset.NSDevice.NSConcrateDevice.NC10120102V1
{
    public static class NC10120102V1Addresses
    {
        public static int IC_ACCESS_CODE1_ADDR = 0x0C;
        public static int IC_ACCESS_CODE2_ADDR = 0x03;

        public static int PWM_PERIOD_IMAX_ADDR = 0x0B;
        public static int DUTY_CYCLE_IMAX_ADDR = 0x00;
        public static int OPERATING_TIME_ADDR = 0x0A;
        public static int ON_OFF_COUNT_ADDR = 0x09;

        /// <summary>
        /// Each USR_ name is an alias whose value equals the block number in its name, and block
        /// 0x04 is also HEADER_ADDR.
        /// </summary>
        public static int USR_0x04_ADDR = 0x04;
        public static int USR_0x05_ADDR = 0x05;
        public static int USR_0x06_ADDR = 0x06;
        public static int USR_0x07_ADDR = 0x07;
        public static int USR_0x08_ADDR = 0x08;

        /// <summary>
        /// Byte 0 of block 0x05 is split: lot number B0 keeps the high nibble (0xF0) and serial
        /// number B2 the low nibble (0x0F), so writing either part has to keep the other's bits.
        /// </summary>
        public static int LOT_NUMBER_B0_ADDR = 0x05;
        public static int LOT_NUMBER_B0_OFFSET = 0;
        public static int LOT_NUMBER_B0_MSK = 0xF0;

        public static int LOT_NUMBER_B1_ADDR = 0x05;
        public static int LOT_NUMBER_B1_OFFSET = 1;
        public static int LOT_NUMBER_B1_MSK = 0xFF;

        public static int LOT_NUMBER_B2_ADDR = 0x05;
        public static int LOT_NUMBER_B2_OFFSET = 2;
        public static int LOT_NUMBER_B2_MSK = 0xFF;

        public static int LOT_NUMBER_B3_ADDR = 0x05;
        public static int LOT_NUMBER_B3_OFFSET = 3;
        public static int LOT_NUMBER_B3_MSK = 0xFF;

        /// <summary>
        /// Serial bytes B0 and B1 take offsets 2 and 3 of block 0x06, whose offsets 0 and 1 hold
        /// the minimum-current calibration ticks.
        /// </summary>
        public static int SERIAL_NUMBER_B0_ADDR = 0x06;
        public static int SERIAL_NUMBER_B0_OFFSET = 2;
        public static int SERIAL_NUMBER_B0_MSK = 0xFF;

        public static int SERIAL_NUMBER_B1_ADDR = 0x06;
        public static int SERIAL_NUMBER_B1_OFFSET = 3;
        public static int SERIAL_NUMBER_B1_MSK = 0xFF;

        public static int SERIAL_NUMBER_B2_ADDR = 0x05;
        public static int SERIAL_NUMBER_B2_OFFSET = 0;
        public static int SERIAL_NUMBER_B2_MSK = 0x0F;

        /// <summary>
        /// Offset 1 of block 0x07 is shared: the low six bits (0x3F) form the bit field and the top
        /// two bits (0xC0) are total-time B2. Offset 0 is the CRC and offsets 2-3 hold the
        /// maximum-current ticks.
        /// </summary>
        public static int BIT_FIELD_ADDR = 0x07;
        public static int BIT_FIELD_OFFSET = 1;
        public static int BIT_FIELD_MSK = 0x3F;

        public static int CRC_ADDR = 0x07;
        public static int CRC_OFFSET = 0;
        public static int CRC_MSK = 0xFF;

        public static int HEADER_ADDR = 0x04;

        public static int CAL_MIN_CURRENT_TICKS_B0_ADDR = 0x06;
        public static int CAL_MIN_CURRENT_TICKS_B0_OFFSET = 0;
        public static int CAL_MIN_CURRENT_TICKS_B0_MSK = 0xFF;

        public static int CAL_MIN_CURRENT_TICKS_B1_ADDR = 0x06;
        public static int CAL_MIN_CURRENT_TICKS_B1_OFFSET = 1;
        public static int CAL_MIN_CURRENT_TICKS_B1_MSK = 0xFF;

        public static int CAL_MAX_CURRENT_TICKS_B0_ADDR = 0x07;
        public static int CAL_MAX_CURRENT_TICKS_B0_OFFSET = 2;
        public static int CAL_MAX_CURRENT_TICKS_B0_MSK = 0xFF;

        public static int CAL_MAX_CURRENT_TICKS_B1_ADDR = 0x07;
        public static int CAL_MAX_CURRENT_TICKS_B1_OFFSET = 3;
        public static int CAL_MAX_CURRENT_TICKS_B1_MSK = 0xFF;

        public static int TOTAL_TIME_B0_ADDR = 0x08;
        public static int TOTAL_TIME_B0_OFFSET = 2;
        public static int TOTAL_TIME_B0_MSK = 0xFF;

        public static int TOTAL_TIME_B1_ADDR = 0x08;
        public static int TOTAL_TIME_B1_OFFSET = 3;
        public static int TOTAL_TIME_B1_MSK = 0xFF;

        public static int TOTAL_TIME_B2_ADDR = 0x07;
        public static int TOTAL_TIME_B2_OFFSET = 1;
        public static int TOTAL_TIME_B2_MSK = 0xC0;

        public static int AUTH_LEVEL_1_B0_ADDR = 0x08;
        public static int AUTH_LEVEL_1_B0_OFFSET = 0;
        public static int AUTH_LEVEL_1_B0_MSK = 0xFF;

        public static int AUTH_LEVEL_1_B1_ADDR = 0x08;
        public static int AUTH_LEVEL_1_B1_OFFSET = 1;
        public static int AUTH_LEVEL_1_B1_MSK = 0xFF;

        public static int AUTH_LEVEL_2_B0_ADDR = 0x08;
        public static int AUTH_LEVEL_2_B0_OFFSET = 2;
        public static int AUTH_LEVEL_2_B0_MSK = 0xFF;

        public static int AUTH_LEVEL_2_B1_ADDR = 0x08;
        public static int AUTH_LEVEL_2_B1_OFFSET = 3;
        public static int AUTH_LEVEL_2_B1_MSK = 0xFF;

        /// <summary>
        /// Both auth levels live inside the bit-field byte, reusing its address and offset and
        /// narrowing the mask.
        /// </summary>
        public static int AOC_AUTH_LEVEL_ADDR = BIT_FIELD_ADDR;
        public static int AOC_AUTH_LEVEL_OFFSET = BIT_FIELD_OFFSET;
        public static int AOC_AUTH_LEVEL_MSK = 0x03;

        public static int TIME_OP_AUTH_LEVEL_ADDR = BIT_FIELD_ADDR;
        public static int TIME_OP_AUTH_LEVEL_OFFSET = BIT_FIELD_OFFSET;
        public static int TIME_OP_AUTH_LEVEL_MSK = 0x0C;
        /// <summary>
        /// Right shift applied after masking the time-op level: for a byte of 0x0B, 0x0B &amp; 0x0C
        /// = 0x08, and shifting right by 2 gives 2. The AOC level is 0x0B &amp; 0x03 = 3 and needs
        /// no shift.
        /// </summary>
        public static int TIME_OP_AUTH_LEVEL_MSK_OFFSET = 2;
    }
}
