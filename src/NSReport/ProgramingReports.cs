/*
 * Builds an HTML summary from one or more saved programming report files and opens it with the
 * shell's default handler. Files are loaded and grouped by the path attribute of their device
 * element. Each group gets a header taken from its first file, followed by one table per file.
 * AnyExists tells callers whether the reports folder holds any file, creating the folder first if
 * needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Xml.Linq;

using Microsoft.Win32;

using mset.NSDevice;

namespace mset.NSReport
{
	internal static class ProgramingReports
	{
		public static void ShowReport(string _path = null)
		{
			string applicationName = (string)Properties.Settings.Default["app_name"];
			string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string reportsDirectory = Path.Combine(personal, applicationName, "reports");
			Dictionary<string, List<string>> collect = new Dictionary<string, List<string>>();

			string path = _path;
			string safeFileName = "";
			string[] allPaths = null;
			// With no path given, the user picks files in a multi-select dialog that starts in the
			// reports folder. Cancelling ends the method without output.
			if(string.IsNullOrEmpty(_path))
			{
				OpenFileDialog openFileDialog1 = new OpenFileDialog
				{
					InitialDirectory = reportsDirectory,
					Multiselect = true,
					DefaultExt = "*.xml",
					Filter = "Xml files (*.xml)|*.xml|All files (*.*)|*.*"
				};

				if(openFileDialog1.ShowDialog() == false)
				{
					return;
				}

				// SafeFileName holds the first selected file's name, which later names the HTML
				// output.
				safeFileName = openFileDialog1.SafeFileName;
				path = openFileDialog1.FileName;
				allPaths = openFileDialog1.FileNames;
			}
			else
			{
				safeFileName = Path.GetFileName(_path);
				allPaths = new[] { _path };
			}

			if(allPaths == null) return;

			foreach(string p in allPaths)
			{
				XDocument doc1 = null;
				try
				{
					doc1 = XDocument.Load(p);
				}
				catch(Exception)
				{
					// A file that fails to parse is skipped without stopping the report.
					continue;
				}
				XElement node1 = doc1.Element("device");
				if(node1 != null)
				{
					// A missing path attribute falls back to the same default that
					// ProgramingReport writes for an empty config path. An empty attribute value
					// leaves the file out entirely.
					string pathKey = ProgramingReport.emptyConfigFileName;
					XAttribute attrConfigPath = node1.Attribute("path");
					if(attrConfigPath != null)
					{
						pathKey = attrConfigPath.Value;
					}

					if(string.IsNullOrEmpty(pathKey) == false)
					{
						if(collect.ContainsKey(pathKey))
						{
							List<string> list1;
							if(collect.TryGetValue(pathKey, out list1))
							{
								list1.Add(p);
							}
							else
							{
								list1 = new List<string>{p};
								collect.Add(pathKey, list1);
							}
						}
						else
						{
							List<string> list = new List<string>{p};
							collect.Add(pathKey, list);
						}
					}
					doc1 = null;
				}
			}

			string htmlString = "<html><body style='font-size:12px;'>";

			foreach(KeyValuePair<string, List<string>> pair in collect)
			{
				if(pair.Value == null || pair.Value.Count == 0)continue;
				XDocument doc = null;
				try
				{
					// The group header is read from the first file only.
					doc = XDocument.Load(pair.Value[0]);
				}
				catch(Exception)
				{
					continue;
				}
				if(doc == null) continue;				

				XElement node = doc.Element("device");
				if(node != null)
				{
					string confP = node.Attribute("path")?.Value;
					string nc = node.Attribute("nc").Value;
					string ver = node.Attribute("ver").Value;
					string name = "";
					// When the factory recognises the nc and version, the device name is shown and
					// nc gets the 10 prefix that ProgramingReport adds only to per-device entries.
					DeviceBase d = DeviceBaseFactory.Get(nc, int.Parse(ver));
					if(d != null)
					{
						name = d.Name;
						nc = "10" + nc;
					}
					htmlString = htmlString + "<b>Device:</b>&nbsp" + nc + ",&nbsp" + name + "<br />";
					htmlString = htmlString + "<b>Version:</b>&nbsp" + ver + "<br />";
					htmlString = htmlString + "<b>Programing by file:</b>&nbsp" + pair.Key + "<br />";
					htmlString += "<b>Programing devices:</b><br />";
				}
				
				int castedCount = 0;
				// Each file in the group adds its own count and date line and its own device
				// table.
				foreach(string value in pair.Value)
				{
					XDocument doc2 = null;
					try 
					{
						doc2 = XDocument.Load(value);
					}
					catch(Exception)
					{
						continue;
					}
					XElement node2 = doc2.Element("device");
					if(node2 != null)
					{
						XElement node3 = node2.Element("programed");
						if(node3 == null)continue;
						string countV = node3.Attribute("count")?.Value;
						int count;
						if(int.TryParse(countV, out count))
						{
							castedCount += count;
						}					
						string time = node3.Attribute("time")?.Value;
						// The stored time uses dashes and underscores, so the replacements give a
						// dotted date and a colon-separated clock, e.g. 14_05_09 becomes 14:05:09.
						time = time.Replace('-', '.');
						time = time.Replace('_', ':');
						htmlString = htmlString + "<p>count: " + countV + ", date: " + time + "</p>";
						htmlString += "<table style='font-size:12px;'>";
						htmlString += "<tr><th style='width:100px; text-align:left;'>Lp</th><th style='width:100px; text-align:left;'>Batch</th><th style='width:100px; text-align:left;'>Serial</th><th style='width:100px; text-align:left;'>State</th><th style='width:50px; text-align:left;'>NC</th><th style='width:50px; text-align:left;'>Version</th><th style='width:auto; text-align:left;'>Name</th></tr>";
						// Lp numbers the rows from 1 within each file's table.
						int lp = 1;
						foreach(XElement e in node3.Elements())
						{
							string batch = e.Attribute("batch")?.Value;
							string serial = e.Attribute("serial")?.Value;
							string state = e.Attribute("state")?.Value;
							string n = e.Attribute("nc")?.Value;
							string version = e.Attribute("version")?.Value;
							string name = e.Attribute("name")?.Value;
							htmlString = htmlString + "<tr><td>" + lp++ + "</td><td>" + batch + "</td><td>" + serial + "</td><td>" + state + "</td><td>" + n + "</td><td>" + version + "</td><td>" + name + "</td></tr>";
						}
						htmlString += "</table>";
					}					
				}	
				htmlString += "<hr height:2px width:50% align:left margin-bottom:16px>";
			}

			htmlString += "</body></html>";

			// The output sits beside the reports, named after the first selected or given file
			// plus .html, and is overwritten on each run.
			string pathToHtmlFile = Path.Combine(reportsDirectory, safeFileName + ".html");
			File.WriteAllText(pathToHtmlFile, htmlString);
			Process.Start(new ProcessStartInfo(pathToHtmlFile) { UseShellExecute = true });
		}

		public static bool AnyExists()
		{
			string applicationName = (string)Properties.Settings.Default["app_name"];
			string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string reportsDirectory = Path.Combine(personal, applicationName, "reports");
			
			// A missing folder is created; if that throws, the method returns false.
			if (Directory.Exists(reportsDirectory) == false)
			{
				try
				{
					Directory.CreateDirectory(reportsDirectory);
				}
				catch
				{
					return false;
				}
			}

			// Any file counts, not only XML reports.
			int fileNumber = Directory.EnumerateFiles(reportsDirectory).Count();
			return fileNumber > 0;
		}
	}
}
