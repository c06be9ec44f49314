namespace mset.NSTools
{
    static class CrcChecker
    {
        /// <summary>
        /// True when data is present and its CRC-8 is crc.
        /// </summary>
        public static bool CheckCrc(byte crc, byte[] data)
        {
            return data != null && Crc8.ComputeChecksum(data) == crc;
        }
    }
}
