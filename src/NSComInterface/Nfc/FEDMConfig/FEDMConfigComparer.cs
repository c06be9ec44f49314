/*
 * Compares two FEDM configuration XML files by loading both as OBIDConfiguration, taking their
 * EEPROM and RAM data arrays by section name, and checking values block by block. Compare returns
 * false only when both files and all four sections exist, block counts and sizes match, and some
 * slot of a device block differs from the same slot in the matching required block. Every other
 * case returns true, mostly after a console line.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace mset.NSComInterface.Nfc.FEDMConfig
{
    static class FEDMConfigComparer
    {
        private const string EEPROM_DATA_NAME = "Reader EEPROM-Parameter";
        private const string RAM_DATA_NAME = "Reader RAM-Parameter";

        public static bool Compare(string deviceConfigXMLPath, string requireConfigXMLPath)
        {
            if (!File.Exists(deviceConfigXMLPath) || !File.Exists(requireConfigXMLPath))
            {
                return true;
            }
            OBIDConfiguration deviceConfig = new OBIDConfiguration(deviceConfigXMLPath);
            OBIDConfiguration requireConfig = new OBIDConfiguration(requireConfigXMLPath);

            DataArray deviceEEPROM = deviceConfig.GetData(EEPROM_DATA_NAME);
            DataArray requireEEPROM = requireConfig.GetData(EEPROM_DATA_NAME);
            DataArray deviceRAM = deviceConfig.GetData(RAM_DATA_NAME);
            DataArray requireRAM = requireConfig.GetData(RAM_DATA_NAME);

            if (deviceEEPROM == null || requireEEPROM == null || deviceRAM == null || requireRAM == null)
            {
                Console.Out.WriteLine("Sekcja EEPROM lub RAM nie istnieje w pliku.");
                return true;
            }

            // Both sections are compared before the results are combined, so the RAM check runs
            // even when EEPROM already returned false.
            bool resultEEPROM = Compare(deviceEEPROM, requireEEPROM);
            bool resultRAM = Compare(deviceRAM, requireRAM);

            if (resultEEPROM && resultRAM)
            {
                return true;
            }
            return false;
        }

        private static bool Compare(DataArray devData, DataArray reqData)
        {
            if (devData.BlockCount != reqData.BlockCount)
            {
                Console.Out.WriteLine("devData.BlockCount != reqData.BlockCount");
                return true;
            }

            // Equal BlockSize means both arrays of every block were built with the same length, so
            // indexing req with dev's indices stays in range.
            if (devData.BlockSize != reqData.BlockSize)
            {
                Console.Out.WriteLine("devData.BlockSize != reqData.BlockSize");
                return true;
            }

            // Only device blocks are walked. With equal counts, a required block number the device
            // lacks means some device number is missing from the required set, so it still shows
            // up as a null reqBlock.
            foreach (KeyValuePair<int, ConfigBlock> devBlockPair in devData.Blocks)
            {
                ConfigBlock devBlock = devBlockPair.Value;

                ConfigBlock reqBlock = reqData.GetBlock(devBlock.Number);
                if (reqBlock == null || devBlock.GetData() == null)
                {
                    Console.Out.WriteLine("reqBlock == null || devBlock.GetData() == null");
                    return true;
                }

                string[] dev = devBlock.GetData();
                string[] req = reqBlock.GetData();

                if (dev == null || req == null)
                {
                    Console.Out.WriteLine("dev == null || req == null");
                    return true;
                }

                // Slots are compared as strings, so "01" and "1" differ, while two absent
                // attributes (both null) count as equal. For example, b3="0A" against b3="0B"
                // returns false at once.
                for (int i = 0; i < dev.Length; i++)
                {
                    if (dev[i] != req[i])
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }
    }
}
