/*
 * Maps an NC and version to a concrete DeviceBase by reflection. For example, NC "5" and version 2
 * look up type mset.NSDevice.NSConcrateDevice.NC5V2.NC5V2Base. The result is null when that name
 * doesn't resolve, and otherwise the type is created through its parameterless constructor.
 */
using System;

namespace mset.NSDevice
{
    class DeviceBaseFactory
    {
        internal static DeviceBase Get(string nc, int version)
        {
            var cName = "NC" + nc + "V" + version + "Base";

            var type = Type.GetType("mset.NSDevice.NSConcrateDevice.NC"+ nc + "V" + version +"." + cName);
            if (type != null)
            {
                var devBase = (DeviceBase)Activator.CreateInstance(type);
                return devBase;
            }
            else
            {
                return null;
            }
        }
    }
}
