/*
 * Builds a keyed set of ConfigBlocks from one data-array element. The element's name and size
 * attributes set Name and BlockSize, and each child element becomes a ConfigBlock of BlockSize
 * slots, stored under its register number. SetBlock keeps one block per number and GetBlock
 * returns null for an absent one, and FEDMConfigComparer relies on both.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace mset.NSComInterface.Nfc.FEDMConfig
{
    class DataArray
    {
        public Dictionary<int, ConfigBlock> Blocks { get; set; } = new Dictionary<int, ConfigBlock>();


        public DataArray(string name)
        {
            this.Name = name;
        }

        public DataArray(XElement dataArray)
        {
            this.SetDataArray(dataArray);
        }

        public void SetDataArray(XElement dataArray)
        {
            this.Blocks.Clear();

            int blocks = -1;
            int size = -1;

            XAttribute xname = dataArray.Attribute("name");
            
            if (xname != null)
            {
                this.Name = xname.Value;
            }

            XAttribute xblocks = dataArray.Attribute("blocks");
            if (xblocks != null)
            {
                if (!Int32.TryParse(xblocks.Value, out blocks))
                {
                    blocks = -1;
                }
            }

            // A missing or unparsable size leaves BlockSize unchanged, which is 0 for a fresh
            // instance, so every block is then built with an empty data array.
            XAttribute xsize = dataArray.Attribute("size");
            if (xsize != null)
            {
                if (!Int32.TryParse(xsize.Value, out size))
                {
                    size = -1;
                }
                else
                {
                    this.BlockSize = size;
                }

            }

            IEnumerable<XElement> elements = dataArray.Elements();
            foreach (XElement el in elements)
            {
                // Children whose number fails to parse all land under key 0, and the last of them
                // wins.
                this.SetBlock(new ConfigBlock(this.BlockSize, el));
            }

        }

        public void SetDataArray(Dictionary<int, ConfigBlock> blocks)
        {
            // Clearing happens before the swap, so anyone still holding the previous dictionary
            // object sees it empty.
            this.Blocks.Clear();
            this.Blocks = blocks;
        }

        public void SetBlock(ConfigBlock block)
        {
            if (this.Blocks.ContainsKey(block.Number))
            {
                this.Blocks.Remove(block.Number);
                this.Blocks.Add(block.Number, block);
            }
            else
            {
                this.Blocks.Add(block.Number, block);
            }
        }
        public string Name { get; set; }
        public int BlockSize { get; set; }
        public int BlockCount
        {
            get => this.Blocks.Count;
        }

        internal ConfigBlock GetBlock(int number)
        {
            if (this.Blocks.ContainsKey(number))
            {
                return this.Blocks[number];
            }

            return null;
        }
    }
}
