using System.Collections.Generic;

namespace mset.NSMemoryIc
{
    /// <summary>
    /// A tag whose UID names no known IC: it has no header, so it is never resolved.
    /// </summary>
    public class ICUNKNOWN : GuardedIc
    {
        private static readonly Dictionary<int, int[]> guards = new Dictionary<int, int[]>();

        protected override Dictionary<int, int[]> Guards => guards;

        public override uint GetMemorySize()
        {
            return 0;
        }

        public override uint GetHeaderAddress()
        {
            return 0;
        }

        public override uint GetHeaderSize(bool inBlocks)
        {
            return 0;
        }

        public override uint GetFirstUserDataBlockAddress()
        {
            return 0;
        }
    }
}
