
/*
 * Describes one device type by its fixed memory layout of 12 blocks of 4 bytes (48 bytes). The
 * layout is reported through the DeviceBase overrides, and the display name is set at
 * construction.
 */
namespace mset.NSDevice.NSConcrateDevice.NC10120143V1
{
    class NC10120143V1Base : NSDevice.DeviceBase
    {
        private const int MemoryBlockSize = 4;
        private const int MemorySizeInBlocks = 12;

        public NC10120143V1Base()
            : base()
        {
            Name = "LED Driver 40W 65-200V 0.1-0.42A HT-NFC-L280";
            // Raises the change notification so views already bound to Name pick up the value set
            // here.
            NotifyPropertyChanged("Name");
        }


        #region OverridenMethods

        public override int GetMemoryBlockSize()
        {
            return MemoryBlockSize;
        }

        public override int GetMemorySizeInBlocks()
        {
            return MemorySizeInBlocks;
        }

        #endregion
    }
}
