/*
 * Encrypts a string to AES ciphertext bytes and decrypts such bytes back to a string, both with
 * the class's single static key and IV. Encrypt chains a StreamWriter into a CryptoStream over a
 * MemoryStream, and Decrypt runs the reverse chain with a StreamReader, so bytes from Encrypt
 * round-trip through Decrypt.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace mset.NSAESCrypto
{
    static class AesCrypto
    {

        //During build must be exchanged key and IV part for buid key only ! 
        private static String KeyS = "0000000000000000000000000000000000000000000000000000000000000000";
        private static String IVS = "00000000000000000000000000000000";

        /// <summary>
        /// Static initializers run in textual order, so KeyS and IVS must stay declared above these
        /// lines. AES accepts only a 16, 24 or 32 byte key and a 16-byte IV, and other lengths make
        /// CreateEncryptor and CreateDecryptor throw.
        /// </summary>
        private static byte[] Key = OBID.FeHexConvert.HexStringToByteArray(KeyS);
        private static byte[] IV = OBID.FeHexConvert.HexStringToByteArray(IVS);

        public static byte[] Encrypt(string plainText)
        {
            byte[] encrypted;
            using (var rijAlg = new AesManaged())
            {
                var encryptor = rijAlg.CreateEncryptor(Key, IV);
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }

                        // Read only after the writer's using block ends: disposing the writer
                        // closes the CryptoStream, which writes the final padded block. ToArray
                        // still works on the closed MemoryStream.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            return encrypted;
        }

        public static string Decrypt(byte[] cipherText)
        {

            string text = null;

            using (var rijAlg = new AesManaged())
            {
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(Key, IV);
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Ciphertext that is not whole blocks, or whose padding fails under
                            // this key, makes this read throw CryptographicException.
                            text = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return text;
        }

    }
}
