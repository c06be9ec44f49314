using static mset.NSDevice.NSConcrateDevice.NC10120102V1.NC10120102V1Addresses;
using mset.NSDevice.NSConcrateDevice;

namespace mset.NSDevice.NSConcrateDevice.NC10120102V1
{
    internal class NC10120102V1Base : DeviceBase
    {
        /// <summary>
        /// 13 blocks of 4 bytes (0x00-0x0C, the access code at 0x0C) give 52 bytes of tag memory.
        /// </summary>
        private const int MemoryBlockSize = 4;
        private const int MemorySizeInBlocks = 13;

        public NC10120102V1Base()
        {
            Name = "LED Driver 40W 25-54V 0.3-1A NFC-L360";
            // Raised so bindings pick up the model name set here.
            NotifyPropertyChanged(nameof(Name));
        }

        public override int GetMemoryBlockSize()
        {
            return MemoryBlockSize;
        }

        public override int GetMemorySizeInBlocks()
        {
            return MemorySizeInBlocks;
        }
    }
}
