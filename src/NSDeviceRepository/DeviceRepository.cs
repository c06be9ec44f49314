/*
 * Keeps backups of device memory keyed by device Uuid, both in a process-wide dictionary and as
 * encrypted restore files in a "restore" folder under the user's documents folder. The static
 * constructor creates the single instance, whose constructor also creates the folders. Store
 * writes both copies, Restore and Exists check the dictionary before the file, and Delete removes
 * both. File contents go through ConfigFileProcessor's SaveRestore and LoadRestore.
 */
using mset.NSConfigXml;
using mset.NSDevice;
using mset.NSDevice.NSMemory;
using mset.NSEventAggregator;
using mset.Properties;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;

namespace mset.NSDeviceRepository
{
    class DeviceRepository
    {
        private string pathToRestore = "";
        private static readonly DeviceRepository instance;
        /// <summary>
        /// Static, so backups are shared by the whole process and last only while it runs.
        /// </summary>
        static Dictionary<string, Memory> Backup;

        static DeviceRepository()
        {
            instance = new DeviceRepository();
            Backup = new Dictionary<string, Memory>();
        }

        private DeviceRepository()
        {
            string name = (string)Settings.Default["app_name"];
            string myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string path = Path.Combine(myDocuments, name, "restore");

            try
            {
                string myDocumentsMset = Path.Combine(myDocuments, name);
                if (!Directory.Exists(myDocumentsMset))
                {
                    Directory.CreateDirectory(myDocumentsMset);
                }

                pathToRestore = path;
                if (!Directory.Exists(pathToRestore))
                {
                    Directory.CreateDirectory(pathToRestore);
                }
            }
            catch (Exception)
            {
                // An empty path makes Path.Combine return just the file name, so restore files
                // then resolve against the current directory.
                pathToRestore = "";
            }
        }

        public static DeviceRepository Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The dictionary entry is replaced before the file is written. A false result from a
        /// failed write therefore still leaves the new in-memory backup in place.
        /// </summary>
        public bool Store(Device device)
        {
            Memory backupMemory = new Memory();
            backupMemory.SetMemory(device.IcMemory);

            if (Backup.ContainsKey(device.Uuid))
            {
                Backup.Remove(device.Uuid);
            }
            Backup.Add(device.Uuid, backupMemory);

            string fileName = Path.Combine(pathToRestore, device.Uuid + ".xml");

            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                ConfigFileProcessor processor = new ConfigFileProcessor(null);
                processor.SaveRestore(fileName, device.IcMemory);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Always returns true. A file error clears pathToRestore, so later calls use the current
        /// directory.
        /// </summary>
        public bool Delete(Device device)
        {
            if (Backup.ContainsKey(device.Uuid))
            {
                Backup.Remove(device.Uuid);
            }

            string fileName = Path.Combine(pathToRestore, device.Uuid + ".xml");
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception)
            {
                pathToRestore = "";
            }

            return true;
        }

        /// <summary>
        /// The in-memory backup takes priority. Otherwise the file is read, and null means no
        /// backup or an unreadable file.
        /// </summary>
        public Memory Restore(Device device)
        {
            if (Backup.ContainsKey(device.Uuid))
            {
                return Backup[device.Uuid];
            }
            else
            {
                ConfigFileProcessor processor = new ConfigFileProcessor(null);
                string restoreFilename = Path.Combine(pathToRestore, device.Uuid + ".xml");
                Memory restoreMemory = processor.LoadRestore(restoreFilename);
                if (restoreMemory != null)
                {
                    return restoreMemory;
                }

            }

            return null;
        }

        /// <summary>
        /// Only checks that the file exists, so true does not guarantee that Restore can read it.
        /// </summary>
        public bool Exists(Device device)
        {
            if (Backup.ContainsKey(device.Uuid))
            {
                return true;
            }
            else
            {
                string restoreFilename = Path.Combine(pathToRestore, device.Uuid + ".xml");
                if (File.Exists(restoreFilename))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
