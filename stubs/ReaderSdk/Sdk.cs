// Stand-in for the RFID reader vendor's .NET SDK: only the members mset calls, working on the
// simulated readers and tags of ReaderSimulation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ReaderSimulation;

namespace OBID
{
    public static class FeHexConvert
    {
        public static byte[] HexStringToByteArray(string hex)
        {
            hex = hex.Replace(" ", "");
            return Enumerable.Range(0, hex.Length / 2).Select(i => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber)).ToArray();
        }

        public static string ByteArrayToHexString(byte[] data)
        {
            return string.Concat(data.Select(ByteToHexString));
        }

        public static string ByteToHexString(byte data)
        {
            return data.ToString("X2");
        }
    }

    public class FedmException : Exception
    {
        public FedmException(int errorcode, string message) : base(message) { Errorcode = errorcode; }
        public int Errorcode { get; }
    }

    public class FePortDriverException : Exception
    {
        public FePortDriverException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public int ErrorCode { get; }
    }

    /// <summary>Protocol level of a reader module.</summary>
    public class FedmIscReader
    {
        public const int ReaderGone = -1232;
        private readonly FEDM.Core.ReaderModule module;
        private string data = "";

        internal FedmIscReader(FEDM.Core.ReaderModule module) { this.module = module; }

        public bool Connected => module.Sim != null;

        public void SetData(string data, byte inParams) { this.data = data; }

        /// <summary>0x69 resets the RF field; 0x6A switches it as the last SetData says.</summary>
        public void SendProtocol(byte command)
        {
            var reader = module.ReachableReader();
            if (command == 0x69 || command == 0x6A)
                reader.ResetField();
            module.LastError = 0;
        }

        public int GetLastError() => module.LastError;

        public string GetErrorText(int error) => module.GetStatusText(error);

        public void DisConnect() { module.Sim = null; }

        public void Dispose() { module.Sim = null; }
    }
}

namespace FEDM.Core
{
    public class FeException : Exception
    {
        public FeException(int errorCode, int statusCode, string message) : base(message)
        {
            ErrorCode = errorCode;
            StatusCode = statusCode;
        }
        public int ErrorCode { get; }
        public int StatusCode { get; }
    }

    public static class Global
    {
        public static class ERROR_CODE
        {
            public const int FEDM_ERROR_OK = 0;
        }
    }

    public class ReaderModule
    {
        public const int NoReader = -1112;
        public const int FileError = -1200;

        public ReaderModule()
        {
            impl = new OBID.FedmIscReader(this);
            IInfo = new InfoApi(this);
            IPort = new PortApi(this);
            ITag = new TagApi(this);
            ICfg = new CfgApi(this);
        }

        internal SimulatedReader Sim { get; set; }
        internal int LastError { get; set; }
        private readonly OBID.FedmIscReader impl;

        public OBID.FedmIscReader GetReaderImpl() => impl;
        public InfoApi IInfo { get; }
        public PortApi IPort { get; }
        public TagApi ITag { get; }
        public TableApi IHmTable { get; } = new TableApi();
        public TableApi IBrmTable { get; } = new TableApi();
        public CfgApi ICfg { get; }

        public int GetLastError() => LastError;

        public string GetStatusText(int status)
        {
            switch (status)
            {
                case 0: return "OK";
                case NoReader: return "No reader found";
                case FileError: return "Configuration file error";
                case OBID.FedmIscReader.ReaderGone: return "Reader not reachable";
                default: return "Error " + status;
            }
        }

        public void RfReset() => impl.SendProtocol(0x69);

        /// <summary>The connected reader, or FedmException when it is gone.</summary>
        internal SimulatedReader ReachableReader()
        {
            if (Sim == null || !Sim.Plugged)
            {
                LastError = OBID.FedmIscReader.ReaderGone;
                throw new OBID.FedmException(LastError, GetStatusText(LastError));
            }
            return Sim;
        }

