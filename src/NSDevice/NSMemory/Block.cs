using mset.NSTools;

namespace mset.NSDevice.NSMemory
{
    /// <summary>
    /// One memory block holding its own copy of the bytes. Reads past the end return zero, but
    /// SetByte indexes the array directly, so an out-of-range position throws.
    /// </summary>
    public class Block
    {
        private readonly int size;
        /// <summary>
        /// Block address.
        /// </summary>
        private readonly int address;
        private byte[] data;

        /// <summary>
        /// Create instance of block accordnig memory block data.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="data"></param>
        public Block(int address, byte[] data)
        {
            // A null array leaves data null. IsZero then returns true and GetByte returns 0.
            if (data == null)
                return;

            size = data.Length;
            // The array is copied, so later changes to the caller's array do not reach the block.
            this.data = new byte[data.Length];
            this.address = address;
            for (int i = 0; i < data.Length; i++)
            {
                this.data[i] = data[i];
            }
        }

        public Block(int address, byte b0, byte b1, byte b2, byte b3) : this(address, new byte[] { b0, b1, b2, b3 })
        {
        }

        /// <summary>
        /// //Create instance of block accordnig memory block size. Fill data by zeros.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="address"></param>
        public Block(int size, int address)
        {
            // A size of 0 or less leaves data null.
            if (size <= 0)
                return;

            this.data = new byte[size];
            this.address = address;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = 0x00;
            }
        }

        public bool IsZero()
        {
            //case, when Block is null
            if (data == null || (data.Length == 0))
                return true;

            //case when block has size but contains zeroes
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != 0)
                    return false;
            }

            return true;
        }

        public int GetAddress()
        {
            return address;
        }

        public byte[] GetData()
        {
            return data;
        }

        public byte GetByte(int pos)
        {
            // Positions past the end read as 0; a negative position still throws.
            if (data == null || pos > data.Length - 1)
            {
                return 0x00;
            }
            else return data[pos];
        }

        /// <summary>
        /// Sets byte and return setted value
        /// </summary>
        /// <param name="data"></param>
        /// <param name="pos"></param>
        /// <returns>Return inserted value</returns>
        public byte SetByte(byte data, int pos)
        {
            return this.data[pos] = data;
        }

        /// <summary>
        /// Return 4 bytes in register that counts as int. 
        /// </summary>
        /// <returns></returns>
        public int GetIntData()
        {
            // Little-endian over the first 4 bytes. Example: {0x01, 0x02, 0x03, 0x04} gives
            // 0x04030201. Fewer than 4 bytes throws.
            return (int)(((data[3] << 24)) & 0xFF000000 |
                         ((data[2] << 16)) & 0xFF0000 |
                         ((data[1] << 8)) & 0xFF00 |
                         (data[0]) & 0xFF);
        }

        public override string ToString()
        {
            string s = "";
            // Prints bytes 3 down to 0, high byte first. The address is cut to one byte.
            s += "[" + StringByte.ByteToString((byte)address) + "]:[";
            s += StringByte.ByteToString(GetByte(3)) + ", ";
            s += StringByte.ByteToString(GetByte(2)) + ", ";
            s += StringByte.ByteToString(GetByte(1)) + ", ";
            s += StringByte.ByteToString(GetByte(0)) + "]";
            return s;
        }

        /// <summary>
        /// Compares only the first 4 bytes as an int, so blocks that match there are equal whatever
        /// their length or address.
        /// </summary>
        public bool Equals(Block block)
        {
            if (block == null)
            {
                return false;
            }
            else return (this.GetIntData() == block.GetIntData());
        }

        /// <summary>
        /// Deep copy through the array-copying constructor.
        /// </summary>
        internal Block Copy()
        {
            return new Block(address, data);
        } 
    }
}
