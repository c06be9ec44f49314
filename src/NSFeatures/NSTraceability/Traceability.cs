namespace mset.NSFeatures.NSTraceability
{
    using mset.NSDevice;
    using System.Xml.Linq;

    /// <summary>
    /// Lot (batch) and serial number of one unit, read through ITraceability. They belong to the
    /// unit, so they are neither copied nor imported.
    /// </summary>
    public class Traceability : FeatureBase
    {
        public Traceability(DeviceFeatures model)
        {
            Name = Properties.Resources.Traceability;
            Model = model;
        }

        private string batchNumber;
        public string BatchNumber
        {
            get { return batchNumber; }
            set
            {
                batchNumber = value;
                NotifyPropertyChanged("BatchNumber");
            }
        }

        private string serialNumber;
        public string SerialNumber
        {
            get { return serialNumber; }
            set
            {
                serialNumber = value;
                NotifyPropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        /// The drivers give 0 for a number whose block is not read yet.
        /// </summary>
        public override void UpdateFromModel()
        {
            if (Model is ITraceability traceability)
            {
                BatchNumber = traceability.GetBatchNumber();
                SerialNumber = traceability.GetSerialNumber();
            }
        }

        public override void Copy(DeviceFeatures source)
        {
        }

        public override void ImportFromXml(XElement xml)
        {
        }

        public override XElement ExportToXml()
        {
            return new XElement(ClassName);
        }
    }
}
