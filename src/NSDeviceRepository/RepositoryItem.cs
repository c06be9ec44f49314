/*
 * Describes one stored memory image and serialises it into a byte array: a fixed header followed
 * by the raw data.
 */
using System;

namespace mset.NSDeviceRepository
{
    class RepositoryItem
    {
        const int fileVersionSize = 1; //1 byte      0
        const int timeStampSize = 10; //4 byte      1
        const int uuidSize = 16;    //16 Byte      5
        const int blockSize = 1;     //1 Byte      21  z.B. memory size, 128
        const int bloksOfDataSize = 4;  // 4 Byte    22  Anzahl der Datenbloecke
        /// <summary>
        /// Byte offsets of each header field within the array built by Get.
        /// </summary>
        const int fileVersionPos = 0;
        const int timeStampPos = 1;
        const int uuidPos = 5;
        const int blockSizePos = 21;
        const int bloksOfDataSizePos = 22;
        const int dataPos = 26;

        public int Timestamp { get; set; }
        public string Uuid { get; set; }
        public byte FileVersion { get; set; } = 1;
        public byte BlockSize { get; set; }
        public int Blocks { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// Version is at 0, timestamp at 1–4 big-endian, Uuid at 5–20, block size at 21, block
        /// count at 22–25 big-endian, and data from 26. Each Uuid character is cast to one byte,
        /// cut after 16 and zero-padded when shorter. The array holds 32 + BlockSize*Blocks bytes:
        /// BlockSize 4 and Blocks 2 give 40 bytes, the 8 data bytes end at index 33, and the rest
        /// stay zero.
        /// </summary>
        public byte[] Get()
        {
            int dataSize = 32 + (BlockSize * Blocks);
            byte[] memory = new byte[dataSize];
            int i = 0;
            memory[i++] = FileVersion;
            memory[i++] = (byte)((Timestamp & 0xFF000000) >> 24);
            memory[i++] = (byte)((Timestamp & 0x00FF0000) >> 16);
            memory[i++] = (byte)((Timestamp & 0x0000FF00) >> 8);
            memory[i++] = (byte)((Timestamp & 0x000000FF));
            for (int n = 0; n<16; n++)
            {
                if (n<Uuid.Length)
                {
                    memory[i++] = (byte)Uuid[n];
                }
                else
                {
                    memory[i++] = (byte)0;
                }
            }
            memory[i++] = BlockSize;
            memory[i++] = (byte)((Blocks & 0xFF000000) >> 24);
            memory[i++] = (byte)((Blocks & 0x00FF0000) >> 16);
            memory[i++] = (byte)((Blocks & 0x0000FF00) >> 8);
            memory[i++] = (byte)((Blocks & 0x000000FF));
            foreach (byte d in Data)
            {
                memory[i++] = d;
            }
            return memory;
        }
        public void Set(byte[] data)
        {

        }

    }
}
