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

        /// <summary>
        /// Read from the model when asked; the drivers give 0 for a number whose block is not
        /// read yet.
        /// </summary>
        public string BatchNumber => (Model as ITraceability)?.GetBatchNumber();

        public string SerialNumber => (Model as ITraceability)?.GetSerialNumber();

        public override void UpdateFromModel()
        {
            NotifyPropertyChanged("BatchNumber");
            NotifyPropertyChanged("SerialNumber");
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
