/*
 * Named constants locate each device field in memory. Most fields come as a triple: a block
 * address (ADDR), a byte position inside that block (OFFSET) and a bit mask (MSK) picking that
 * byte's bits. Values wider than one byte are split into parts B0, B1 and so on, each with its own
 * triple. Several fields share a byte and differ only in mask. Some values are computed from
 * others, so the order of declaration matters.
 */
namespace mset.NSDevice.NSConcrateDevice.NC10120143V1
{
    public static class NC10120143V1Addresses
    {
        /// <summary>
        /// The PWM1 entries below give only offsets and masks, so they all fall in the block at
        /// this address. The period is 15 bits wide: 8 bits at offset 0 and 7 bits (0x7F) at offset
        /// 1.
        /// </summary>
        public static int PWM1_CONTROL_ADDR = 0xF8;
        public static int PWM1_PERIOD_B0_OFFSET = 0;
        public static int PWM1_PERIOD_B0_MSK = 0xFF;
        public static int PWM1_PERIOD_B1_OFFSET = 1;
        public static int PWM1_PERIOD_B1_MSK = 0x7F;

        /// <summary>
        /// The pulse width is split like the period, with 8 bits at offset 2 and 7 bits at offset
        /// 3.
        /// </summary>
        public static int PWM1_PULSEW_B0_OFFSET = 2;
        public static int PWM1_PULSEW_B0_MSK = 0xFF;
        public static int PWM1_PULSEW_B1_OFFSET = 3;
        public static int PWM1_PULSEW_B1_MSK = 0x7F;

        /// <summary>
        /// Enable shares byte offset 3 with the pulse width high part. Mask 0x80 takes the top bit,
        /// which 0x7F leaves free.
        /// </summary>
        public static int PWM1_ENABLE_OFFSET = 3;
        public static int PWM1_ENABLE_MASK = 0x80;

        // Regs offs
        public static int BACKUP_OFFSET = 0x20;
        public static int HEADER_ADDR = 0x00;
        public static int CRC_ADDR = 0x03;
        public static int CRC_OFFSET = 0x00;
        public static int CRC_MSK = 0xff;
        /// <summary>
        /// Static initializers run in textual order, so CRC_ADDR and BACKUP_OFFSET must stay
        /// declared above this line. That gives 0x03 + 0x20 = 0x23.
        /// </summary>
        public static int BACKUP_CRC_ADDR = CRC_ADDR + BACKUP_OFFSET;
        public static int BACKUP_CRC_OFFSET = CRC_OFFSET;
        public static int BACKUP_CRC_MSK = CRC_MSK;

        /// <summary>
        /// All four lot number parts sit in block 1. B0 uses only the upper nibble (0xF0) of offset
        /// 0.
        /// </summary>
        public static int LOT_NUMBER_B0_ADDR = 0x1;
        public static int LOT_NUMBER_B0_OFFSET = 0x0;
        public static int LOT_NUMBER_B0_MSK = 0xf0;
        public static int LOT_NUMBER_B1_ADDR = 0x1;
        public static int LOT_NUMBER_B1_OFFSET = 0x1;
        public static int LOT_NUMBER_B1_MSK = 0xff;
        public static int LOT_NUMBER_B2_ADDR = 0x1;
        public static int LOT_NUMBER_B2_OFFSET = 0x2;
        public static int LOT_NUMBER_B2_MSK = 0xff;
        public static int LOT_NUMBER_B3_ADDR = 0x1;
        public static int LOT_NUMBER_B3_OFFSET = 0x3;
        public static int LOT_NUMBER_B3_MSK = 0xff;

        public static int SERIAL_NUMBER_B0_ADDR = 0x2;
        public static int SERIAL_NUMBER_B0_OFFSET = 0x2;
        public static int SERIAL_NUMBER_B0_MSK = 0xff;
        public static int SERIAL_NUMBER_B1_ADDR = 0x2;
        public static int SERIAL_NUMBER_B1_OFFSET = 0x3;
        public static int SERIAL_NUMBER_B1_MSK = 0xff;
        /// <summary>
        /// This lower nibble (0x0F) shares block 1, offset 0 with the lot number's upper nibble.
        /// The serial number's other two parts are in block 2.
        /// </summary>
        public static int SERIAL_NUMBER_B2_ADDR = 0x1;
        public static int SERIAL_NUMBER_B2_OFFSET = 0x0;
        public static int SERIAL_NUMBER_B2_MSK = 0xf;