        public class ReaderInfo
        {
            private readonly long deviceId;
            internal ReaderInfo(long deviceId) { this.deviceId = deviceId; }
            public long GetDeviceID() => deviceId;
        }

        public class InfoApi
        {
            private readonly ReaderModule module;
            internal InfoApi(ReaderModule module) { this.module = module; }
            public ReaderInfo GetReaderInfo() => module.Sim == null ? null : new ReaderInfo(module.Sim.DeviceId);
            public string GetReaderName() => module.Sim?.Name;
        }

        public class PortApi
        {
            private readonly ReaderModule module;
            internal PortApi(ReaderModule module) { this.module = module; }

            public void ConnectUSB(long deviceId)
            {
                module.Sim = ReaderBus.Find(deviceId) ?? throw new FeException(NoReader, 0, "No reader with device ID " + deviceId);
            }
        }

        public class TableApi
        {
            public int Size { get; private set; }
            public void SetSize(int size) { Size = size; }
        }

        public class TagApi
        {
            private readonly ReaderModule module;
            internal TagApi(ReaderModule module) { this.module = module; }

            /// <summary>The tags in the field, keyed by UID, each with the handler its UID selects.</summary>
            public Dictionary<string, TagHandler.TH_Base> Inventory(bool all, byte mode, byte antennas)
            {
                var reader = module.ReachableReader();
                var table = new Dictionary<string, TagHandler.TH_Base>();
                foreach (var tag in reader.Tags())
                {
                    if (module.IHmTable.Size > 0 && table.Count >= module.IHmTable.Size)
                        break;
                    switch (tag.Uid.Substring(2, 2))
                    {
                        case "02": table[tag.Uid] = new TagHandler.TH_ISO15693_STM(module, tag); break;
                        case "05": table[tag.Uid] = new TagHandler.TH_ISO15693_Infineon(module, tag); break;
                        default: table[tag.Uid] = new TagHandler.TH_ISO15693(module, tag); break;
                    }
                }
                module.LastError = 0;
                return table;
            }
        }

        public class CfgApi
        {
            private readonly ReaderModule module;
            internal CfgApi(ReaderModule module) { this.module = module; }

            public int TransferReaderCfgToXmlFile(string path)
            {
                var reader = module.Sim;
                if (reader == null)
                    return NoReader;
                var root = new XElement("OBID", new XElement("file-header", new XElement("reader-name", reader.Name)));
                foreach (var array in reader.Config)
                    root.Add(new XElement("data-array", new XAttribute("name", array.Key), new XAttribute("blocks", array.Value.Count),
                        new XAttribute("size", SimulatedReader.ConfigBlockSize),
                        array.Value.Select(r => new XElement("CFG" + r.Key, r.Value.Select((b, i) => new XAttribute("b" + i, b.ToString("X2")))))));
                try
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
                    new XDocument(root).Save(path);
                    return 0;
                }
                catch (Exception)
                {
                    return FileError;
                }
            }

            public int TransferXmlFileToReaderCfg(string path)
            {
                var reader = module.Sim;
                if (reader == null)
                    return NoReader;
                try
                {
                    foreach (var array in XDocument.Load(path).Root.Elements("data-array"))
                    {
                        if (!reader.Config.TryGetValue((string)array.Attribute("name") ?? "", out var registers))
                            continue;
                        foreach (var register in array.Elements())
                            registers[int.Parse(register.Name.LocalName.Substring(3))] = Enumerable.Range(0, SimulatedReader.ConfigBlockSize)
                                .Select(i => byte.Parse((string)register.Attribute("b" + i) ?? "00", NumberStyles.HexNumber)).ToArray();
                    }
                    return 0;
                }
                catch (Exception)
                {
                    return FileError;
                }
            }
        }
    }
}

namespace FEDM.Core.Utility
{
    public class UsbManager
    {
        public static UsbManager Instance { get; } = new UsbManager();

        public class ScanListItem
        {
            public long deviceID;
        }

        public List<ScanListItem> Scan(int timeout)
        {
            return ReaderBus.PluggedIds().Select(id => new ScanListItem { deviceID = id }).ToList();
        }
    }
}

