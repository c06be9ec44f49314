using System.Linq;
using mset.NSAESCrypto;

namespace mset.NSMemoryIc
{
    /// <summary>
    /// The tag password for a UID: the first 4 bytes of its encryption with the build's key.
    /// </summary>
    internal static class PasswordGenerator
    {
        public static byte[] Generate(string idd)
        {
            return AesCrypto.Encrypt(idd).Take(4).ToArray();
        }
    }
}
