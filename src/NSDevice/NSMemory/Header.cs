/*
 * Wraps the Block that holds a device header. It exposes that block's fields by delegating to
 * HeaderResolver. Setters pass the block by ref, so the resolver may replace the wrapped block
 * reference.
 */
namespace mset.NSDevice.NSMemory
{
    public class Header
    {
        private Block RawHeader = null;
        public Header(Block block)
        {
            RawHeader = block;
        }
        public void SetRawHeader(Block block)
        {
            RawHeader = block;
        }
        public Block GetRawData()
        {
            return RawHeader;
        }
        public string GetNc()
        {
            return HeaderResolver.GetHeaderNc(RawHeader);
        }
        public void SetNc(string nc)
        {
            HeaderResolver.SetHeaderNc(nc,ref RawHeader);
        }
        public int GetVersion()
        {
            return HeaderResolver.GetHeaderVersion(RawHeader);
        }
        public void SetVersion(int version)
        {
            // In the default unchecked context, the byte cast keeps only the low 8 bits, so 0x1FF
            // becomes 0xFF.
            HeaderResolver.SetHeaderVersion((byte)version,ref RawHeader);
        }
        public bool IsZeros()
        {
            // A missing block counts as all zeros.
            bool result = true;
            if(RawHeader != null)
            {
                if (!RawHeader.IsZero())
                    result = false;
            }
            return result;
        }

        public void Copy(Header header)
        {
            // Takes the other header's Block reference, so both headers point at the same Block
            // object until one of them replaces it.
            SetRawHeader(header.RawHeader);
        }
    }
}