        public static int CAL_MIN_CURRENT_TICKS_B0_ADDR = 0x2;
        public static int CAL_MIN_CURRENT_TICKS_B0_OFFSET = 0x0;
        public static int CAL_MIN_CURRENT_TICKS_B0_MSK = 0xff;
        public static int CAL_MIN_CURRENT_TICKS_B1_ADDR = 0x2;
        public static int CAL_MIN_CURRENT_TICKS_B1_OFFSET = 0x1;
        public static int CAL_MIN_CURRENT_TICKS_B1_MSK = 0xff;

        /// <summary>
        /// Block 3 also holds the CRC at offset 0 and the bit field at offset 1, so these two parts
        /// take offsets 2 and 3.
        /// </summary>
        public static int CAL_MAX_CURRENT_TICKS_B0_ADDR = 0x3;
        public static int CAL_MAX_CURRENT_TICKS_B0_OFFSET = 0x2;
        public static int CAL_MAX_CURRENT_TICKS_B0_MSK = 0xff;
        public static int CAL_MAX_CURRENT_TICKS_B1_ADDR = 0x3;
        public static int CAL_MAX_CURRENT_TICKS_B1_OFFSET = 0x3;
        public static int CAL_MAX_CURRENT_TICKS_B1_MSK = 0xff;

        /// <summary>
        /// Only the low 6 bits (0x3F) of this byte belong to the bit field.
        /// </summary>
        public static int BIT_FIELD_ADDR = 0x3;
        public static int BIT_FIELD_OFFSET = 0x1;
        public static int BIT_FIELD_MSK = 0x3F;


        /// <summary>
        /// Each auth level is two bytes. Levels 1 and 2 fill block 4, and level 3 takes the first
        /// two bytes of block 5.
        /// </summary>
        public static int AUTH_LEVEL_1_B0_ADDR = 0x4;
        public static int AUTH_LEVEL_1_B0_OFFSET = 0x0;
        public static int AUTH_LEVEL_1_B0_MSK = 0xff;
        public static int AUTH_LEVEL_1_B1_ADDR = 0x4;
        public static int AUTH_LEVEL_1_B1_OFFSET = 0x1;
        public static int AUTH_LEVEL_1_B1_MSK = 0xff;

        public static int AUTH_LEVEL_2_B0_ADDR = 0x4;
        public static int AUTH_LEVEL_2_B0_OFFSET = 0x2;
        public static int AUTH_LEVEL_2_B0_MSK = 0xff;
        public static int AUTH_LEVEL_2_B1_ADDR = 0x4;
        public static int AUTH_LEVEL_2_B1_OFFSET = 0x3;
        public static int AUTH_LEVEL_2_B1_MSK = 0xff;

        public static int AUTH_LEVEL_3_B0_ADDR = 0x5;
        public static int AUTH_LEVEL_3_B0_OFFSET = 0x0;
        public static int AUTH_LEVEL_3_B0_MSK = 0xff;
        public static int AUTH_LEVEL_3_B1_ADDR = 0x5;
        public static int AUTH_LEVEL_3_B1_OFFSET = 0x1;
        public static int AUTH_LEVEL_3_B1_MSK = 0xff;

        /// <summary>
        /// These alias the bit field's address and offset, so BIT_FIELD_* must stay declared above.
        /// Mask 0x3 takes the lowest two of its six bits.
        /// </summary>
        public static int AOC_AUTH_LEVEL_ADDR = BIT_FIELD_ADDR;
        public static int AOC_AUTH_LEVEL_OFFSET = BIT_FIELD_OFFSET;
        public static int AOC_AUTH_LEVEL_MSK = 0x3;
    }
}
