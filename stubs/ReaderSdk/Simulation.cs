// Stand-in for the RFID reader hardware: a simulated USB bus with readers and ISO 15693 tags.
// Tests plug readers and place tags through ReaderBus; a person running the program sets
// MSET_READER_SIM to a folder of <UID>.tag files instead (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ReaderSimulation
{
    public static class ReaderBus
    {
        private static readonly Dictionary<long, SimulatedReader> readers = new Dictionary<long, SimulatedReader>();
        private static SimulatedReader folderReader;

        public static SimulatedReader Plug(long deviceId, string name)
        {
            lock (readers)
            {
                var reader = new SimulatedReader(deviceId, name);
                readers[deviceId] = reader;
                return reader;
            }
        }

        public static void Unplug(long deviceId)
        {
            lock (readers)
            {
                if (readers.TryGetValue(deviceId, out SimulatedReader reader))
                {
                    reader.Plugged = false;
                    readers.Remove(deviceId);
                }
            }
        }

        public static void UnplugAll()
        {
            foreach (long id in PluggedIds())
                Unplug(id);
        }

        internal static List<long> PluggedIds()
        {
            string folder = Environment.GetEnvironmentVariable("MSET_READER_SIM");
            lock (readers)
            {
                if (!string.IsNullOrEmpty(folder) && folderReader == null)
                {
                    folderReader = new SimulatedReader(1, "ID ISC.PRH101-U") { Folder = folder };
                    readers[folderReader.DeviceId] = folderReader;
                }
                return readers.Keys.ToList();
            }
        }

        internal static SimulatedReader Find(long deviceId)
        {
            lock (readers)
                return readers.TryGetValue(deviceId, out SimulatedReader reader) ? reader : null;
        }
    }

    public class SimulatedReader
    {
        public const string EepromArray = "Reader EEPROM-Parameter";
        public const string RamArray = "Reader RAM-Parameter";
        public const int ConfigBlockSize = 16;

        internal SimulatedReader(long deviceId, string name)
        {
            DeviceId = deviceId;
            Name = name;
            foreach (string array in new[] { EepromArray, RamArray })
            {
                Config[array] = new SortedDictionary<int, byte[]>();
                for (int i = 0; i < 16; i++)
                    Config[array][i] = new byte[ConfigBlockSize];
            }
        }

        public long DeviceId { get; }
        public string Name { get; }
        public bool Plugged { get; internal set; } = true;
        internal string Folder { get; set; }

        /// <summary>The reader's configuration: register arrays by name, registers by number.</summary>
        public Dictionary<string, SortedDictionary<int, byte[]>> Config { get; } = new Dictionary<string, SortedDictionary<int, byte[]>>();

        private readonly List<SimulatedTag> field = new List<SimulatedTag>();

        public void PlaceTag(SimulatedTag tag)
        {
            lock (field)
                field.Add(tag);
        }

        public void RemoveTag(string uid)
        {
            lock (field)
            {
                foreach (var tag in field.Where(t => t.Uid == uid))
                    tag.OpenSessions.Clear();
                field.RemoveAll(t => t.Uid == uid);
            }
        }

        public bool InField(SimulatedTag tag)
        {
            lock (field)
                return Plugged && field.Contains(tag);
        }

        /// <summary>RF reset or RF off: every tag drops its open sessions.</summary>
        internal void ResetField()
        {
            lock (field)
                foreach (var tag in field)
                    tag.OpenSessions.Clear();
        }

        internal List<SimulatedTag> Tags()
        {
            if (Folder != null)
                LoadFolder();
            lock (field)
                return field.ToList();
        }

        private void LoadFolder()
        {
            var files = Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.tag") : new string[0];
            lock (field)
            {
                var uids = files.Select(f => Path.GetFileNameWithoutExtension(f).ToUpperInvariant()).ToList();
                field.RemoveAll(t => !uids.Contains(t.Uid));
                foreach (string file in files)
                {
                    string uid = Path.GetFileNameWithoutExtension(file).ToUpperInvariant();
                    var tag = field.FirstOrDefault(t => t.Uid == uid);
                    if (tag == null)
                    {
                        tag = new SimulatedTag(uid) { File = file };
                        field.Add(tag);
                    }
                    tag.Load(File.ReadAllLines(file));
                }
            }
        }
    }

    public class SimulatedTag
    {
        public const int BlockSize = 4;

        /// <param name="uid">16 upper-case hex characters, most significant byte first.</param>
        public SimulatedTag(string uid, int blockCount = 256)
        {
            Uid = uid;
            Memory = new byte[blockCount * BlockSize];
        }

        public string Uid { get; }
        public byte[] Memory { get; private set; }
        public int BlockCount => Memory.Length / BlockSize;
        public Dictionary<int, byte[]> Passwords { get; } = new Dictionary<int, byte[]>();
        /// <summary>First and last block that each password id guards.</summary>
        public Dictionary<int, Tuple<int, int>> Guards { get; } = new Dictionary<int, Tuple<int, int>>();
        public HashSet<int> OpenSessions { get; } = new HashSet<int>();
        internal string File { get; set; }

        public byte[] GetBlock(int address)
        {
            return Memory.Skip(address * BlockSize).Take(BlockSize).ToArray();
        }

        public void SetBlock(int address, byte[] data)
        {
            Array.Copy(data, 0, Memory, address * BlockSize, BlockSize);
        }

        /// <summary>A block is reachable when it exists and no closed session guards it.</summary>
        internal bool Accessible(long address)
        {
            return address >= 0 && address < BlockCount
                && Guards.All(g => address < g.Value.Item1 || address > g.Value.Item2 || OpenSessions.Contains(g.Key));
        }

        internal bool Present(int passwordId, byte[] password)
        {
            if (!Passwords.TryGetValue(passwordId, out byte[] expected) || !expected.SequenceEqual(password))
                return false;
            OpenSessions.Add(passwordId);
            return true;
        }

        internal void Load(string[] lines)
        {
            Memory = new byte[Memory.Length];
            Passwords.Clear();
            Guards.Clear();
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.StartsWith("pwd") && line.Contains('='))
                    Passwords[int.Parse(line.Substring(3, line.IndexOf('=') - 3).Trim())] = Hex(line.Substring(line.IndexOf('=') + 1));
                else if (line.StartsWith("guard") && line.Contains('='))
                {
                    string[] range = line.Substring(line.IndexOf('=') + 1).Split('-');
                    Guards[int.Parse(line.Substring(5, line.IndexOf('=') - 5).Trim())] =
                        Tuple.Create(int.Parse(range[0].Trim(), NumberStyles.HexNumber), int.Parse(range[1].Trim(), NumberStyles.HexNumber));
                }
                else if (line.Contains(':'))
                    SetBlock(int.Parse(line.Substring(0, line.IndexOf(':')).Trim(), NumberStyles.HexNumber), Hex(line.Substring(line.IndexOf(':') + 1)));
            }
        }

        internal void Save()
        {
            if (File == null)
                return;
            var lines = new List<string>();
            for (int a = 0; a < BlockCount; a++)
                if (GetBlock(a).Any(b => b != 0))
                    lines.Add(a.ToString("X2") + ": " + string.Join(" ", GetBlock(a).Select(b => b.ToString("X2"))));
            lines.AddRange(Passwords.Select(p => "pwd" + p.Key + " = " + string.Join(" ", p.Value.Select(b => b.ToString("X2")))));
            lines.AddRange(Guards.Select(g => "guard" + g.Key + " = " + g.Value.Item1.ToString("X2") + "-" + g.Value.Item2.ToString("X2")));
            System.IO.File.WriteAllLines(File, lines);
        }

        private static byte[] Hex(string text)
        {
            return text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();
        }
    }
}
