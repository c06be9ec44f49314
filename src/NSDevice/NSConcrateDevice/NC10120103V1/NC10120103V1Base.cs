using static mset.NSDevice.NSConcrateDevice.NC10120103V1.NC10120103V1Addresses;

namespace mset.NSDevice.NSConcrateDevice.NC10120103V1
{
    internal class NC10120103V1Base : DeviceBase
    {
        #region PRIVATE FIELDS

        /// <summary>
        /// Four-byte blocks times thirteen blocks (0x00-0x0C, the access code at 0x0C) gives 52
        /// bytes. Every offset in NC10120103V1Addresses must stay between 0 and 3.
        /// </summary>
        private const int MemoryBlockSize = 4;
        private const int MemorySizeInBlocks = 13;

        #endregion

        #region CTOR

        public NC10120103V1Base() : base()
        {
            Name = "LED Driver 80W 25-54V 0.7-2A NFC-L360";
            NotifyPropertyChanged("Name");
        }

        #endregion

        #region PUBLIC METHODS

        public override int GetMemoryBlockSize()
        {
            return 4;
        }

        public override int GetMemorySizeInBlocks()
        {
            return MemorySizeInBlocks;
        }

        #endregion
    }
}
