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
			// Any unrecognised digits value falls back to three parts.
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

		/// <summary>
		/// Joins the parts of a dotted version, each padded to three digits, so that 1.10.0 and 11.0.0 differ.
		/// </summary>
		public static string PadParts(string version)
		{
			// Example: "1.10.0" gives "001010000" and "11.0.0" gives "011000000". A part longer
			// than three digits is not truncated, and it shifts the parts after it.
			return string.Concat(Array.ConvertAll(version.Split('.'), part => part.PadLeft(3, '0')));
		}

		public static int GetCurrentVersionAsInt(string digits)
		{
			string version = GetCurrentVersion(digits);
			string ver = PadParts(version);
			int intVer = 0;
			// Four parts give twelve digits, for example "001002003004". That exceeds int, so the
			// method returns 0.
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
