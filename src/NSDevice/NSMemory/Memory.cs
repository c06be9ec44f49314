/*
 * Holds device memory as a sparse map from block address to Block, with every block BlockSize
 * bytes long. BlockSize comes from the constructor or, if still 0, from the first block passed to
 * SetMemory(List). The SetBlocksData and SetMemory writers publish MemoryChangedEvent when an
 * aggregator is set. Readers return byte arrays or Block lists, and Print and Equals compare or
 * dump the contents.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
namespace mset.NSDevice.NSMemory
{
    public class Memory
    {
        public Device Parent { get; set; }
        public static Exception EXCEPTION_NO_REGISTER_AVAILABLE = new Exception("No require data register available");
        /// <summary>
        /// Keys are block addresses, not byte addresses.
        /// </summary>
        protected Dictionary<int, Block> memory = null;
        /// <summary>
        /// Leaves BlockSize at 0 and Ea null. SetBlocksData divides by BlockSize, so it must be set
        /// before that is used.
        /// </summary>
        public Memory()
        {
            memory = new Dictionary<int, Block>();
        }
        public Memory(Prism.Events.IEventAggregator _ea, int blockSize)
        {
            Ea = _ea;
            BlockSize = blockSize;
            memory = new Dictionary<int, Block>();
        }
        public int BlockSize { get; private set; }
        public Prism.Events.IEventAggregator Ea { get; set; }

        public bool ContainsAddress(int address)
        {
            return memory.ContainsKey(address);
        }

        public Block GetRegister(int address)
        {
            if (memory.ContainsKey(address))
                return memory[address];
            else
                return null;
        }

        /// <summary>
        /// Concatenates count blocks in ascending address order. For example, BlockSize 4, start 2
        /// and count 3 gives 12 bytes from blocks 2, 3 and 4. Every address in the range must be
        /// present, or the dictionary indexer throws.
        /// </summary>
        public byte[] GetBlocksData(uint startAddress, int count)
        {
            byte[] result = new byte[BlockSize * count];
            int ix = 0;
            for (int a = (int)startAddress; a < startAddress + count; a++)
            {
                byte[] blockData = memory[a].GetData();
                for (int i = 0; i < BlockSize; i++)
                {
                    result[ix] = blockData[i];
                    ix++;
                }
            }
            return result;
        }

        /// <summary>
        /// Cuts data into BlockSize chunks, one new Block per consecutive address. For example, 8
        /// bytes at address 5 with BlockSize 4 fill blocks 5 and 6. Null data or a length that is
        /// not a multiple of BlockSize returns false without changes. An empty array writes
        /// nothing, still publishes, and returns true.
        /// </summary>
        public bool SetBlocksData(int startAddress, byte[] data)
        {
            if (data == null)
                return false;
            int count = Math.DivRem(data.Length, BlockSize, out int rem);
            if (rem != 0) return false;
            for (int i = 0; i < count; i++)
            {
                byte[] blockData = new byte[BlockSize];
                for (int j = 0; j < BlockSize; j++)
                {
                    blockData[j] = data[i * BlockSize + j];
                }
                memory[startAddress] = null;
                memory[startAddress] = new Block(startAddress, blockData);
                startAddress++;
            }
            // Published once, after all blocks are written.
            Ea?.GetEvent<NSEventAggregator.MemoryChangedEvent>().Publish(this);
            return true;
        }

        /// <summary>
        /// Merges copies of the source's blocks into this map. Addresses the source lacks keep
        /// their current blocks.
        /// </summary>
        public void SetMemory(Memory memory)
        {

            foreach (KeyValuePair<int, Block> block in memory.GetMemory())
            {
                if (this.memory.ContainsKey(block.Key))
                {
                    this.memory[block.Key] = block.Value.Copy();
                }
                else
                    this.memory.Add(block.Key, block.Value.Copy());
            }
            Ea?.GetEvent<NSEventAggregator.MemoryChangedEvent>().Publish(this);
        }

        /// <summary>
        /// Stores the given Block object itself, keyed by its own address.
        /// </summary>
        public void SetMemory(Block register)
        {
            if (memory.ContainsKey(register.GetAddress()))
            {
                memory[register.GetAddress()] = null;
                memory[register.GetAddress()] = register;
            }
            else
                memory.Add(register.GetAddress(), register);
            Ea?.GetEvent<NSEventAggregator.MemoryChangedEvent>().Publish(this);
        }

        /// <summary>
        /// Each block goes through SetBlocksData, so a block longer than BlockSize spreads over the
        /// following addresses. One event is published per block, plus a final one.
        /// </summary>
        public void SetMemory(List<Block> blocks)
        {
            if (BlockSize == 0 && blocks != null && blocks.Count > 0)
            {
                BlockSize = blocks[0].GetData().Length;
            }
            foreach (Block block in blocks)
            {
                SetBlocksData(block.GetAddress(), block.GetData());
            }
            Ea?.GetEvent<NSEventAggregator.MemoryChangedEvent>().Publish(this);
        }

        /// <summary>
        /// Order follows dictionary enumeration, not sorted addresses.
        /// </summary>
        public List<Block> GetMemoryArray()
        {
            List<Block> blocks = new List<Block>();
            foreach (KeyValuePair<int, Block> kv in memory)
            {
                blocks.Add(kv.Value);
            }
            return blocks;
        }
        /// <summary>
        /// Returns the internal dictionary itself, so edits made through it publish no event.
        /// </summary>
        public Dictionary<int, Block> GetMemory()
        {
            return memory;
        }

        public List<Block> GetMemory(List<int> adresses)
        {
            // Missing addresses are skipped, so the result can be shorter than the input.
            if (adresses == null || adresses.Count == 0) return new List<Block>();
            List<Block> blocks = new List<Block>();
            foreach (int ad in adresses)
            {
                if (memory.ContainsKey(ad))
                {
                    blocks.Add(GetRegister(ad));
                }
            }
            return blocks;
        }

        public bool IsInitialized()
        {
            if (memory.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// One row per non-null block: the hex address, then bytes from the highest index down to
        /// 0. For example, data {11,22,33,44} at 0x02 prints "02 ║ 44 33 22 11". The column header
        /// assumes 4-byte blocks.
        /// </summary>
        public string Print()
        {
            if (memory.Count <= 0)
            {
                return "No block memory available!\n";
            }
            string s = "";
            s += "\nAd ║ B3 B2 B1 B0 \n";
            s += "═══╬════════════\n";
            foreach (KeyValuePair<int, Block> kv in memory)
            {
                Block register = kv.Value;
                if (register is null) continue;
                s += register.GetAddress().ToString("X2") + " ║ ";
                for (int b = BlockSize - 1; b >= 0; b--)
                {
                    s += register.GetByte(b).ToString("X2") + " ";
                }
                s += "\n";
            }
            return s;
        }

        /// <summary>
        /// One-directional: every non-null block here must exist and be equal in mem, but extra
        /// addresses in mem are ignored. So a.Equals(b) can differ from b.Equals(a).
        /// </summary>
        public bool Equals(Memory mem)
        {
            if (mem == null) return false;
            foreach (KeyValuePair<int, Block> kv in memory)
            {
                Block block = kv.Value;
                if (block is null) continue;
                if (mem.ContainsAddress(kv.Key))
                {
                    Block otherBlock = mem.GetRegister(kv.Key);
                    if (otherBlock is null)
                        return false;
                    if (!otherBlock.Equals(block))
                        return false;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
    }

}
