/*
 * Drives the NFC layer against the simulated reader bus. Each test plugs readers through ReaderBus
 * and builds CommInterfaces on the shared MyEa aggregator to find the selected reader. It then
 * runs inventory, read, write, HF reset or reader configuration through the program's static NFC
 * helpers. The constructor resets the bus and the reader's config file, and records ClientLogEvent
 * messages and SelectedInterfaceEvent payloads so tests can assert on what the program reported.
 * The passwords and guarded ranges of a placed tag decide whether a read or write must authorize
 * first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using mset.NSComInterface;
using mset.NSComInterface.Model;
using mset.NSComInterface.Nfc;
using mset.NSComInterface.Nfc.Tasks;
using mset.NSComInterface.Nfc.Workers;
using mset.NSDevice;
using mset.NSDevice.NSMemory;
using mset.NSEventAggregator;
using mset.NSMemoryIc;
using ReaderSimulation;
using Xunit;

namespace mset.Tests
{
    public class NfcTests
    {
        private const string ReaderName = "ID ISC.MR102";
        private const string NlmUid = "E005B80000000001";
        private readonly List<string> clientLog = new List<string>();
        private readonly List<CommInterface> selected = new List<CommInterface>();

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test and starts each
        /// one with no readers plugged and no reader config file.
        /// </summary>
        public NfcTests()
        {
            ReaderBus.UnplugAll();
            // The reader's configuration backup goes to the Documents folder, which a Linux
            // machine may lack.
            Directory.CreateDirectory("documents");
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.GetFullPath("documents"));
            Directory.CreateDirectory("rconf");
            // Deleting the file makes CommInterfaces report that no configuration exists, which
            // the configuration test relies on.
            File.Delete(ConfigPath);
            MyEa.Instance.GetEvent<ClientLogEvent>().Subscribe(OnClientLog);
            MyEa.Instance.GetEvent<SelectedInterfaceEvent>().Subscribe(OnSelected);
        }

        /// <summary>
        /// With ReaderName this is "rconf/ID ISC.MR102.xml", relative to the working directory.
        /// </summary>
        private static string ConfigPath => "rconf/" + ReaderName + ".xml";

        private void OnClientLog(string message) => clientLog.Add(message);

        private void OnSelected(CommInterface inter) => selected.Add(inter);

        private static NfcComDevice SelectedReader(CommInterfaces interfaces)
        {
            // Assumes the active interface is the NFC one and that a reader is already selected;
            // with no selection the cast gives null.
            return (NfcComDevice)interfaces.GetActiveInterface().SelectedInterfaceDevice;
        }

        /// <summary>An NLM tag whose password id 1 guards blocks 0x00-0x03.</summary>
        private static SimulatedTag PlaceNlmTag(SimulatedReader reader, byte[] password)
        {
            var tag = new SimulatedTag(NlmUid);
            tag.Passwords[1] = password;
            // Blocks 0x00 to 0x03 can then be reached only after password 1 is presented, while
            // block 0x04 lies outside the range and stays open.
            tag.Guards[1] = System.Tuple.Create(0x00, 0x03);
            tag.SetBlock(0x00, new byte[] { 0x10, 0x20, 0x30, 0x40 });
            // The same header bytes that HeaderResolverTests resolves to NC "10120102", version 1.
            tag.SetBlock(0x04, new byte[] { 0xC1, 0x74, 0x4D, 0x13 });
            reader.PlaceTag(tag);
            return tag;
        }

        private static Device InventoryOne(NfcComDevice comDevice)
        {
            // Single throws unless the inventory finds exactly one tag, so callers must have
            // placed just one.
            return NfcInventory.Inventory(MyEa.Instance, comDevice).Single();
        }

        /// <summary>
        /// Builds an OBID file with an EEPROM and a RAM array of 16 CFG registers of 16 bytes,
        /// matching the simulated reader's layout. Every byte is "00" except RAM CFG0 b0; with 0x5A
        /// that attribute reads b0="5A".
        /// </summary>
        private static void WriteConfigFile(byte firstRamValue)
        {
            var arrays = new[] { SimulatedReader.EepromArray, SimulatedReader.RamArray }.Select(name =>
                "<data-array name=\"" + name + "\" blocks=\"16\" size=\"16\">" +
                string.Concat(Enumerable.Range(0, 16).Select(r => "<CFG" + r + " " + string.Join(" ", Enumerable.Range(0, 16).Select(b =>
                    "b" + b + "=\"" + (name == SimulatedReader.RamArray && r == 0 && b == 0 ? firstRamValue : 0).ToString("X2") + "\"")) + "/>")) +
                "</data-array>");
            File.WriteAllText(ConfigPath, "<OBID>" + string.Concat(arrays) + "</OBID>");
        }

        [Fact]
        public void OnePluggedReaderIsSelectedAndCheckedUntilUnplugged()
        {
            // Device id 7 appears in log texts as "[7]".
            ReaderBus.Plug(7, ReaderName);

            var interfaces = new CommInterfaces(MyEa.Instance);

            Assert.False(interfaces.NeedInterfaceChoose);
            Assert.Equal(ReaderName, SelectedReader(interfaces).Name);
            // The last SelectedInterfaceEvent payload must be the very object that is now active.
            Assert.Same(interfaces.GetActiveInterface(), selected.Last());
            Assert.True(interfaces.Check());

            ReaderBus.Unplug(7);
            // Unplugging marks the simulated reader as unplugged and takes it off the bus, so the
            // check must now fail.
            Assert.False(interfaces.Check());
        }

        [Fact]
        public void TwoPluggedReadersNeedAChoice()
        {
            ReaderBus.Plug(7, ReaderName);
            ReaderBus.Plug(8, ReaderName);

            var interfaces = new CommInterfaces(MyEa.Instance);

            Assert.True(interfaces.NeedInterfaceChoose);
            // With two readers and no choice made, nothing is selected, but both are offered as
            // comm devices.
            Assert.Null(interfaces.GetActiveInterface().SelectedInterfaceDevice);
            Assert.Equal(2, interfaces.GetActiveInterface().CommDevices.Count);
        }

        [Fact]
        public void SelectedReaderIsConfiguredFromItsFile()
        {
            var reader = ReaderBus.Plug(7, ReaderName);

            var interfaces = new CommInterfaces(MyEa.Instance);
            // The constructor deleted the config file, so building the interfaces logs that none
            // exists.
            Assert.Contains("No configuration file for this device: " + ReaderName, clientLog);

            WriteConfigFile(0x5A);
            // The reader's RAM CFG0 b0 starts at zero and the file asks for 0x5A, so configuring
            // must write that register to the reader.
            interfaces.GetActiveInterface().ConfigureCommDevice();
            Assert.Equal(0x5A, reader.Config[SimulatedReader.RamArray][0][0]);
            Assert.Equal("Configure " + ReaderName + " [7] reader.", clientLog.Last());

            // The reader now matches the file, so a second run only reports that it is properly
            // configured.
            interfaces.GetActiveInterface().ConfigureCommDevice();
            Assert.Equal(ReaderName + " [7] reader is properly configured.", clientLog.Last());
        }

        [Fact]
        public void InventoryGivesADevicePerTagWithTheIcItsUidSelects()
        {
            var reader = ReaderBus.Plug(7, ReaderName);
            var comDevice = SelectedReader(new CommInterfaces(MyEa.Instance));
            // No tags are in the field yet, so inventory gives no devices.
            Assert.Empty(NfcInventory.Inventory(MyEa.Instance, comDevice));

            reader.PlaceTag(new SimulatedTag("E002280000000001"));
            reader.PlaceTag(new SimulatedTag(NlmUid));
            reader.PlaceTag(new SimulatedTag("E004000000000001"));
            // One device per tag, keyed by Uuid; the UID alone decides which IC class each device
            // gets.
            var devices = NfcInventory.Inventory(MyEa.Instance, comDevice).ToDictionary(d => d.Uuid);

            Assert.IsType<ST25DV02KW1>(devices["E002280000000001"].Ic);
            Assert.IsType<NLM0011>(devices[NlmUid].Ic);
            Assert.Equal(Device.States.unresolved, devices[NlmUid].State);
            Assert.IsType<ICUNKNOWN>(devices["E004000000000001"].Ic);
            // A UID matching no known IC gives ICUNKNOWN and the incorrect state, while a known
            // NLM starts out unresolved.
            Assert.Equal(Device.States.incorrect, devices["E004000000000001"].State);
        }

        [Fact]
        public void ReadGetsGuardedBlocksAfterAuthorization()
        {
            var reader = ReaderBus.Plug(7, ReaderName);
            var comDevice = SelectedReader(new CommInterfaces(MyEa.Instance));
            // The tag's password 1 is what PasswordGenerator makes from its UID, so the read must
            // authorize with the same generator to reach block 0x00.
            PlaceNlmTag(reader, PasswordGenerator.Generate(NlmUid));
            var device = InventoryOne(comDevice);

            // Block 0x04 is open and block 0x00 is guarded, so both values arriving shows that the
            // read presented the password before reading the guarded block.
            Assert.True(NfcReadMemory.Read(MyEa.Instance, comDevice, device, new List<int> { 0x04, 0x00 }));

            Assert.Equal(new byte[] { 0xC1, 0x74, 0x4D, 0x13 }, device.IcMemory.GetRegister(0x04).GetData());
            Assert.Equal(new byte[] { 0x10, 0x20, 0x30, 0x40 }, device.IcMemory.GetRegister(0x00).GetData());
        }

        [Fact]
        public void ReadFailsWithAWrongPasswordOrWithoutTheTag()
        {
            var reader = ReaderBus.Plug(7, ReaderName);
            var comDevice = SelectedReader(new CommInterfaces(MyEa.Instance));
            PlaceNlmTag(reader, new byte[] { 1, 2, 3, 4 });
            var device = InventoryOne(comDevice);

            Assert.False(NfcReadMemory.Read(MyEa.Instance, comDevice, device, new List<int> { 0x04, 0x00 }));
            // Even the unguarded block 0x04 is missing, so a failed read stores none of the blocks
            // it asked for.
            Assert.Empty(device.IcMemory.GetMemory());
            Assert.False(device.Ic.CheckSession(0x00));
            // The tag holds no password 0, so presenting it is refused as well.
            Assert.False(NfcReadMemory.Read(MyEa.Instance, comDevice, device, new List<int> { 0x0C }));
            // No session was opened for block 0x00 nor for block 0x0C.
            Assert.False(device.Ic.CheckSession(0x0C));

            reader.RemoveTag(NlmUid);
            // Removing the tag clears its sessions and takes it out of the field, so even the open
            // block 0x04 can no longer be read.
            Assert.False(NfcReadMemory.Read(MyEa.Instance, comDevice, device, new List<int> { 0x04 }));
        }

        [Fact]
        public void WritePutsBlocksOnTheTagAndCountsAFailure()
        {
            var reader = ReaderBus.Plug(7, ReaderName);
            var comDevice = SelectedReader(new CommInterfaces(MyEa.Instance));
            var tag = PlaceNlmTag(reader, PasswordGenerator.Generate(NlmUid));
            var device = InventoryOne(comDevice);
            // Gives the device the same base that the header bytes on block 0x04 resolve to.
            device.Base = DeviceBaseFactory.Get("10120102", 1);
            device.IcMemory.SetMemory(new Block(0x01, new byte[] { 9, 8, 7, 6 }));
            device.IcMemory.SetMemory(new Block(0x05, new byte[] { 5, 4, 3, 2 }));

            // Block 0x01 is guarded and block 0x05 is not, so writing both means the write
            // authorized first; the order in the list is the reverse of the addresses.
            Assert.True(NfcWriteMemory.Write(MyEa.Instance, comDevice, device, new List<int> { 0x05, 0x01 }));
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, tag.GetBlock(0x01));
            Assert.Equal(new byte[] { 5, 4, 3, 2 }, tag.GetBlock(0x05));

            reader.RemoveTag(NlmUid);
            Assert.False(NfcWriteMemory.Write(MyEa.Instance, comDevice, device, new List<int> { 0x05 }));
            // The successful write above left the counter alone, so exactly the one failed write
            // is counted.
            Assert.Equal(1, device.InvalidWriteCounter);
        }

        [Fact]
        public void HfResetFailsOnceTheReaderIsUnplugged()
        {
            ReaderBus.Plug(7, ReaderName);
            var comDevice = SelectedReader(new CommInterfaces(MyEa.Instance));

            // HF reset works while reader 7 is plugged and fails once it is gone, through the same
            // reader object taken before unplugging.
            Assert.True(NfcResetHF.ResetHF(MyEa.Instance, comDevice.Reader.GetReaderImpl()));

            ReaderBus.Unplug(7);
            Assert.False(NfcResetHF.ResetHF(MyEa.Instance, comDevice.Reader.GetReaderImpl()));
        }
    }
}
