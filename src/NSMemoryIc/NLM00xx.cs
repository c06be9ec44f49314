using System.Collections.Generic;

namespace mset.NSMemoryIc
{
    /// <summary>
    /// NLM tags: 13 blocks of 4 bytes, the driver header at block 0x04, user blocks 0x04-0x08.
    /// </summary>
    public abstract class NLM00xx : GuardedIc
    {
        /// <summary>
        /// Password id 1 is presented at block 0x03 and guards 0x00-0x03; id 0 is presented at
        /// 0x0C and guards 0x09-0x0C.
        /// </summary>
        private static readonly Dictionary<int, int[]> guards = new Dictionary<int, int[]>
        {
            { 1, new[] { 0x00, 0x03 } },
            { 0, new[] { 0x09, 0x0C } },
        };

        protected override Dictionary<int, int[]> Guards => guards;

        public override uint GetMemorySize()
        {
            return 13 * GetBlockSize();
        }

        public override uint GetHeaderAddress()
        {
            return 0x04;
        }

        public override uint GetFirstUserDataBlockAddress()
        {
            return 0x04;
        }
    }

    public class NLM0010 : NLM00xx
    {
    }

    public class NLM0011 : NLM00xx
    {
    }
}