namespace FEDM.Core.TagHandler
{
    public class TH_Base
    {
        public const uint NoTag = 0x01;
        public const uint BlockUnavailable = 0x10;
        protected readonly ReaderModule module;
        protected readonly SimulatedTag tag;
        private byte lastIsoError;
        private uint lastErrorAddress;

        internal TH_Base(ReaderModule module, SimulatedTag tag)
        {
            this.module = module;
            this.tag = tag;
        }

        public string GetIDD() => tag.Uid;

        protected bool InField() => module.Sim != null && module.Sim.InField(tag);

        public byte GetLastISOErrorCode() => lastIsoError;

        public TH_Base GetTagHandlerImpl() => this;

        public OBID.FedmIscReader GetReader() => module.GetReaderImpl();

        public uint GetLastErrorDBAddress() => lastErrorAddress;

        protected uint Check(uint first, uint count)
        {
            lastIsoError = 0;
            if (!InField())
                lastIsoError = (byte)NoTag;
            else if (Enumerable.Range(0, (int)count).Any(i => !tag.Accessible(first + i)))
            {
                lastIsoError = (byte)BlockUnavailable;
                lastErrorAddress = (uint)Enumerable.Range(0, (int)count).First(i => !tag.Accessible(first + i)) + first;
            }
            return lastIsoError;
        }

        public uint ReadMultipleBlocks(uint first, uint count, out uint blockSize, out byte[] data)
        {
            blockSize = SimulatedTag.BlockSize;
            data = null;
            uint status = Check(first, count);
            if (status == 0)
                data = Enumerable.Range((int)first, (int)count).SelectMany(a => tag.GetBlock(a)).ToArray();
            return status;
        }

        public uint WriteMultipleBlocks(uint first, uint count, uint blockSize, byte[] data)
        {
            if (this is TH_ISO15693_Infineon && count == 1 && (first == 0x0C || first == 0x03) && InField())
                return tag.Present(first == 0x0C ? 0 : 1, data.Take(4).ToArray()) ? 0 : BlockUnavailable;
            uint status = Check(first, count);
            if (status == 0)
            {
                for (uint i = 0; i < count; i++)
                    tag.SetBlock((int)(first + i), data.Skip((int)(i * blockSize)).Take(SimulatedTag.BlockSize).ToArray());
                tag.Save();
            }
            return status;
        }
    }

    public class TH_ISO15693 : TH_Base
    {
        internal TH_ISO15693(ReaderModule module, SimulatedTag tag) : base(module, tag) { }

        /// <summary>
        /// Sends a raw ISO 15693 request. The present-password command (0xB3, addressed: flag,
        /// command, manufacturer code, UID least significant byte first, password id, 4 password
        /// bytes) opens that password's session on an ST tag when the password matches.
        /// </summary>
        public int TransparentCommand(byte mode, uint rspBitLen, uint cmdRspDelay, uint eofPulseDelay, byte multiGrids, byte[] reqData, out byte[] rspData)
        {
            rspData = null;
            if (!InField())
                return (int)NoTag;
            bool presentPassword = this is TH_ISO15693_STM && reqData.Length == 16 && reqData[1] == 0xB3
                && OBID.FeHexConvert.ByteArrayToHexString(reqData.Skip(3).Take(8).Reverse().ToArray()) == tag.Uid;
            bool accepted = presentPassword && tag.Present(reqData[11], reqData.Skip(12).Take(4).ToArray());
            rspData = accepted ? new byte[] { 0x00 } : new byte[] { 0x01, 0x0F };
            return 0;
        }
    }

    public class TH_ISO15693_STM : TH_ISO15693
    {
        internal TH_ISO15693_STM(ReaderModule module, SimulatedTag tag) : base(module, tag) { }
    }

    public class TH_ISO15693_Infineon : TH_ISO15693
    {
        internal TH_ISO15693_Infineon(ReaderModule module, SimulatedTag tag) : base(module, tag) { }
    }
}
