/*
 * Encrypts a symmetric key string with an RSA public key and returns the ciphertext as Base64.
 * EncryptSymmetricKeyWithPublicKey parses a PEM key with BouncyCastle and encrypts through .NET
 * RSA with PKCS#1 v1.5 padding, returning null on failure. EncryptSymmetricKeyWithPublicKeyOaep
 * decodes the PEM body itself and encrypts entirely in BouncyCastle with OAEP over SHA-256,
 * letting exceptions propagate. GetRSAParametersFromPublicKey and ReadLength walk DER bytes by
 * hand to pull out a modulus and exponent.
 */
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto.Parameters;
using System;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto;

namespace TORRELIA
{
    public class AsymmetricEncryptionHelper
    {
        /// <summary>
        /// The key is encrypted as its UTF-8 bytes, so decrypting yields the same string, not raw
        /// key bytes.
        /// </summary>
        public static string EncryptSymmetricKeyWithPublicKey(string symmetricKey, string publicKeyPem)
        {
            try
            {
                // Convert the symmetric key string to a byte array
                byte[] symmetricKeyBytes = System.Text.Encoding.UTF8.GetBytes(symmetricKey);

                // Load the public key from PEM format
                RsaKeyParameters rsaPublicKey;
                using (var reader = new StringReader(publicKeyPem))
                {
                    PemReader pemReader = new PemReader(reader);
                    // The cast assumes the PEM holds an RSA public key. Any other object makes the
                    // cast throw, which the catch turns into a null return.
                    rsaPublicKey = (RsaKeyParameters)pemReader.ReadObject();

                    if (rsaPublicKey == null)
                    {
                        throw new Exception("Failed to parse public key. Please verify the PEM format.");
                    }
                }

                // Convert to .NET RSAParameters
                RSAParameters rsaParams = DotNetUtilities.ToRSAParameters(rsaPublicKey);

                // Encrypt the symmetric key with RSA and PKCS#1 padding
                using (var rsaProvider = RSA.Create())
                {
                    rsaProvider.ImportParameters(rsaParams);
                    // PKCS#1 v1.5 padding limits input to the modulus size minus 11 bytes, e.g.
                    // 245 bytes for a 2048-bit key; a longer string throws and the method returns
                    // null.
                    byte[] encryptedBytes = rsaProvider.Encrypt(symmetricKeyBytes, RSAEncryptionPadding.Pkcs1);

                    // Convert to Base64
                    string encryptedBase64 = Convert.ToBase64String(encryptedBytes);
                    return encryptedBase64;
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console, so callers see null and must check for
                // it.
                Console.WriteLine("Encryption error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Strips the armour text and line breaks, then reads the remaining Base64 as a DER
        /// SubjectPublicKeyInfo. Unlike the method above, parse and encryption errors reach the
        /// caller.
        /// </summary>
        public static string EncryptSymmetricKeyWithPublicKeyOaep(string symmetricKey, string publicKeyText)
        {
            // Strip PEM headers and footers
            string pemContent = publicKeyText
                .Replace("-----BEGIN PUBLIC KEY-----", string.Empty)
                .Replace("-----END PUBLIC KEY-----", string.Empty)
                .Replace("\n", string.Empty)
                .Replace("\r", string.Empty)
                .Trim();

            // Decode base64 content
            byte[] publicKeyBytes = Base64.Decode(pemContent);

            // Create compatible public key
            AsymmetricKeyParameter keyParam = PublicKeyFactory.CreateKey(publicKeyBytes);

            // Convert string to bytes
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(symmetricKey);

            // Instantiate encryption engine
            OaepEncoding encryptor = new OaepEncoding(new RsaBlindedEngine(), new Sha256Digest(), new Sha256Digest(), null);
            // Buffers all input so DoFinal encrypts it as one RSA block. With OAEP and SHA-256
            // that block holds at most the modulus size minus 66 bytes: 256 − 2×32 − 2 = 190 bytes
            // for a 2048-bit key.
            BufferedAsymmetricBlockCipher encCipher = new BufferedAsymmetricBlockCipher(encryptor);

            // Initialize for encryption
            encCipher.Init(true, keyParam);

            // Process encryption
            encCipher.ProcessBytes(inputBytes, 0, inputBytes.Length);

            // Finalize encryption
            byte[] encryptedBytes = encCipher.DoFinal();

            // Encode as Base64 and return
            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Expects SEQUENCE { AlgorithmIdentifier, BIT STRING { SEQUENCE { INTEGER modulus, INTEGER
        /// exponent } } } and throws when an expected tag is absent.
        /// </summary>
        private static RSAParameters GetRSAParametersFromPublicKey(byte[] publicKeyBytes)
        {
            using (var reader = new BinaryReader(new MemoryStream(publicKeyBytes)))
            {
                // Read the ASN.1 header for the public key
                if (reader.ReadByte() == 0x30) // SEQUENCE
                {
                    ReadLength(reader); // Skip length
                    // Skips exactly 15 bytes as the AlgorithmIdentifier, which is the size of the
                    // RSA encryption OID sequence with its NULL parameter, so input must have that
                    // layout.
                    reader.ReadBytes(15); // Skip OID

                    if (reader.ReadByte() == 0x03) // BIT STRING
                    {
                        ReadLength(reader); // Skip length
                        // The first content byte of a BIT STRING counts unused trailing bits and
                        // is not part of the key.
                        reader.ReadByte();  // Skip unused bits

                        if (reader.ReadByte() == 0x30) // Inner SEQUENCE
                        {
                            ReadLength(reader); // Skip length

                            if (reader.ReadByte() == 0x02) // Integer (Modulus)
                            {
                                int modulusLength = ReadLength(reader);
                                // The modulus keeps any leading 0x00 that DER adds when the top
                                // bit is set, e.g. 257 bytes for a 2048-bit key.
                                byte[] modulus = reader.ReadBytes(modulusLength);

                                if (reader.ReadByte() == 0x02) // Integer (Exponent)
                                {
                                    int exponentLength = ReadLength(reader);
                                    byte[] exponent = reader.ReadBytes(exponentLength);

                                    return new RSAParameters
                                    {
                                        Modulus = modulus,
                                        Exponent = exponent
                                    };
                                }
                            }
                        }
                    }
                }
            }

            throw new Exception("Invalid public key format.");
        }

        /// <summary>
        /// Decodes a DER length: a first byte below 0x80 is the length itself, 0x81 means the next
        /// byte is the length, and 0x82 means the next two bytes big-endian, so 82 01 0A gives 266.
        /// </summary>
        private static int ReadLength(BinaryReader reader)
        {
            int length = reader.ReadByte();
            if (length == 0x81)
            {
                length = reader.ReadByte();
            }
            else if (length == 0x82)
            {
                byte highByte = reader.ReadByte();
                byte lowByte = reader.ReadByte();
                // The bytes are passed low byte first so BitConverter, on a little-endian machine,
                // yields the big-endian DER value: bytes 01 0A give 0x010A, which is 266.
                length = BitConverter.ToUInt16(new byte[] { lowByte, highByte }, 0);
            }
            return length;
        }
    }
}
