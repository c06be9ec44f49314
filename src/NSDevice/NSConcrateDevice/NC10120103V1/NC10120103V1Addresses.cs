/*
 * Maps named fields of the driver's memory to locations. Each location is a block address, a byte
 * offset inside that four-byte block, and a bit mask over that byte. Fields wider than a byte are
 * split into parts named B0, B1 and B2, which may sit in different blocks, so a reader must fetch
 * each part and combine them. Several fields share one byte and are kept apart only by masks that
 * do not overlap, so a write that replaced the whole byte would overwrite the neighbouring field.
 */
namespace mset.NSDevice.NSConcrateDevice.NC10120103V1
{
    /// <summary>
    /// Every address here lies between 0 and 12, inside the 13 blocks that NC10120103V1Base
    /// reports, and every offset lies between 0 and 3.
    /// </summary>
    public static class NC10120103V1Addresses
    {
        /// <summary>
        /// AOC Auth Key 1 - High
        /// </summary>
        public static int IC_ACCESS_CODE1_ADDR = 12;

        /// <summary>
        /// AOC Auth Key 2 - Low
        /// </summary>
        public static int IC_ACCESS_CODE2_ADDR = 3;

        /// <summary>
        /// PWM Period at Imax\kHz
        /// </summary>
        public static int PWM_PERIOD_IMAX_ADDR = 11;

        /// <summary>
        /// Duty cycle at Imax\%
        /// </summary>
        public static int DUTY_CYCLE_IMAX_ADDR = 0;

        /// <summary>
        /// Operating time\h
        /// </summary>
        public static int OPERATING_TIME_ADDR = 10;

        /// <summary>
        /// Number of on-off cycles (>283 for <3 min off)
        /// </summary>
        public static int ON_OFF_COUNT_ADDR = 9;

        #region USER_MEMORY addresses

        /// <summary>
        /// User memory blocks 4 to 8. Apart from HEADER_ADDR, the field groups below refer to these
        /// fields instead of raw numbers, so their blocks follow any change made here.
        /// </summary>
        public static int USR_0x04_ADDR = 4;
        public static int USR_0x05_ADDR = 5;
        public static int USR_0x06_ADDR = 6;
        public static int USR_0x07_ADDR = 7;
        public static int USR_0x08_ADDR = 8;

        /////////////////////////////////////////////////
        //                                             //
        //      Lot number [19:0]                      //
        //                                             //
        /////////////////////////////////////////////////

        public static int LOT_NUMBER_B0_ADDR = USR_0x05_ADDR;
        public static int LOT_NUMBER_B0_OFFSET = 0;
        /// <summary>
        /// Mask 0xF0 keeps only the upper nibble of byte 0 in block 5. The lower nibble of that
        /// same byte belongs to SERIAL_NUMBER_B2, whose mask is 0x0F.
        /// </summary>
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




        /////////////////////////////////////////////////
        //                                             //
        //      Serial number [14:0]                   //
        //                                             //
        /////////////////////////////////////////////////

        public static int SERIAL_NUMBER_B0_ADDR = USR_0x06_ADDR;
        /// <summary>
        /// The serial number's two full bytes sit at offsets 2 and 3 of block 6, while offsets 0
        /// and 1 of that block hold CAL_MIN_CURRENT_TICKS.
        /// </summary>
        public static int SERIAL_NUMBER_B0_OFFSET = 2;
        public static int SERIAL_NUMBER_B0_MSK = 0xFF;

        public static int SERIAL_NUMBER_B1_ADDR = USR_0x06_ADDR;
        public static int SERIAL_NUMBER_B1_OFFSET = 3;
        public static int SERIAL_NUMBER_B1_MSK = 0xFF;

