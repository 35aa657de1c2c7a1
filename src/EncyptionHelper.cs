/*
 * Generates random alphanumeric strings and uses them as the AES key and IV for CBC encryption,
 * returning Base64. The key and IV are the UTF-8 bytes of those strings, so a 32-character key
 * gives AES-256 and the 16-character default IV fills one AES block.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TORRELIA
{
    public class EncyptionHelper
    {
        // Method to generate a random string of a specified length
        public static string GenerateRandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                // Each output character takes four fresh random bytes and reduces the 32-bit value
                // modulo 62 to index chars; a length of 0 gives an empty string.
                return new string(Enumerable.Repeat(chars, length)
                    .Select(s =>
                    {
                        random.GetBytes(buffer);
                        return s[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)s.Length)];
                    }).ToArray());
            }
        }
        /// <summary>
        /// The default of 16 matches the AES block size, because each character here encodes to one
        /// UTF-8 byte.
        /// </summary>
        public static string GenerateRandomIV(int length = 16)
        {
            return GenerateRandomString(length);
        }

        // Method to encrypt data using AES in CBC mode with PKCS7 padding
        public static string EncryptWithAES(string symmetricKey, string iv, string dataToEncrypt)
        {
            using (Aes aes = Aes.Create())
            {
                // The key string must encode to 16, 24 or 32 bytes and the IV to 16, or the
                // setters throw.
                aes.Key = Encoding.UTF8.GetBytes(symmetricKey);
                aes.IV = Encoding.UTF8.GetBytes(iv);
                aes.Mode = CipherMode.CBC;       // CBC cipher mode
                aes.Padding = PaddingMode.PKCS7; // PKCS7 padding

                byte[] dataBytes = Encoding.UTF8.GetBytes(dataToEncrypt);

                using (ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                {
                    // The IV is not prepended to the output, so the receiver needs it passed
                    // separately.
                    byte[] encryptedBytes = encryptor.TransformFinalBlock(dataBytes, 0, dataBytes.Length);
                    return Convert.ToBase64String(encryptedBytes); // Encode to Base64 for readable output
                }
            }
        }
    }
}
