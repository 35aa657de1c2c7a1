using Org.BouncyCastle.Security;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace TORRELIA
{
    public class DecryptionHelper
    {
        public static string DecryptSymmetricKey(string encryptedSymmetricKeyBase64, string pfxFilePath, string pfxPassword)
        {
            // Convert the encrypted key from Base64 to bytes
            byte[] encryptedSymmetricKeyBytes = Convert.FromBase64String(encryptedSymmetricKeyBase64);

            // Load the PFX certificate
            using (X509Certificate2 certificate = new X509Certificate2(pfxFilePath, pfxPassword, X509KeyStorageFlags.MachineKeySet))
            {
                // Extract the RSA private key
                using (RSA rsa = certificate.GetRSAPrivateKey())
                {
                    if (rsa == null)
                        throw new Exception("Failed to retrieve RSA private key from PFX certificate.");

                    // Decrypt the symmetric key
                    byte[] decryptedKeyBytes = rsa.Decrypt(encryptedSymmetricKeyBytes, RSAEncryptionPadding.Pkcs1);

                    return System.Text.Encoding.UTF8.GetString(decryptedKeyBytes);
                }
            }
        }

        public static string DecryptResponseSignature(string ResponseSignatureEncryptedValue, string symmetricKeyres)
        {
            byte[] cipherText = Convert.FromBase64String(ResponseSignatureEncryptedValue);
            // Convert ASCII symmetric key to byte array (UTF-8)
            byte[] aesKey = System.Text.Encoding.UTF8.GetBytes(symmetricKeyres);

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = aesKey; // AES-128 (16 bytes), AES-192 (24 bytes), or AES-256 (32 bytes)
                aesAlg.Mode = CipherMode.CBC; // Must match encryption mode
                aesAlg.Padding = PaddingMode.PKCS7; // Must match encryption padding

                // Extract IV from ciphertext (first 16 bytes)
                byte[] iv = new byte[16];
                Array.Copy(cipherText, 0, iv, 0, 16);
                aesAlg.IV = iv; // Set IV explicitly

                // Extract encrypted data after IV (from index 16 onwards)
                byte[] encryptedData = new byte[cipherText.Length - 16];
                Array.Copy(cipherText, 16, encryptedData, 0, encryptedData.Length);

                using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                using (MemoryStream ms = new MemoryStream(encryptedData))
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (StreamReader sr = new StreamReader(cs))
                {
                    return sr.ReadToEnd(); // Read decrypted content as a string
                }

            }
        }
    }
}
