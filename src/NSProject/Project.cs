/*
 * Holds an open project: a source device under edit and a copy taken at the last load or save,
 * which IsDirty compares against. Load and Save pass the device through ConfigFileProcessor, then
 * take a fresh copy and set Name from the file name. Close and SetVirtualDevice replace the pair
 * directly.
 */
using System.IO;
using Prism.Events;
using System.Collections.ObjectModel;

using mset.NSDevice;
using mset.NSConfigXml;
using mset.NSFeatures;
using mset.NSViewModelBase;

namespace mset.NSProject
{
    class Project : ViewModelBase
    {
        public Device SourceDevice { get; set; }
		public Device SavedDevice { get; set; }

		/// <summary> 
		/// Method to prepar a file name without incorrect chars.
		/// </summary> 
		/// <returns name="name">Prepared name</returns>

		public string PrepareFileName()
		{
			string toReplase = "\"M\"\\a/ry/ h**ad:>> a\\/:*?\"| li*tt|le|| la\"mb.?";
			
			string name = Name;
			foreach(char letter in name)
			{
				toReplase = toReplase.Replace(letter.ToString(), "");
			}
			return name;
		}

		static string defaultName = Properties.Resources.DefaultProjectName;
		public void SetDefaultName()
		{
			Name = defaultName;
		}

		public string Path { get; set; }
		public string Name { get; set; }
        public IEventAggregator Ea { get; set; }

        /// <summary>
        /// No source device is never dirty, a source without a saved copy always is, and otherwise
        /// the result depends on Equals between the two.
        /// </summary>
        public bool IsDirty
        {
	        get
	        {
		        if (SourceDevice == null)
		        {
			        return false;
		        }

		        if (SavedDevice == null)
		        {
			        return true;
		        }

		        return !SourceDevice.Equals(SavedDevice);
	        }
        }
		
		public Project(IEventAggregator ea)
		{
			Ea = ea;
			Name = defaultName;

			SourceDevice = null;
			SavedDevice = null;
		}

        public bool Load(string path)
        {
	        // Loading is refused while a source device is open, so Close has to run first.
	        if (SourceDevice != null)
	        {
		        SavedDevice = null;
		        return false;	 
	        } 
			
	        if (File.Exists(path) == false)
	        {
		        return false;
	        }

	        Path = path;
	        var config = new ConfigFileProcessor(Ea);
	        var device = config.GetDeviceFromConfigFile(path);
	        if (device != null)
	        {
		        // The device is initialised with false here, whereas SetVirtualDevice passes true,
		        // before the file's configuration is applied to it.
		        device.Init(false);

				config.LoadConfig(path, device);

		        SourceDevice = null;
		        SavedDevice = null;

		        SourceDevice = device;
		        // The copy is taken after LoadConfig, so the baseline for IsDirty includes the
		        // loaded configuration.
		        SavedDevice = SourceDevice.Copy();
                
		        Name = System.IO.Path.GetFileName(Path);
                return true;
	        }

	        return false;
        }

		/// <summary> 
		/// Method to save file from project menu
		/// </summary> 
		/// <param name="path">Path for file to save</param>
		/// <param name="features">Features list</param>
		/// <param name="encrypted">Flag for file encryption</param>
		/// <returns name="boolean">Result of save</returns>

		public bool Save(string path, ObservableCollection<FeatureBase> features, bool encrypted)
		{
			if (SourceDevice == null)
			{
				SavedDevice = null;
				return false;
			}

			Path = path;

			ConfigFileProcessor config = new ConfigFileProcessor(Ea);
			config.SaveConfig(path, SourceDevice, features, encrypted);

			SavedDevice = null;
			// Refreshing the copy after writing makes the saved state the new baseline for
			// IsDirty.
			SavedDevice = SourceDevice.Copy();

			Name = System.IO.Path.GetFileName(path);
			
			return true;
		}

        internal void Close()
        {
            SourceDevice = null;
            SavedDevice = null;
        }

        internal void SetVirtualDevice(Device device)
        {
            device.Init(true);
            SourceDevice = device;
			SavedDevice = SourceDevice.Copy();
		}
    }
}
