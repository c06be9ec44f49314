/*
 * Writes one XML report per programming run into a reports folder under the user's documents. The
 * root device element records the source device's nc, version and config path. A programed child
 * lists each device from Devices.Instance with its batch, serial, state, version and name.
 * ProgramingReports later groups these files by the path attribute.
 */
using System;
using System.IO;
using System.Xml.Linq;

using mset.NSDevice;

namespace mset.NSReport
{
	internal class ProgramingReport
	{
		/// <summary>
		/// Written as the path when no config file is given, and used by ProgramingReports as the
		/// fallback grouping key.
		/// </summary>
		public static string emptyConfigFileName = "develop";

		private readonly string reportsDirectory;
		private Device sourceDevice;
		private readonly string pathToConfigFile;

		public ProgramingReport(Device sourceDevice, string pathToConfigFile)
		{
			this.sourceDevice = sourceDevice;
			this.pathToConfigFile = pathToConfigFile;
			string applicationName = (string)Properties.Settings.Default["app_name"];
			string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			reportsDirectory = Path.Combine(personal, applicationName, "reports");
		}

		public void Finish()
		{
			if(CheckReportDirectory() == false) return;

			XDocument doc = new XDocument();
			XElement deviceXml = new XElement("device");
			deviceXml.SetAttributeValue("nc", sourceDevice.Nc);
			deviceXml.SetAttributeValue("ver", sourceDevice.Version);
			if(string.IsNullOrEmpty(pathToConfigFile) == false)
			{
				deviceXml.SetAttributeValue("path", pathToConfigFile);
			}
			else
			{
				deviceXml.SetAttributeValue("path", emptyConfigFileName);
			}
			
			string fileName;
			
			DateTime t = DateTime.Now;
			string mon = (t.Month < 10) ? "0" + t.Month : t.Month.ToString();
			string day = (t.Day < 10) ? "0" + t.Day : t.Day.ToString();
			string hou = (t.Hour < 10) ? "0" + t.Hour : t.Hour.ToString();
			string min = (t.Minute < 10) ? "0" + t.Minute : t.Minute.ToString();
			string sec = (t.Second < 10) ? "0" + t.Second : t.Second.ToString();
			// Each part below 10 gets a leading zero, so month 3 becomes 03. Underscores stand in
			// for the clock's colons. The same string is the file name and the time attribute.
			fileName = t.Year + "-" + mon + "-" + day + " " + hou + "_" + min + "_" + sec;

			XElement programedXml = new XElement("programed");
			programedXml.SetAttributeValue("count", Devices.Instance.GetDevices().Count);
			programedXml.SetAttributeValue("time", fileName);

			foreach(Device d in Devices.Instance.GetDevices())
			{
				XElement singleDeviceXml = new XElement("d");
				singleDeviceXml.SetAttributeValue("batch", d.Batch);
				singleDeviceXml.SetAttributeValue("serial", d.Serial);
				singleDeviceXml.SetAttributeValue("state", d.UIStateString);
				// Per-device nc carries a 10 prefix, while the root nc attribute is stored bare.
				singleDeviceXml.SetAttributeValue("nc", "10" + d.Nc);
				singleDeviceXml.SetAttributeValue("version", d.Version);
				singleDeviceXml.SetAttributeValue("name", d.Name);
				programedXml.Add(singleDeviceXml);
			}

			deviceXml.Add(programedXml);

			doc.Add(deviceXml);

			doc.Save(Path.Combine(reportsDirectory, fileName + ".xml"));
		}
		
		/// <summary>
		/// If the folder cannot be created, the exception is swallowed and Finish writes nothing.
		/// </summary>
		private bool CheckReportDirectory()
		{
			if(Directory.Exists(reportsDirectory) == false)
			{
				try
				{
					Directory.CreateDirectory(reportsDirectory);
					return true;
				}
				catch
				{					
					return false;					
				}
								
			}
			return true;
		}
	}
}
