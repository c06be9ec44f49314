/*
 * Holds register numbers, byte offsets within a register and bit masks that locate each device
 * field, with multi-byte values split into B0, B1 and B2 parts. Fields are packed into the shared
 * registers 4 to 8 through the USR aliases, so several fields occupy different bytes or bit ranges
 * of one register. The members are mutable static fields rather than constants. Each alias copies
 * its source's value once, during type initialization, so reassigning a USR field later does not
 * move the fields defined from it.
 */
namespace mset.NSDevice.NSConcrateDevice.NC10120129V1
{
  public static class NC10120129V1Addresses
  {
    public static int IC_ACCESS_CODE1_ADDR = 0xC;
    public static int IC_ACCESS_CODE2_ADDR = 3;
    public static int PWM_PERIOD_IMAX_ADDR = 0xB;
    public static int DUTY_CYCLE_IMAX_ADDR = 0;
    public static int OPERATING_TIME_ADDR = 0xA;
    public static int ON_OFF_COUNT_ADDR = 9;
    public static int USR_0x04_ADDR = 4;
    public static int USR_0x05_ADDR = 5;
    public static int USR_0x06_ADDR = 6;
    public static int USR_0x07_ADDR = 7;
    public static int USR_0x08_ADDR = 8;
    /// <summary>
    /// Lot number: the high nibble of byte 0 of register 5, then bytes 1 to 3 of the same register.
    /// </summary>
    public static int LOT_NUMBER_B0_ADDR = USR_0x05_ADDR;
    public static int LOT_NUMBER_B0_OFFSET = 0;
    public static int LOT_NUMBER_B0_MSK = 0xF0;
    public static int LOT_NUMBER_B1_ADDR = USR_0x05_ADDR;
    public static int LOT_NUMBER_B1_OFFSET = 1;
    public static int LOT_NUMBER_B1_MSK = 0xFF;
    public static int LOT_NUMBER_B2_ADDR = USR_0x05_ADDR;
    public static int LOT_NUMBER_B2_OFFSET = 2;
    public static int LOT_NUMBER_B2_MSK = 0xFF;
    public static int LOT_NUMBER_B3_ADDR = USR_0x05_ADDR;
    public static int LOT_NUMBER_B3_OFFSET = 3;
    public static int LOT_NUMBER_B3_MSK = 0xFF;

    public static int SERIAL_NUMBER_B0_ADDR = USR_0x06_ADDR;
    public static int SERIAL_NUMBER_B0_OFFSET = 2;
    public static int SERIAL_NUMBER_B0_MSK = 0xFF;
    public static int SERIAL_NUMBER_B1_ADDR = USR_0x06_ADDR;
    public static int SERIAL_NUMBER_B1_OFFSET = 3;
    public static int SERIAL_NUMBER_B1_MSK = 0xFF;
    /// <summary>
    /// Serial bits 16 and up sit in the low nibble of byte 0 of register 5, beside the lot nibble
    /// in the high nibble of that byte.
    /// </summary>
    public static int SERIAL_NUMBER_B2_ADDR = USR_0x05_ADDR;
    public static int SERIAL_NUMBER_B2_OFFSET = 0;
    public static int SERIAL_NUMBER_B2_MSK = 0xF;

    /// <summary>
    /// Byte 1 of register 7: mask 0x3F spans the three two-bit auth fields below, and TOTAL_TIME_B2
    /// uses the remaining bits 0xC0.
    /// </summary>
    public static int BIT_FIELD_ADDR = USR_0x07_ADDR;
    public static int BIT_FIELD_OFFSET = 1;
    public static int BIT_FIELD_MSK = 0x3F;

    public static int CRC_ADDR = USR_0x07_ADDR;
    public static int CRC_OFFSET = 0;
    public static int CRC_MSK = 0xFF;

    public static int HEADER_ADDR = USR_0x04_ADDR;

    public static int CAL_MIN_CURRENT_TICKS_B0_ADDR = USR_0x06_ADDR;
    public static int CAL_MIN_CURRENT_TICKS_B0_OFFSET = 0;
    public static int CAL_MIN_CURRENT_TICKS_B0_MSK = 0xFF;
    public static int CAL_MIN_CURRENT_TICKS_B1_ADDR = USR_0x06_ADDR;
    public static int CAL_MIN_CURRENT_TICKS_B1_OFFSET = 1;
    public static int CAL_MIN_CURRENT_TICKS_B1_MSK = 0xFF;

