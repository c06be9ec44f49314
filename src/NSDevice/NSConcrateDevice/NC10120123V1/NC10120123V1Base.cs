/*
 * Sets the display Name in the constructor, raises a change notification for it, and reports a
 * memory of 12 blocks of 4 bytes, 48 bytes in all.
 */
namespace mset.NSDevice.NSConcrateDevice.NC10120123V1
{
    internal class NC10120123V1Base : DeviceBase
    {
        private const int MemoryBlockSize = 4;
        private const int MemorySizeInBlocks = 12;

        public NC10120123V1Base()
        {
            Name = "LED Driver 40W 65-200V 0.1-0.42A NFC-L280";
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
