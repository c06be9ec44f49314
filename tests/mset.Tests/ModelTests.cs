/*
 * Exercises the program's model singletons directly, with no reader involved. The tests cover
 * hardware keys from KeyContainer, storing and restoring a device through DeviceRepository, Device
 * change notification and equality, removal from the Devices list, and loading a broken config
 * file. KeyContainer, DeviceRepository, Devices and MyEa are shared instances, so a test that adds
 * to one removes what it added again.
 */
using System;
using System.IO;
using System.Linq;
using mset.NSConfigXml;
using mset.NSDevice;
using mset.NSDevice.NSMemory;
using mset.NSDeviceRepository;
using mset.NSEventAggregator;
using mset.NSKeysContainer.Model;
using mset.NSMemoryIc;
using Xunit;

namespace mset.Tests
{
    public class ModelTests
    {
        [Fact]
        public void AddedKeyCodeUnlocksTheKeyItGenerates()
        {
            // The same key code is both registered and used to generate the key, so the check
            // below must succeed and report that code as the name.
            KeyContainer.Instance.AddKey(new KeyCode("AB12CD34"));
            byte[] key = KeyContainer.Instance.GenerateHardwareKey(new KeyCode("AB12CD34"), 2);

            Assert.True(KeyContainer.Instance.CheckHardwareKey(key, out string name));
            Assert.Equal("AB12CD34", name);
            // A two-byte key made from the bitwise complement of the first two generated bytes
            // must not pass the check.
            Assert.False(KeyContainer.Instance.CheckHardwareKey(new byte[] { (byte)~key[0], (byte)~key[1] }, out _));
        }

        [Fact]
        public void RepositoryKeepsAReadDeviceUntilDeleted()
        {
            Directory.CreateDirectory("documents");
            // The expected file path below is built from this same folder, so Store must place its
            // restore file under it.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.GetFullPath("documents"));
            var device = new Device(MyEa.Instance, new NLM0010 { Uuid = "E005B00000000042" });
            device.IcMemory.SetMemory(new Block(0x04, new byte[] { 0xC1, 0x74, 0x4D, 0x13 }));
            device.IcMemory.SetMemory(new Block(0x05, new byte[] { 1, 2, 3, 4 }));
            // The test expects one XML file per device, named by the device's Uuid, in
            // documents/mset/restore.
            string file = Path.Combine(Path.GetFullPath("documents"), "mset", "restore", "E005B00000000042.xml");

            Assert.True(DeviceRepository.Instance.Store(device));
            Assert.True(File.Exists(file));
            // The stored text must not contain "memory" anywhere, yet Restore below still gives
            // back both registers.
            Assert.DoesNotContain("memory", File.ReadAllText(file));
            Assert.True(DeviceRepository.Instance.Exists(device));
            Memory restored = DeviceRepository.Instance.Restore(device);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, restored.GetRegister(0x05).GetData());
            // Two registers were set, at 0x04 and 0x05, so the restored array must hold exactly
            // two.
            Assert.Equal(2, restored.GetMemoryArray().Count);

            DeviceRepository.Instance.Delete(device);
            Assert.False(DeviceRepository.Instance.Exists(device));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void DeviceStateRefreshesItsShownStateAndDevicesCompareWithoutFeatures()
        {
            var device = new Device(MyEa.Instance, new NLM0010 { Uuid = "E005B00000000044" });
            var raised = new System.Collections.Generic.List<string>();
            device.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            device.State = Device.States.programmed;

            // Setting State must also raise PropertyChanged for UIStateString, so anything bound
            // to the shown state refreshes.
            Assert.Contains("UIStateString", raised);
            // These two devices have different Uuids but must still compare equal.
            Assert.True(device.Equals(new Device(MyEa.Instance, new NLM0010 { Uuid = "E005B00000000045" })));
        }

        [Fact]
        public void RemovingADeviceKeepsTheOthers()
        {
            var first = new Device(MyEa.Instance, new NLM0010 { Uuid = "E005B00000000046" });
            var second = new Device(MyEa.Instance, new NLM0010 { Uuid = "E005B00000000047" });
            Devices.Instance.AddDevice(first);
            Devices.Instance.AddDevice(second);

            Devices.Instance.Remove(second);

            Assert.True(Devices.Instance.DeviceExists(first.Uuid));
            Assert.False(Devices.Instance.DeviceExists(second.Uuid));
            // Removes the remaining device so the shared Devices list is left as it was before
            // this test.
            Devices.Instance.Remove(first);
        }

        [Fact]
        public void LoadingAnInvalidConfigFileWithoutAnAggregatorLeavesTheDevice()
        {
            // "<device" is truncated XML, so parsing it cannot succeed.
            File.WriteAllText("invalid.xml", "<device");
            var device = new Device(MyEa.Instance, new NLM0010 { Uuid = "E005B00000000043" });

            // Passing null for the aggregator checks that a load failure with nothing to report to
            // neither throws nor fills the device's memory.
            new ConfigFileProcessor(null).LoadConfig("invalid.xml", device);

            Assert.Empty(device.IcMemory.GetMemory());
        }
    }
}
