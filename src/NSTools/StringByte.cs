using System;
using System.Linq;
using System.Text;

namespace mset.NSTools
{
	/// <summary> 
	/// Miscent class of static methods converting strings and bytes.
	/// </summary> 

	public static class StringByte
	{
		/// <summary>
		/// Method that converts an array of bytes into a string.
		/// </summary>
		/// <param name="ba">Array of Bytes</param>
		/// <returns name="b">String generated from an array of Bytes</returns>

		public static string ByteArrayToString(byte[] ba)
		{
			// Two lowercase hex digits per byte, so {0x0A, 0xFF} gives "0aff". An empty array
			// gives "".
			StringBuilder hex = new StringBuilder(ba.Length * 2);
			foreach (byte b in ba)
				hex.AppendFormat("{0:x2}", b);
			return hex.ToString();
		}

		/// <summary>
		/// Method that converts one byte into a string.
		/// </summary>
		/// <param name="b">Byte</param>
		/// <returns name="s">String generated from a Byte</returns>

		public static string ByteToString(byte b)
		{
			StringBuilder hex = new StringBuilder(2);
			hex.AppendFormat("{0:x2}", b);
			return hex.ToString();
		}

		/// <summary>
		/// Method that converts a string into an array of bytes.
		/// </summary>
		/// <param name="hex">String</param>
		/// <returns name="ba">Array of bytes generated from a string</returns>

		public static byte[] StringToByteArray(string hex)
		{
			// Reads pairs at even offsets, accepting either case, so "0aFF" gives {0x0A, 0xFF}. An
			// odd length or a non-hex character throws.
			return Enumerable.Range(0, hex.Length)
				 .Where(x => x % 2 == 0)
				 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
				 .ToArray();
		}
	}
}
