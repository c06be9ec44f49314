/*
 * Describes one device model with a fixed display name and a memory layout reported through two
 * DeviceBase overrides.
 */
namespace mset.NSDevice.NSConcrateDevice.NC10120129V1
{
    class NC10120129V1Base : DeviceBase
    {
        private const int MemoryBlockSize = 4;
        /// <summary>
        /// With blocks of 4, the 13 blocks span 52 units in total.
        /// </summary>
        private const int MemorySizeInBlocks = 13;

        public NC10120129V1Base()
        {
            Name = "LED Driver 170W 100-300V 0.4-1.05A NFC-L360";
            NotifyPropertyChanged("Name");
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
