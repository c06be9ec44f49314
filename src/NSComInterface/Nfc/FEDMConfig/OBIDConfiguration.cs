/*
 * Loads a configuration XML whose root is OBID into a header and a dictionary of DataArray
 * objects, keyed by each data-array element's name attribute. GetData hands out one array by name,
 * or null. A missing file yields an empty header and no arrays, so every GetData call then returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace mset.NSComInterface.Nfc.FEDMConfig
{
    class OBIDConfiguration
    {
        public OBIDConfiguration() { }

        public OBIDConfiguration(string pathToXML)
        {
            if (!File.Exists(pathToXML))
            {
                this.Header = new ConfigurationHeader();

                Console.Out.WriteLine("Plik " + pathToXML + " nie istnieje.");
                return;
            }


            XDocument xconfig = XDocument.Load(pathToXML);

            // The root must be named OBID. The header element is optional, and an empty
            // ConfigurationHeader is used when it is absent.
            XElement obid = xconfig.Element("OBID");
            XElement head = obid.Element("file-header");
            if (head != null)
            {
                this.Header = new ConfigurationHeader(head);
            }
            else
            {
                this.Header = new ConfigurationHeader();
                 }

            // Analyze each data-array
            IEnumerable<XElement> xdata = obid.Elements("data-array");

            foreach (XElement el in xdata)
            {
                XAttribute xname = el.Attribute("name");
                // data-array elements without a name are skipped. A repeated name makes
                // Dictionary.Add throw ArgumentException, which ends construction.
                if (xname != null)
                {
                    this.Data.Add(xname.Value, new DataArray(el));
                }
            }
        }

        public ConfigurationHeader Header { get; set; }

        public DataArray GetData(string what)
        {
            DataArray da = null;
            if (this.Data.ContainsKey(what))
            {
                if (this.Data.TryGetValue(what, out da))
                {
                    return da;
                }
            }
            return null;
        }

        private Dictionary<string, DataArray> Data = new Dictionary<string, DataArray>();
    }

}
