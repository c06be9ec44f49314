using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using mset.NSComInterface.Nfc;

using mset.NSDevice;
using mset.NSComInterface.Nfc.Workers;
using mset.NSFeatures;


namespace mset.NSComInterface.Nfc.NfcOperations
{
	static class NfcWriteData
	{
		/// <summary>
		/// Write required data to tag
		/// </summary>
		/// <param name="forceWrite">used to write all features</param>
		public static bool Write(IEventAggregator ea, BaseComDevice commDev, Device dev, bool forceWrite = false)
		{




			//Collect all feature addresses that is needed to write
			var writeAddrList = new List<int>();
            var tmpAddrList = new List<int>();
			//add auth module when required
            if (dev.Features.AuthModule.WriteRequire|forceWrite)
            {
                tmpAddrList = dev.Features.GetWriteRequiredFeatureDataAdresses(dev.Features.AuthModule);
                foreach (int addr in tmpAddrList)
                {
                    if (writeAddrList.Contains(addr) == false)
                        writeAddrList.Add(addr);
                }
                tmpAddrList.Clear();
			}
								
			//add required features with only required data
			foreach (FeatureBase feature in dev.Features.Features)
			{
				if (feature.WriteRequire | forceWrite)
				{
                    tmpAddrList = dev.Features.GetWriteRequiredFeatureDataAdresses(feature);
					foreach (int addr in tmpAddrList)
					{
						// An address shared by several features is written only once.
						if (writeAddrList.Contains(addr) == false)
							writeAddrList.Add(addr);
					}
				}
			}
			//add CrcBlock
			var crcBlock = dev.Features.GetCrcBlock();
			// Without a CRC block nothing is written and the call fails.
			if (crcBlock == null)
				return false;

			var crcAddr = crcBlock.GetAddress();
			// The CRC block is always written, even when no feature needs writing.
			if (writeAddrList.Contains(crcAddr) == false)
				writeAddrList.Add(crcAddr);

			//write data
			if (NfcWriteMemory.Write(ea, commDev, dev,writeAddrList))
				return true;
			else 
				return false;

		}

	    
	}
}
