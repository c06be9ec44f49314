/*
 * Turns one register element of an FEDM configuration XML into a ConfigBlock. The element name
 * becomes Name, the text after its first three characters is parsed as Number, and attributes b0,
 * b1 and so on fill a string array whose length the caller fixes.
 */
using System;
using System.Xml.Linq;

namespace mset.NSComInterface.Nfc.FEDMConfig
{
    class ConfigBlock
    {
        public ConfigBlock(int dataSize, XElement xmlData)
        {
            this.data = new string[dataSize];

            this.FillData(xmlData);
        }

        public string Name { get; set; }
        public int Number { get; set; }

        public string[] GetData()
        {
            return this.data;
        }

        private void FillData(XElement registerXml)
        {
            string str = registerXml.Name.LocalName;
            if (String.IsNullOrEmpty(str))
            {
                return;
            }

            this.Name = str;

            // The register number is the text after the first three characters of the element
            // name, so a name with 12 after three leading characters gives Number 12.
            string numStr = str.Substring(3);
            int num = 0;
            // On a parse failure Number stays 0 and no slot is filled, so GetData returns an array
            // of nulls.
            if (!Int32.TryParse(numStr, out num))
            {
                Console.Out.WriteLine("Nieprawidłowy numer rejestru: " + numStr);
                return;
            }

            this.Number = num;

            // A missing attribute bN leaves slot N null, and attributes whose index is at or past
            // dataSize are ignored.
            for (int i = 0; i < this.data.Length; i++)
            {
                XAttribute xblock = registerXml.Attribute("b" + i);

                if (xblock != null)
                {
                    this.data[i] = xblock.Value;
                }
            }
        }

        private string[] data = null;
    }
}
