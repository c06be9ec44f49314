namespace mset.NSDevice
{
    public static class ECC
    {
        /// <summary>
        /// 7 bit ECC generation for ICs according Hamming code
        /// </summary>
        /// <param name="din">input number</param>
        /// <returns></returns>
        public static int Ecc_gen(int din)
        {
            // Data bits 1–3 move to bits 5–7 and bit 0 to bit 3. Parity goes into bits 4, 2 and 1,
            // and bit 0 is always cleared. Example: din 1 gives 0x0E.
            int c = ((din & 0xE) << 4) | (((din & 0x1) << 3) & 0xe8);
            int cr3, cr2, cr1;
            cr3 = (c >> 4) ^ (c >> 7) ^ (c >> 6) ^ (c >> 5);
            cr2 = (c >> 2) ^ (c >> 7) ^ (c >> 6) ^ (c >> 3);
            cr1 = (c >> 1) ^ (c >> 7) ^ (c >> 5) ^ (c >> 3);
            c = c | ((cr3 & 0x01) << 4) | ((cr2 & 0x01) << 2) | ((cr1 & 0x01) << 1);
            return (c & 0xFE);
        }

        /// <summary>
        /// 7 bit inverse ECC generation for verification and correction, accordind Hamming code.
        /// 7 compared inputs from 2 devices            
        /// </summary>
        /// <param name="din">input number in format: [D0 P0 D1 P1 D2 P2 D3] </param>
        /// <returns></returns>
        public static int Ecc_corr(int din)
        {
            int ecc;
            int cr3, cr2, cr1;
            cr3 = (din >> 4) ^ (din >> 7) ^ (din >> 6) ^ (din >> 5);
            cr2 = (din >> 2) ^ (din >> 7) ^ (din >> 6) ^ (din >> 3);
            cr1 = (din >> 1) ^ (din >> 7) ^ (din >> 5) ^ (din >> 3);
            // Syndromes 3, 5, 6 and 7 point at a data bit and flip it. Syndromes 1, 2 and 4 mean a
            // parity bit was hit, and the data is returned unchanged. Example: 0x06 (0x0E with bit
            // 3 flipped) has syndrome 3 and returns 1.
            int esynd = ((cr3 & 0x01) << 2) | ((cr2 & 0x01) << 1) | (cr1 & 0x01);
            ecc = ((din >> 4) & 0x8) | ((din >> 4) & 0x4) | ((din >> 4) & 0x2) | ((din >> 3) & 0x1);
            if (esynd == 3) { ecc ^= 0x1; }
            else if (esynd == 5) { ecc ^= 0x2; }
            else if (esynd == 6) { ecc ^= 0x4; }
            else if (esynd == 7) { ecc ^= 0x8; }
            return (ecc & 0xf);
        }
    }
}
