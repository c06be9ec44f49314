/*
 * Reads a device's header block over NFC and then interprets it.
 */
using Prism.Events;
using System.Collections.Generic;
using mset.NSComInterface.Nfc;
using mset.NSDevice;
using mset.NSComInterface.Nfc.Workers;

namespace mset.NSComInterface.Nfc.NfcOperations
{
	static class NfcReadHeader
	{
		public static bool Read(IEventAggregator ea, BaseComDevice commDev, Device dev)
		{
			var addrList = new List<int>();
			// Requests every address from the header start up to start plus GetHeaderSize(true).
			// For example, start 4 and size 3 give 4, 5, 6. ResolveHeader runs only if that read
			// succeeds.
			for (int addr = (int)dev.Ic.GetHeaderAddress(); addr < (int)dev.Ic.GetHeaderAddress() + dev.Ic.GetHeaderSize(true); addr++)
			{
				addrList.Add(addr);
			}

			if (NfcReadMemory.Read(ea, commDev, dev, addrList))
				return dev.ResolveHeader();
			else
				return false;

		}
	}
}
