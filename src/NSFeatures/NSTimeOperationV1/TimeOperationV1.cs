/*
 * Feature that exposes the device's operating time and total operating time, forwarding each get
 * and set straight to the model through ITimeOperationV1. Display names come from resources. The
 * feature can be copied and protected but not saved or edited.
 */
namespace mset.NSFeatures.NSTimeOperationV1
{
    using mset.NSDevice;
    using System.Xml.Linq;

    class TimeOperationV1 : FeatureBase
    {
        public TimeOperationV1()
        {
            FullName = Properties.Resources.FeatureTimeOperationLongName;
            Name = Properties.Resources.FeatureTimeOperationShortName;
            IsCopyable = true;
            IsSaveable = false;
            IsProtectable = true;
            IsEditable = false;
        }

        public override void UpdateFromModel()
        {
        }

        public override void Copy(DeviceFeatures source)
        {

        }

        public double OperatingTime
        {
            // No value is cached here: each read queries the model, which must be set and must
            // implement ITimeOperationV1.
            get { return ((ITimeOperationV1)Model).GetOperatingTime(); }
            set { ((ITimeOperationV1)Model).SetOperatingTime(value); }
        }

        public double TotalOperatingTime
        {
            get { return ((ITimeOperationV1)Model).GetTotalOperatingTime(); }
            set { ((ITimeOperationV1)Model).SetTotalOperatingTime(value); }
        }

        public override void ImportFromXml(XElement xml)
        {
        }

        public override XElement ExportToXml()
        {
            // Only the class name is written, for example <TimeOperationV1 />; no timing values
            // are exported.
            return new XElement(ClassName);
        }
    }
}
