/*
 * Reads and writes XML configuration and memory-restore files for a Device. A configuration file
 * has a root "device" element with nc and ver attributes, an optional "features" element and the
 * chip memory, either as plain "memory" blocks or as a "data" element holding hex-encoded AES
 * ciphertext of those blocks. When encrypted, the whole device element is itself encrypted into
 * one hex string under a root named by encryptElementName. GetDeviceFromConfigFile builds a Device
 * and its feature set from the header, LoadConfig fills an existing Device's memory and feature
 * values from the layout SaveConfig writes, and SaveRestore and LoadRestore handle a memory-only
 * file.
 */
using mset.NSAESCrypto;
using mset.NSDevice;
using mset.NSDevice.NSMemory;
using mset.NSEventAggregator;
using mset.NSFeatures;
using mset.NSTools;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace mset.NSConfigXml
{
    class ConfigFileProcessor
    {
        /// <summary>
        /// Root element name that marks an encrypted file. SaveConfig, SaveRestore, Decrypt and
        /// LoadRestore all use it, so files saved under one value are only recognised as encrypted
        /// while it stays the same; otherwise Decrypt finds neither this root nor "device" and
        /// returns null.
        /// </summary>
        string encryptElementName = "a78320B85";

        /// <summary>
        /// ea may be null. GetDeviceFromConfigFile and LoadConfig guard their log calls with ?. for
        /// that case.
        /// </summary>
        public ConfigFileProcessor(IEventAggregator ea)
        {
            this.Ea = ea;
        }

        public IEventAggregator Ea { get; set; }

        /// <summary>
        /// Reads only the header: nc and ver go into the constructor and the feature set is
        /// attached. Memory and feature values are not loaded here. The returned device already has
        /// Features set, which LoadConfig's feature import reads through device.Features.
        /// </summary>
        public Device GetDeviceFromConfigFile(string filePath)
        {
            Device device = null;
            XDocument xmldoc = null;
            try
            {
                xmldoc = XDocument.Load(filePath);
            }
            catch (Exception e)
            {
                // Only loading is guarded. XElement.Parse inside Decrypt runs outside this try, so
                // a decrypted payload that is not well-formed XML throws to the caller.
                Ea?.GetEvent<ClientLogEvent>().Publish("Configuration file is invalid: " + e.Message);
                return null;
            }

            XElement deviceElement = Decrypt(xmldoc);
            if (deviceElement == null)
            {
                // Null when the root is neither the encrypted element nor "device".
                return null;
            }

            // A missing nc attribute gives an empty string, not null.
            string nc = "";
            XAttribute ncAttr = deviceElement.Attribute("nc");
            if (ncAttr != null)
            {
                nc = ncAttr.Value;
            }

            int ncVersion = 0;
            XAttribute ncVersionAttr = deviceElement.Attribute("ver");
            if (ncVersionAttr != null)
            {
                // TryParse sets ncVersion to 0 when parsing fails, so "v3" becomes "0".
                // Round-tripping through int also normalises the text: "07" becomes "7".
                int.TryParse(ncVersionAttr.Value, out ncVersion);
            }

            device = new Device(Ea, nc, ncVersion.ToString());

            device.Features = DeviceFeatureFactory.Get(device);

            return device;
        }

        /// <summary>
        /// Repeats the root and header handling of GetDeviceFromConfigFile, then loads memory
        /// before features. A section absent from the file leaves that part of the device as it
        /// was.
        /// </summary>
        public void LoadConfig(string filePath, Device device)
        {
            if (device == null) return;

            XDocument xmldoc = null;
            try
            {
                xmldoc = XDocument.Load(filePath);
            }
            catch (Exception e)
            {
                Ea?.GetEvent<ClientLogEvent>().Publish("Configuration file is invalid: " + e.Message);
                return;
            }

            XElement deviceElement = Decrypt(xmldoc);
            if (deviceElement == null) return;

            string nc = "";
            XAttribute ncAttr = deviceElement.Attribute("nc");
            if (ncAttr != null)
            {
                nc = ncAttr.Value;
            }

            int ncVersion = 0;
            XAttribute ncVersionAttr = deviceElement.Attribute("ver");
            if (ncVersionAttr != null)
            {
                int.TryParse(ncVersionAttr.Value, out ncVersion);
            }

            XElement memory = null;
            // A "data" child is what SaveConfig writes with encrypt set: hex text of the encrypted
            // memory element. In a fully encrypted file the memory is therefore decrypted twice,
            // once in Decrypt and once here.
            XElement dataElement = deviceElement.Element("data");
            if (dataElement != null)
            {
                string hexData = dataElement.Value;
                byte[] data = StringByte.StringToByteArray(hexData);
                string dec = AesCrypto.Decrypt(data);
                memory = XElement.Parse(dec);
            }
            else
            {
                memory = deviceElement.Element("memory");
            }

            if (memory != null)
            {
                LoadMemoryFromXml(memory, device);
            }

            XElement featuresElement = deviceElement.Element("features");
            if (featuresElement != null)
            {
                LoadFeaturesFromXml(featuresElement, device);
            }
        }

        /// <summary>
        /// Checks only the document root, because XDocument.Element returns the root when its name
        /// matches. An encrypted root's text is hex-encoded ciphertext of the device element's XML,
        /// which is decrypted and parsed; otherwise a root named "device" is returned, or null.
        /// </summary>
        private XElement Decrypt(XDocument xmldoc)
        {
            bool decrypt = false;
            XElement encryptElement = xmldoc.Element(encryptElementName);
            if (encryptElement != null)
            {
                decrypt = true;
            }

            XElement deviceElement = null;
            if (decrypt)
            {
                string hexData = encryptElement.Value;
                byte[] data = StringByte.StringToByteArray(hexData);
                string dec = AesCrypto.Decrypt(data);
                deviceElement = XElement.Parse(dec);
            }
            else
            {
                deviceElement = xmldoc.Element("device");
            }

            return deviceElement;
        }

        /// <summary>
        /// Each child element is matched by local name. A match with the auth module's ClassName is
        /// imported there and skipped for the other features. Otherwise every feature with that
        /// ClassName imports it. Elements that match nothing are ignored.
        /// </summary>
        private void LoadFeaturesFromXml(XElement featuresElement, Device device)
        {
            IEnumerable<XElement> features = featuresElement.Elements();
            foreach (XElement feature in features)
            {
                if (feature.Name.LocalName.Equals(device.Features.AuthModule.ClassName))
                {
                    device.Features.AuthModule.ImportFromXml(feature);
                }
                else
                {
                    foreach (FeatureBase f in device.Features.Features)
                    {
                        if (feature.Name.LocalName.Equals(f.ClassName))
                        {
                            f.ImportFromXml(feature);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like GetParameterValue and GetParameterUnit, returns an empty string for a null element
        /// or a missing attribute, so callers cannot tell a missing attribute from an empty one.
        /// </summary>
        static public string GetParameterName(XElement parameter)
        {
            if (parameter != null)
            {
                XAttribute name = parameter.Attribute("name");
                if (name != null)
                {
                    return name.Value;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        static public string GetParameterValue(XElement parameter)
        {
            if (parameter != null)
            {
                XAttribute value = parameter.Attribute("value");
                if (value != null)
                {
                    return value.Value;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        static public string GetParameterUnit(XElement parameter)
        {
            if (parameter != null)
            {
                XAttribute unit = parameter.Attribute("unit");
                if (unit != null)
                {
                    return unit.Value;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Each child of the memory element is one block. Its "add" attribute is parsed as hex;
        /// Convert.ToInt32 with base 16 accepts an optional "0x" prefix, so "0x1A" gives 26.
        /// Invalid hex throws FormatException, which is not caught. The finished list is handed to
        /// the device's IcMemory.SetMemory.
        /// </summary>
        private void LoadMemoryFromXml(XElement memoryElement, Device device)
        {
            List<Block> memory = new List<Block>();
            if (memoryElement == null) return;

            IEnumerable<XElement> memElements = memoryElement.Elements();
            if (memElements == null) return;
            foreach (XElement b in memElements)
            {
                int address = 0;
                XAttribute addAttr = b.Attribute("add");
                if (addAttr != null)
                {
                    address = Convert.ToInt32(addAttr.Value, 16);
                }
                // Each block starts with a 4-byte zero buffer, so positions not listed in the file
                // keep 0.
                Block block = new Block(address, new byte[4]);

                IEnumerable<XElement> blockData = b.Elements();
                foreach (XElement d in blockData)
                {
                    int pos = 0;
                    XAttribute posAttr = d.Attribute("pos");
                    if (posAttr != null)
                    {
                        pos = Convert.ToInt32(posAttr.Value, 16);
                    }

                    byte data = 0;
                    XAttribute valAttr = d.Attribute("value");
                    if (valAttr != null)
                    {
                        // The cast keeps only the low 8 bits: "0x1FF" (511) becomes 255.
                        data = (byte)Convert.ToInt32(valAttr.Value, 16);
                    }

                    block.SetByte(data, pos);
                }

                memory.Add(block);
            }

            device.IcMemory.SetMemory(memory);
        }

        /// <summary>
        /// Features come from the passed collection, not from device.Features. Memory is written
        /// block by block with BlockSize data entries each, in the layout LoadMemoryFromXml reads.
        /// With encrypt set, the memory appears as the hex "data" element, and the whole device
        /// element is then encrypted again under encryptElementName.
        /// </summary>
        public void SaveConfig(string filePath, Device device, ObservableCollection<FeatureBase> features, bool encrypt)
        {
            if (device == null) return;

            XDocument xmldoc = new XDocument();
            XElement deviceElement = new XElement("device");
            deviceElement.SetAttributeValue("nc", device.Nc);
            deviceElement.SetAttributeValue("ver", device.Version);

            XElement featuresElement = new XElement("features");
            foreach (FeatureBase f in features)
            {
                XElement fElement = f.ExportToXml();
                featuresElement.Add(fElement);
            }

            XElement memory = null;
            XElement data = null;
            if (device != null)
            {
                memory = new XElement("memory");
                List<Block> memoryBlocks = device.IcMemory.GetMemoryArray();
                foreach (Block b in memoryBlocks)
                {
                    XElement block = new XElement("block");
                    // X2 sets a minimum of two hex digits: address 5 becomes "0x05" and 300
                    // becomes "0x12C". Both read back through Convert.ToInt32(…, 16).
                    block.SetAttributeValue("add", "0x" + b.GetAddress().ToString("X2"));
                    for (int pos = 0; pos < device.IcMemory.BlockSize; pos++)
                    {
                        XElement d = new XElement("data");
                        d.SetAttributeValue("pos", "0x" + pos.ToString("X2"));
                        d.SetAttributeValue("value", "0x" + b.GetByte(pos).ToString("X2"));
                        block.Add(d);
                    }
                    memory.Add(block);
                }

                data = new XElement("data");
                byte[] encData = AesCrypto.Encrypt(memory.ToString());
                string hex = StringByte.ByteArrayToString(encData);
                data.Add(hex);
            }


            // An empty features element is omitted, so LoadConfig skips feature import for such a
            // file.
            if (featuresElement.HasElements)
            {
                deviceElement.Add(featuresElement);
            }
            if (memory != null)
            {
                if (encrypt)
                {
                    deviceElement.Add(data);
                }
                else
                {
                    deviceElement.Add(memory);
                }
            }

            if (encrypt)
            {
                XElement encrypted = new XElement(encryptElementName);
                byte[] enc = AesCrypto.Encrypt(deviceElement.ToString());
                string hex = StringByte.ByteArrayToString(enc);
                encrypted.Add(hex);
                xmldoc.Add(encrypted);
            }
            else
            {
                xmldoc.Add(deviceElement);
            }

            // Overwrites any existing file. The saved document, which is ciphertext hex when
            // encrypted, is also echoed to standard output.
            xmldoc.Save(filePath);
            Console.WriteLine(xmldoc.ToString());
        }


        /// <summary>
        /// Same block layout as SaveConfig, but with no device wrapper. The memory element is
        /// always encrypted under encryptElementName. LoadRestore reads this format.
        /// </summary>
        public void SaveRestore(string filePath, Memory mem)
        {
            if (mem == null) return;

            XDocument xmldoc = new XDocument();
            XElement memory = new XElement("memory");
            List<Block> memoryBlocks = mem.GetMemoryArray();
            foreach (Block b in memoryBlocks)
            {
                XElement block = new XElement("block");
                block.SetAttributeValue("add", "0x" + b.GetAddress().ToString("X2"));
                for (int pos = 0; pos < mem.BlockSize; pos++)
                {
                    XElement d = new XElement("data");
                    d.SetAttributeValue("pos", "0x" + pos.ToString("X2"));
                    d.SetAttributeValue("value", "0x" + b.GetByte(pos).ToString("X2"));
                    block.Add(d);
                }
                memory.Add(block);
            }

            XElement encrypted = new XElement(encryptElementName);
            byte[] enc = AesCrypto.Encrypt(memory.ToString());
            string hex = StringByte.ByteArrayToString(enc);
            encrypted.Add(hex);
            xmldoc.Add(encrypted);


            xmldoc.Save(filePath);
        }
        /// <summary>
        /// Returns null when the file cannot be loaded or the root is neither the encrypted element
        /// nor "memory". Hex, decryption or XML errors after loading throw. Block parsing mirrors
        /// LoadMemoryFromXml but fills a new Memory instead of a device.
        /// </summary>
        public Memory LoadRestore(string filePath)
        {
            XDocument xmldoc = null;
            try
            {
                xmldoc = XDocument.Load(filePath);
            }
            catch (Exception)
            {
                return null;
            }

            XElement encryptedElement = xmldoc.Element(encryptElementName);
            XElement memoryElement = null;
            if (encryptedElement != null)
            {
                 string hexData = encryptedElement.Value;
                 byte[] data = StringByte.StringToByteArray(hexData);
                 string dec = AesCrypto.Decrypt(data);
                 memoryElement = XElement.Parse(dec);
            }
            else
            {
                memoryElement = xmldoc.Element("memory");
            }
            List<Block> memory = new List<Block>();
            if (memoryElement == null) return null;

            IEnumerable<XElement> memElements = memoryElement.Elements();
            if (memElements == null) return null;
            foreach (XElement b in memElements)
            {
                int address = 0;
                XAttribute addAttr = b.Attribute("add");
                if (addAttr != null)
                {
                    address = Convert.ToInt32(addAttr.Value, 16);
                }
                Block block = new Block(address, new byte[4]);

                IEnumerable<XElement> blockData = b.Elements();
                foreach (XElement d in blockData)
                {
                    int pos = 0;
                    XAttribute posAttr = d.Attribute("pos");
                    if (posAttr != null)
                    {
                        pos = Convert.ToInt32(posAttr.Value, 16);
                    }

                    byte data = 0;
                    XAttribute valAttr = d.Attribute("value");
                    if (valAttr != null)
                    {
                        data = (byte)Convert.ToInt32(valAttr.Value, 16);
                    }

                    block.SetByte(data, pos);
                }

                memory.Add(block);
            }
            Memory restoreMemory = new Memory();
            restoreMemory.SetMemory(memory);
            return restoreMemory;
        }
    }


    /// <summary>
    /// Wraps one parameter element: its name, value and unit attributes plus its direct "parameter"
    /// children, each built recursively the same way. A null element gives empty strings and no
    /// children.
    /// </summary>
    class XmlParameterValue
    {
        List<XmlParameterValue> innerParameters = new List<XmlParameterValue>();
        public XmlParameterValue(XElement xmlParameter)
        {
            if (xmlParameter != null)
            {
                Name = ConfigFileProcessor.GetParameterName(xmlParameter);
                Value = ConfigFileProcessor.GetParameterValue(xmlParameter);
                Unit = ConfigFileProcessor.GetParameterUnit(xmlParameter);

                IEnumerable<XElement> elements = xmlParameter.Elements("parameter");
                if (elements != null)
                {
                    foreach (XElement ip in elements)
                    {
                        XmlParameterValue xmlParameterValue = new XmlParameterValue(ip);
                        innerParameters.Add(xmlParameterValue);
                    }
                }
            }
            else
            {
                Name = string.Empty;
                Value = string.Empty;
                Unit = string.Empty;
            }
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public string Unit { get; set; }
        public bool HasValue()
        {
            if (string.IsNullOrEmpty(Value))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Searches direct children only, comparing names exactly and case-sensitively. Returns the
        /// first match, or null.
        /// </summary>
        public XmlParameterValue GetInner(string name)
        {
            foreach (XmlParameterValue p in innerParameters)
            {
                if (p.Name.Equals(name))
                {
                    return p;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns a new array each call, so changing it does not affect the stored children.
        /// </summary>
        public XmlParameterValue[] GetInner()
        {
            if (innerParameters != null)
            {
                return innerParameters.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Like GetDouble and GetBool, returns the type's default (0, 0.0, false) when Value is
        /// empty or unparsable. Numbers are parsed with the current culture.
        /// </summary>
        public int GetInt()
        {
            int retval = 0;
            int.TryParse(Value, out retval);
            return retval;
        }
        public double GetDouble()
        {
            double retval = 0.0;
            double.TryParse(Value, out retval);
            return retval;
        }
        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any letter case, but not "1" or "0".
        /// </summary>
        public bool GetBool()
        {
            bool retval = false;
            bool.TryParse(Value, out retval);
            return retval;
        }
        public string GetString()
        {
            return Value;
        }
    }

}
