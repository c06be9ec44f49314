/*
 * Feature for an on/off counter whose value lives in the device model. The value is read and
 * written through the IOnOffCountV1 interface on every access. The feature can be copied but is
 * not saveable, protectable or editable.
 */
namespace mset.NSFeatures.NSOnOffCountV1
{
    using mset.NSDevice;
    using System.Xml.Linq;

    class OnOffCountV1 : FeatureBase
    {
        public OnOffCountV1()
        {
            FullName = "On/Off counter";
            Name = "On/Off counter";
            IsCopyable = true;
            IsSaveable = false;
            IsProtectable = false;
            IsEditable = false;
        }

        public override void Copy(DeviceFeatures source)
        {
            
        }

        public override void UpdateFromModel()
        {
        }

        int onOffCount;
        public int OnOffCount
        {
            // Model must be set and must implement IOnOffCountV1, or this access throws.
            get { return ((IOnOffCountV1)Model).GetOnOffCount(); }
            set
            {
                onOffCount = value;
                ((IOnOffCountV1)Model).SetOnOffCount(onOffCount);
            }
        }

        public override void ImportFromXml(XElement xml)
        {
        }

        public override XElement ExportToXml()
        {
            // Produces an element with no content, for example <OnOffCountV1 />.
            return new XElement(ClassName);
        }
    }
}
