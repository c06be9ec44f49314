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
	static class NfcReadData
	{
		/// <summary>
		/// Reads the feature, CRC and backup addresses in one pass, then checks CRC. Returns true
		/// only when the read and every required CRC check pass. Success resets InvalidCrcCounter
		/// and any failure increments it.
		/// </summary>
		public static bool Read(IEventAggregator ea, BaseComDevice commDev, Device dev)
		{
			var addrListRead = new List<int>();

            //Collect all feature addresses
            foreach (FeatureBase feat in dev.Features.Features)
            {
                var featureAddresses = dev.Features.GetReadRequiredFeatureDataAdresses(feat);
                foreach (int addr in featureAddresses)
                {
                    // Addresses shared between features are read only once.
                    if (addrListRead.Contains(addr) == false)
                        addrListRead.Add(addr);
                }
            }

            foreach (int addr in dev.Features.GetCrcRequiredDataAdresses())
            {
                if (addrListRead.Contains(addr) == false)
                    addrListRead.Add(addr);
            }


            var backupDataRequired = false;
            foreach (int addr in dev.Features.GetBackupDataAdresses())
            {
                if (addrListRead.Contains(addr) == false)
                {
                    //backup data address list is empty when CRC data is suitable for normal data as well so we add address only when
                    // backup data differs from standard data
                    backupDataRequired = true;
                    addrListRead.Add(addr);

                }
            }


            // A failed read counts toward InvalidCrcCounter just like a bad CRC.
            if (!NfcReadMemory.Read(ea, commDev, dev, addrListRead))
            {
                dev.InvalidCrcCounter += 1;
                return false;
            }
    
            //now we can check CRC value and crc block value, if crc block value is present
            var crcOk = dev.Features.CRCValid();
            //if backup data required, then it must also valid
            var backupCrcOk = false;
            // With no separate backup addresses, the backup check counts as passed.
            if (!backupDataRequired)
            {
                backupCrcOk = true;
            }
            else
            {
                backupCrcOk = dev.Features.CRCValid(dev.Features.GetBackupDataForCrc(),true);
            }

            if (crcOk &backupCrcOk)
            {
                dev.InvalidCrcCounter =0;
                return true;
            }
            else
            {
                dev.InvalidCrcCounter += 1;
                return false;
            }


        }





    }
}