        public static int SERIAL_NUMBER_B2_ADDR = USR_0x05_ADDR;
        public static int SERIAL_NUMBER_B2_OFFSET = 0;
        /// <summary>
        /// Example: if byte 0 of block 5 reads 0xA7, this part is 0xA7 &amp; 0x0F = 0x07, and the
        /// lot number's part from the same byte is 0xA7 &amp; 0xF0 = 0xA0.
        /// </summary>
        public static int SERIAL_NUMBER_B2_MSK = 0x0F;



        /////////////////////////////////////////////////
        //                                             //
        //      Per device customization data          //
        //                                             //
        /////////////////////////////////////////////////

        public static int BIT_FIELD_ADDR = USR_0x07_ADDR;
        public static int BIT_FIELD_OFFSET = 1;
        /// <summary>
        /// Mask 0x3F covers bits 0 to 5 of byte 1 in block 7. AOC_AUTH_LEVEL and TIME_OP_AUTH_LEVEL
        /// are carved out of these bits, and bits 6 and 7 go to TOTAL_TIME_B2.
        /// </summary>
        public static int BIT_FIELD_MSK = 0x3F;




        /////////////////////////////////////////////////
        //                                             //
        //      CRC per memory page                    //
        //                                             //
        /////////////////////////////////////////////////

        public static int CRC_ADDR = USR_0x07_ADDR;
        /// <summary>
        /// Byte 0 of block 7. That block also holds the bit field at offset 1 and
        /// CAL_MAX_CURRENT_TICKS at offsets 2 and 3, so all four of its bytes are assigned.
        /// </summary>
        public static int CRC_OFFSET = 0;
        public static int CRC_MSK = 0xFF;


        /// <summary>
        /// Same value as USR_0x04_ADDR but written as a literal, so changing one does not move the
        /// other.
        /// </summary>
        public static int HEADER_ADDR = 4;


        /////////////////////////////////////////////////
        //                                             //
        //      CAL_MIN_CURRENT_TICKS [15:0]           //
        //      Minimum measurable output current at   //
        //      A/D code (ticks)                       //
        //                                             //
        /////////////////////////////////////////////////

        public static int CAL_MIN_CURRENT_TICKS_B0_ADDR = USR_0x06_ADDR;
        public static int CAL_MIN_CURRENT_TICKS_B0_OFFSET = 0;
        public static int CAL_MIN_CURRENT_TICKS_B0_MSK = 0xFF;

        public static int CAL_MIN_CURRENT_TICKS_B1_ADDR = USR_0x06_ADDR;
        public static int CAL_MIN_CURRENT_TICKS_B1_OFFSET = 1;
        public static int CAL_MIN_CURRENT_TICKS_B1_MSK = 0xFF;


        /////////////////////////////////////////////////
        //                                             //
        //      CAL_MAX_CURRENT_TICKS [15:0]           //
        //      Maximum measurable output current at   //
        //      A/D code (ticks)                       //
        //                                             //
        /////////////////////////////////////////////////

        public static int CAL_MAX_CURRENT_TICKS_B0_ADDR = USR_0x07_ADDR;
        public static int CAL_MAX_CURRENT_TICKS_B0_OFFSET = 2;
        public static int CAL_MAX_CURRENT_TICKS_B0_MSK = 0xFF;

        public static int CAL_MAX_CURRENT_TICKS_B1_ADDR = USR_0x07_ADDR;
        public static int CAL_MAX_CURRENT_TICKS_B1_OFFSET = 3;
        public static int CAL_MAX_CURRENT_TICKS_B1_MSK = 0xFF;


        /////////////////////////////////////////////////
        //                                             //
        //      TOTAL_TIME [16:0]                      //
        //      Total driver operating time in minutes //
        //                                             //
        /////////////////////////////////////////////////

        public static int TOTAL_TIME_B0_ADDR = USR_0x08_ADDR;
        /// <summary>
        /// The first two parts fill offsets 2 and 3 of block 8, but the third part is in block 7,
        /// so reading the whole value takes two blocks.
        /// </summary>
        public static int TOTAL_TIME_B0_OFFSET = 2;
        public static int TOTAL_TIME_B0_MSK = 0xFF;

