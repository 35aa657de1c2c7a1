/*
 * Checks RS256 signatures on compact JWS segments and decodes payloads. The caller passes the
 * three Base64url parts separately. The first two are rejoined as the signed text, and the third
 * is decoded and checked with an RSA public key read from PEM, using PKCS#1 v1.5 over SHA-256.
 */
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto.Parameters;
using System.IO;

namespace TORRELIA
{
    public class JWSVerifier
    {
        /// <summary>
        /// header and payload must be the still-encoded segments, because the signature covers
        /// their Base64url text, not the decoded JSON.
        /// </summary>
        public static bool VerifyJWSSignature(string header, string payload, string signature, string publicKey)
        {
            // Concatenate header and payload (with a dot separator)
            string signingInput = header + "." + payload;
            byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(signingInput);

            // Decode Base64 URL-encoded signature
            byte[] signatureBytes = Base64UrlDecode(signature);


            // Load Public Key (Assumed to be in PEM format)
            var pemReader = new PemReader(new StringReader(publicKey));
            // The cast assumes the PEM holds a bare RSA public key; any other object type throws
            // here.
            var rsaKeyParameters = (RsaKeyParameters)pemReader.ReadObject();
            var rsaParameters = DotNetUtilities.ToRSAParameters(rsaKeyParameters);

            // Verify Signature using RSA-SHA256
            using (var rsa = RSA.Create())
            {
                rsa.ImportParameters(rsaParameters);
                // A signature that does not match yields false rather than an exception.
                bool isValid = rsa.VerifyData(messageBytes, signatureBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                return isValid;
            }
        }

        private static byte[] Base64UrlDecode(string input)
        {
            // Convert Base64 URL format to standard Base64
            string base64 = input.Replace('-', '+').Replace('_', '/');
            // Restores the padding that Base64url drops: a length of 22 gets "==" to reach 24, a
            // length of 23 gets "=", and a remainder of 1 is left for FromBase64String to reject.
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
            }

            return Convert.FromBase64String(base64);
        }
        public static string DecodeJWSPayload(string payload)
        {
            byte[] bytes = Base64UrlDecode(payload);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }
    }
}
