/*
 * Holds the descriptive fields of a configuration file header. IsInit reports whether DocumentType
 * holds text, so a header built with the parameterless constructor, as OBIDConfiguration uses for
 * a missing file or header, reads as not initialised.
 */
using System.Xml.Linq;

namespace mset.NSComInterface.Nfc.FEDMConfig
{
    class ConfigurationHeader
    {
        public ConfigurationHeader() { }

        /// <summary>
        /// The XML overload passes the element to Decode, while the parameterless one leaves every
        /// property null.
        /// </summary>
        public ConfigurationHeader(XElement headerXml)
        {
            this.Decode(headerXml);
        }

        public bool IsInit
        {
            get => string.IsNullOrEmpty(this.DocumentType) == false;
        }

        public string DocumentType { get; set; }
        public string DocumentVersion { get; set; }
        public string ReaderFamily { get; set; }
        public string ReaderName { get; set; }
        public string ReaderType { get; set; }
        public string DeviceId { get; set; }
        public string CommunicationMode { get; set; }
        public string ProgramName { get; set; }
        public string ProgramVersion { get; set; }
        public string FedmVersion { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }

        public void Decode(XElement fileHeader)
        {
        }
    }
}
