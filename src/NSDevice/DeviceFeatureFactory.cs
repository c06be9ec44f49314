/*
 * Builds the concrete feature model for a device by reflection, using the same naming scheme as
 * DeviceBaseFactory with a "Feature" suffix. For example, Nc "5" and Version 2 give
 * …NC5V2.NC5V2Feature. The type needs a constructor that takes the Device, and the result is null
 * when no such type resolves.
 */
using mset.NSDevice.NSMemory;
using System;

namespace mset.NSDevice
{
    class DeviceFeatureFactory
    {
        internal static DeviceFeatures Get(Device baseDev)
        {
            var cName = "NC" + baseDev.Nc + "V" + baseDev.Version + "Feature";

            var type = Type.GetType("mset.NSDevice.NSConcrateDevice.NC" + baseDev.Nc + "V" + baseDev.Version + "." + cName);
            if (type != null)
            {
                var devBase = (DeviceFeatures)Activator.CreateInstance(type,baseDev);
                return devBase;
            }
            else
            {
                return null;
            }
        }
    }
}
