using System.Collections.Generic;

namespace mset.NSMemoryIc
{
    /// <summary>
    /// Tag memory where a password id guards a range of blocks. A guarded block is reachable once
    /// the session of its password is open; an RF reset closes every session.
    /// </summary>
    public abstract class GuardedIc : IcBase
    {
        private readonly HashSet<int> openSessions = new HashSet<int>();

        /// <summary>
        /// Password id to the first and last block it guards.
        /// </summary>
        protected abstract Dictionary<int, int[]> Guards { get; }

        /// <summary>
        /// Every IC here has 4-byte blocks.
        /// </summary>
        public override uint GetBlockSize()
        {
            return 4;
        }

        /// <summary>
        /// The driver header fills one block.
        /// </summary>
        public override uint GetHeaderSize(bool inBlocks)
        {
            return inBlocks ? 1 : GetBlockSize();
        }

        public override void ResetSession()
        {
            openSessions.Clear();
        }

        public override bool CheckSession(int blockAddress, byte command = 0)
        {
            int passwordNumber = GetSessionPasswordNumber(blockAddress, command);
            return passwordNumber < 0 || openSessions.Contains(passwordNumber);
        }

        public override int GetSessionPasswordNumber(int blockAddress, byte command = 0)
        {
            foreach (var guard in Guards)
            {
                if (blockAddress >= guard.Value[0] && blockAddress <= guard.Value[1])
                    return guard.Key;
            }
            return -1;
        }

        public override void OpenSession(int passwordNumber)
        {
            openSessions.Add(passwordNumber);
        }
    }
}
