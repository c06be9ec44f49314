/*
 * Checks that a header block at address 4 holding C1 74 4D 13 resolves to NC "10120102" and
 * version 1, and that the device base built for that NC and version reports version 1.
 */
using mset.NSDevice;
using mset.NSDevice.NSMemory;
using Xunit;

// The tests share the program's singletons and the simulated bus.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mset.Tests
{
    public class HeaderResolverTests
    {
        [Fact]
        public void HeaderBlockGivesNcAndVersion()
        {
            var header = new Block(4, new byte[] { 0xC1, 0x74, 0x4D, 0x13 });

            Assert.Equal("10120102", HeaderResolver.GetHeaderNc(header));
            Assert.Equal(1, HeaderResolver.GetHeaderVersion(header));
            Assert.Equal(1, DeviceBaseFactory.Get(HeaderResolver.GetHeaderNc(header), 1).GetVersion());
        }
    }
}