        public static int TOTAL_TIME_B1_ADDR = USR_0x08_ADDR;
        public static int TOTAL_TIME_B1_OFFSET = 3;
        public static int TOTAL_TIME_B1_MSK = 0xFF;

        public static int TOTAL_TIME_B2_ADDR = USR_0x07_ADDR;
        public static int TOTAL_TIME_B2_OFFSET = 1;
        /// <summary>
        /// Mask 0xC0 keeps bits 6 and 7 of byte 1 in block 7, just outside BIT_FIELD_MSK 0x3F. For
        /// example, a byte of 0xC5 gives 0xC0 here and 0x05 for the bit field.
        /// </summary>
        public static int TOTAL_TIME_B2_MSK = 0xC0;


        /////////////////////////////////////////////////
        //                                             //
        //      AUTH_LEVEL_1                           //
        //      Authorization code bits 15:0           //
        //                                             //
        /////////////////////////////////////////////////

        public static int AUTH_LEVEL_1_B0_ADDR = USR_0x08_ADDR;
        /// <summary>
        /// Authorization level 1 uses offsets 0 and 1 of block 8.
        /// </summary>
        public static int AUTH_LEVEL_1_B0_OFFSET = 0;
        public static int AUTH_LEVEL_1_B0_MSK = 0xFF;

        public static int AUTH_LEVEL_1_B1_ADDR = USR_0x08_ADDR;
        public static int AUTH_LEVEL_1_B1_OFFSET = 1;
        public static int AUTH_LEVEL_1_B1_MSK = 0xFF;


        public static int AUTH_LEVEL_2_B0_ADDR = USR_0x08_ADDR;
        public static int AUTH_LEVEL_2_B0_OFFSET = 2;
        public static int AUTH_LEVEL_2_B0_MSK = 0xFF;

        public static int AUTH_LEVEL_2_B1_ADDR = USR_0x08_ADDR;
        public static int AUTH_LEVEL_2_B1_OFFSET = 3;
        public static int AUTH_LEVEL_2_B1_MSK = 0xFF;


        /////////////////////////////////////////////////
        //                                             //
        //      AOC_AUTH_LEVEL 0 out-of-box,           //
        //      1 locked 10 or 11 unlocked             //
        //                                             //
        /////////////////////////////////////////////////

        public static int AOC_AUTH_LEVEL_ADDR = BIT_FIELD_ADDR;
        /// <summary>
        /// The address and offset follow BIT_FIELD_ADDR and BIT_FIELD_OFFSET, so moving the bit
        /// field moves both auth levels with it.
        /// </summary>
        public static int AOC_AUTH_LEVEL_OFFSET = BIT_FIELD_OFFSET;
        /// <summary>
        /// Mask 0x03 already starts at bit 0, so unlike TIME_OP_AUTH_LEVEL no shift is defined for
        /// it. A bit-field byte of 0x0B gives 0x0B &amp; 0x03 = 3.
        /// </summary>
        public static int AOC_AUTH_LEVEL_MSK = 0x03;


        /////////////////////////////////////////////////
        //                                             //
        //      TIME_OP_AUTH_LEVEL                     //
        //      0 out-of-box, 1 locked 10 or unlocked  //
        //                                             //
        /////////////////////////////////////////////////

        public static int TIME_OP_AUTH_LEVEL_ADDR = BIT_FIELD_ADDR;
        public static int TIME_OP_AUTH_LEVEL_OFFSET = BIT_FIELD_OFFSET;
        public static int TIME_OP_AUTH_LEVEL_MSK = 0x0C;
        /// <summary>
        /// The shift equals the lowest set bit of mask 0x0C. With a byte of 0x0B, (0x0B &amp; 0x0C)
        /// &gt;&gt; 2 = 2.
        /// </summary>
        public static int TIME_OP_AUTH_LEVEL_MSK_OFFSET = 2;

        #endregion
    }
}