    public static int CAL_MAX_CURRENT_TICKS_B0_ADDR = USR_0x07_ADDR;
    public static int CAL_MAX_CURRENT_TICKS_B0_OFFSET = 2;
    public static int CAL_MAX_CURRENT_TICKS_B0_MSK = 0xFF;
    public static int CAL_MAX_CURRENT_TICKS_B1_ADDR = USR_0x07_ADDR;
    public static int CAL_MAX_CURRENT_TICKS_B1_OFFSET = 3;
    public static int CAL_MAX_CURRENT_TICKS_B1_MSK = 0xFF;

    /// <summary>
    /// Total time: bytes 2 and 3 of register 8, plus the top two bits of byte 1 of register 7.
    /// </summary>
    public static int TOTAL_TIME_B0_ADDR = USR_0x08_ADDR;
    public static int TOTAL_TIME_B0_OFFSET = 2;
    public static int TOTAL_TIME_B0_MSK = 0xFF;
    public static int TOTAL_TIME_B1_ADDR = USR_0x08_ADDR;
    public static int TOTAL_TIME_B1_OFFSET = 3;
    public static int TOTAL_TIME_B1_MSK = 0xFF;
    public static int TOTAL_TIME_B2_ADDR = USR_0x07_ADDR;
    public static int TOTAL_TIME_B2_OFFSET = 1;
    public static int TOTAL_TIME_B2_MSK = 0xC0;

    public static int AUTH_LEVEL_1_B0_ADDR = USR_0x08_ADDR;
    public static int AUTH_LEVEL_1_B0_OFFSET = 0;
    public static int AUTH_LEVEL_1_B0_MSK = 0xFF;
    public static int AUTH_LEVEL_1_B1_ADDR = USR_0x08_ADDR;
    public static int AUTH_LEVEL_1_B1_OFFSET = 1;
    public static int AUTH_LEVEL_1_B1_MSK = 0xFF;

    /// <summary>
    /// Register 8 bytes 2 and 3 are also named by TOTAL_TIME_B0 and TOTAL_TIME_B1.
    /// </summary>
    public static int AUTH_LEVEL_2_B0_ADDR = USR_0x08_ADDR;
    public static int AUTH_LEVEL_2_B0_OFFSET = 2;
    public static int AUTH_LEVEL_2_B0_MSK = 0xFF;
    public static int AUTH_LEVEL_2_B1_ADDR = USR_0x08_ADDR;
    public static int AUTH_LEVEL_2_B1_OFFSET = 3;
    public static int AUTH_LEVEL_2_B1_MSK = 0xFF;

    /// <summary>
    /// MSK_OFFSET is the shift that brings each field down to bit 0. Example: bit-field byte 0x26
    /// gives AOC 0x26 &amp; 0x03 = 2, time-op (0x26 &amp; 0x0C) &gt;&gt; 2 = 1 and on/off (0x26
    /// &amp; 0x30) &gt;&gt; 4 = 2.
    /// </summary>
    public static int AOC_AUTH_LEVEL_ADDR = BIT_FIELD_ADDR;
    public static int AOC_AUTH_LEVEL_OFFSET = BIT_FIELD_OFFSET;
    public static int AOC_AUTH_LEVEL_MSK = 0x03;
    public static int AOC_AUTH_LEVEL_MSK_OFFSET = 0x00;

    public static int TIME_OP_AUTH_LEVEL_ADDR = BIT_FIELD_ADDR;
    public static int TIME_OP_AUTH_LEVEL_OFFSET = BIT_FIELD_OFFSET;
    public static int TIME_OP_AUTH_LEVEL_MSK = 0x0C;
    public static int TIME_OP_AUTH_LEVEL_MSK_OFFSET = 0x02;

    public static int ON_OFF_COUNT_AUTH_LEVEL_ADDR = BIT_FIELD_ADDR;
    public static int ON_OFF_COUNT_AUTH_LEVEL_OFFSET = BIT_FIELD_OFFSET;
    public static int ON_OFF_COUNT_AUTH_LEVEL_MSK = 0x30;
    public static int ON_OFF_COUNT_AUTH_LEVEL_MSK_OFFSET = 0x04;
  }
}
