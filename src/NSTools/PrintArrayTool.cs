/*
 * Formats arrays of bytes, ints, strings, floats or doubles as one line of the form "name: [a, b,
 * c]" for logging. Every overload returns only "name: " for a null array and "name: []" for an
 * empty one. The integer overloads render each element with FeHexConvert.ByteToHexString; the
 * others use the element's default string conversion.
 */
using OBID;

namespace mset.NSTools
{
    static class PrintArrayTool
    {
        public static string Print(string name, byte[] array)
        {
            string line = name + ": ";
            if (array == null)
            {
                return line;
            }

            line += "[";
            for (int i = 0; i < array.Length; i++)
            {
                line += FeHexConvert.ByteToHexString(array[i]) + ", ";
            }

            // Every element is followed by ", ", so when at least one element was written the last
            // two characters are cut off: [1, 2] builds "1, 2, " inside the brackets and trims it
            // to "1, 2".
            line = (array.Length > 0 ? line.Substring(0, line.Length - 2) : line) + "]";
            return line;
        }

        public static string Print(string name, int[] array)
        {
            string line = name + ": ";
            if (array == null)
            {
                return line;
            }

            line += "[";
            for (int i = 0; i < array.Length; i++)
            {
                // Each int is cast to byte first, so only its low 8 bits print: 300 gives the same
                // output as 44.
                line += FeHexConvert.ByteToHexString((byte)array[i]) + ", ";
            }

            line = (array.Length > 0 ? line.Substring(0, line.Length - 2) : line) + "]";
            return line;
        }
        public static string Print(string name, string[] array)
        {
            string line = name + ": ";
            if (array == null)
            {
                return line;
            }
            line += "[";
            for (int i = 0; i < array.Length; i++)
            {
                line += array[i] + ", ";
            }
            line = (array.Length > 0 ? line.Substring(0, line.Length - 2) : line) + "]";

            return line;
        }

        public static string Print(string name, float[] array)
        {
            string line = name + ": ";
            if (array == null)
            {
                return line;
            }

            line += "[";
            for (int i = 0; i < array.Length; i++)
            {
                // Floats use the default ToString, which follows the current culture, so under a
                // culture with a comma decimal separator 1.5 prints as "1,5" inside the
                // comma-separated list.
                line += array[i] + ", ";
            }

            line = (array.Length > 0 ? line.Substring(0, line.Length - 2) : line) + "]";
            return line;
        }

        public static string Print(string name, double[] array)
        {
            string line = name + ": ";
            if (array == null)
            {
                return line;
            }

            line += "[";
            for (int i = 0; i < array.Length; i++)
            {
                // Doubles use the same culture-dependent formatting as the float overload.
                line += array[i] + ", ";
            }

            line = (array.Length > 0 ? line.Substring(0, line.Length - 2) : line) + "]";
            return line;
        }
    }
}
