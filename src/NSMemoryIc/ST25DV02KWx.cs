using System.Collections.Generic;

namespace mset.NSMemoryIc
{
    /// <summary>
    /// ST tags: 256 blocks of 4 bytes (the drivers use blocks up to 0xF8), the driver header at
    /// block 0. No block of theirs is guarded.
    /// </summary>
    public abstract class ST25DV02KWx : GuardedIc
    {
        private static readonly Dictionary<int, int[]> guards = new Dictionary<int, int[]>();

        protected override Dictionary<int, int[]> Guards => guards;

        public override uint GetMemorySize()
        {
            return 256 * GetBlockSize();
        }

        public override uint GetHeaderAddress()
        {
            return 0x00;
        }

        public override uint GetFirstUserDataBlockAddress()
        {
            return 0x00;
        }
    }

    public class ST25DV02KW1 : ST25DV02KWx
    {
    }

    public class ST25DV02KW2 : ST25DV02KWx
    {
    }
}
