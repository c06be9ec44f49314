using mset.NSDevice.NSMemory;

namespace mset.NSDevice
{
    /// <summary>
    /// Helper functions for getting/setting Header parameters.
    /// </summary>
    static class HeaderResolver
    {
        private const int VERSION_BYTE_POS = 0;
        private const int VERSION_BYTE_MSK = 0x1f;
        /// <summary>
        /// Convert bytes from memory block to the HeaderNc number. 
        /// Header  Nc = XX b0) Nc[2:0] b1) Nc[10:3] b2) Nc[18:11] b3) Nc[26:19]
        /// </summary>
        /// <param name="headerBlock"></param>
        /// <returns></returns>
        public static string GetHeaderNc(Block headerBlock)
        {
            if (headerBlock == null) return string.Empty;
            // Nc spans 27 bits: bits 5–7 of byte 0 are Nc[2:0], and bytes 1–3 hold the rest.
            // Example: bytes 0x20, 0x02, 0, 0 give 1 + (2 << 3) = 17. A null block gives an empty
            // string.
            return (((headerBlock.GetByte(0) >> 5     )) |
                ((headerBlock.GetByte(1) & 0xff) << 3 ) |
                ((headerBlock.GetByte(2) & 0xff) << 11) |
                ((headerBlock.GetByte(3) & 0xff) << 19)).ToString();
        }

        public static bool SetHeaderNc(string nc, ref Block headerBlock)
        {
            int ncRaw = 0;
            // On a parse failure ncRaw is 0, so Nc 0 is still written. The return value is true on
            // failure.
            bool ret = !int.TryParse(nc, out ncRaw); //return true if parse error
            SetHeaderNc(ncRaw, ref headerBlock);
            return ret;
        }

        public static bool SetHeaderNc(int nc, ref Block headerBlock)
        {
            // Keeps the version in bits 0–4 of byte 0. Nc bits above bit 26 are dropped.
            int tmp = headerBlock.GetByte(0);
            tmp &= VERSION_BYTE_MSK;
            tmp |= (nc & 0x7) << 5; 
            headerBlock.SetByte((byte)(tmp), 0);
            headerBlock.SetByte((byte)(nc >> 3), 1);
            headerBlock.SetByte((byte)(nc >> 11), 2);
            headerBlock.SetByte((byte)(nc >> 19), 3);
            return true;
        }
        /// <summary>
        /// Get the version from the header register. 
        /// Version is in byte 0: XX bits 0-4.
        /// </summary>
        /// <param name="headerBlock"></param>
        /// <returns></returns>
        public static int GetHeaderVersion(Block headerBlock)
        {
            if (headerBlock == null) return 0;
            // The version is 0–31; a null block gives 0.
            return headerBlock.GetByte(0) & VERSION_BYTE_MSK;
        }

        public static void SetHeaderVersion(byte version, ref Block headerBlock)
        {
            int tmp = headerBlock.GetByte(0);
            // Clears only bits 0–4, so the Nc bits sharing byte 0 survive.
            tmp &= ~VERSION_BYTE_MSK;
            tmp |= version & VERSION_BYTE_MSK;
            headerBlock.SetByte((byte)tmp, 0);
        }

    }
}
