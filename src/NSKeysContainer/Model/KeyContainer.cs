using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace mset.NSKeysContainer.Model
{
    /// <summary>
    /// A key code the user typed to unlock protected driver features.
    /// </summary>
    public class KeyCode
    {
        public KeyCode(string code)
        {
            Code = code;
        }

        public string Code { get; }
    }

    /// <summary>
    /// The key codes of this run of the program. A driver stores not the code but the hardware key
    /// derived from it.
    /// </summary>
    public class KeyContainer
    {
        public const int KeyNumberLength = 8;

        public static KeyContainer Instance { get; } = new KeyContainer();

        private readonly List<KeyCode> keys = new List<KeyCode>();

        public void AddKey(KeyCode key)
        {
            if (!keys.Any(k => k.Code == key.Code))
                keys.Add(key);
        }

        /// <summary>
        /// The first length bytes of the code's SHA-256 hash; never all zero, which on a driver
        /// means no key.
        /// </summary>
        public byte[] GenerateHardwareKey(KeyCode key, int length)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key.Code));
            byte[] hardwareKey = new byte[length];
            System.Array.Copy(hash, hardwareKey, System.Math.Min(length, hash.Length));
            if (length > 0 && hardwareKey.All(b => b == 0))
                hardwareKey[length - 1] = 1;
            return hardwareKey;
        }

        public bool CheckHardwareKey(byte[] key, out string name)
        {
            foreach (KeyCode code in keys)
            {
                if (key != null && GenerateHardwareKey(code, key.Length).SequenceEqual(key))
                {
                    name = code.Code;
                    return true;
                }
            }
            name = null;
            return false;
        }
    }
}
