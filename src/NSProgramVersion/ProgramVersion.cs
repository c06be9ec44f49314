using System;
using System.Reflection;

namespace mset.NSProgramVersion
{
	public static class ProgramVersion
	{
		/// <summary>
		/// Simple class returning a version number of application
		/// </summary>
		public static string GetCurrentVersion(string digits)
		{
			Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
			string currVer = "0.0.0";
			switch(digits)
			{
				case "3 digits":
				{
					currVer = currentVersion.Major + "." + currentVersion.Minor + "." + currentVersion.Build;
					break;
				}
				case "4 digits":
				{
					currVer = currentVersion.Major + "." + currentVersion.Minor + "." + currentVersion.Build + "." + currentVersion.Revision;
					break;
				}
				default:
				{
					currVer = currentVersion.Major + "." + currentVersion.Minor + "." + currentVersion.Build;
					break;
				}
			}
			return currVer;
		}

		public static int GetCurrentVersionAsInt(string digits)
		{
			string version = GetCurrentVersion(digits);
			string ver = version.Replace(".", string.Empty);
			int intVer = 0;
			if (int.TryParse(ver, out intVer))
			{
				return intVer;
			}
			else
			{
				return 0;
			}
		}
	}
}
