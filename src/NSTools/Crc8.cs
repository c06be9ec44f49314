/*
 * Computes an 8-bit CRC with polynomial 0x07, a zero starting value and no final XOR, through a
 * 256-entry lookup table that the static constructor fills once before first use. Test appends the
 * checksum to the data and checks that the CRC of the result is zero, which this parameter set
 * guarantees for correct data.
 */
using System;

namespace mset.NSTools
{
    public static class Crc8
    {
        private static byte[] table;

        private const byte poly = 0x07;

        public static byte ComputeChecksum(params byte[] bytes)
        {
            byte crc = 0;

            if (bytes != null && bytes.Length > 0) {
                foreach (byte b in bytes)
                {
                    // Each byte is folded in with one lookup: with crc 0 and input 0x01 the step
                    // reads table[1], which the constructor sets to 0x07.
                    crc = table[crc ^ b];
                }
            }

            return crc;
        }

        static Crc8()
        {
            table = new byte[256];

            for (int n = 0; n < 256; n++)
            {
                int temp = n;
                for (int i = 0; i < 8; i++)
                {
                    // When the top bit is set, the value is shifted left and the polynomial is
                    // XORed in. Bits pushed above bit 7 stay in temp, but they never reach bits 0
                    // to 7 and the byte cast drops them.
                    if ((temp & 0x80) != 0)
                    {
                        temp = (temp << 1) ^ poly;
                    }
                    else
                    {
                        temp <<= 1;
                    }
                }

                table[n] = (byte)temp;
            }
        }

        public static void Test(byte[] data)
        {
            byte crc = ComputeChecksum(data);

            byte[] dataWithCrc = new byte[data.Length + 1];
            data.CopyTo(dataWithCrc, 0);
            dataWithCrc[dataWithCrc.Length - 1] = crc;

            var crc2 = ComputeChecksum(dataWithCrc);

            if (crc2 == 0)
            {
                Console.Out.WriteLine("CRC policzone prawidłowo (" + crc + ", " + crc2 + ") !!!!!!!!!!");
            } else
            {
                Console.Out.WriteLine("CRC nieprawidłowe (" + crc + ", " + crc2 + ")!!!!!!!!!!");
            }
        }
    }
}
