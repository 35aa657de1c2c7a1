using Org.BouncyCastle.OpenSsl;
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Security;

namespace TORRELIA
{
    public class JWSGenerator
    {
        public static string GenerateJWS(string payload, string privateKeyPath)
        {
            // Create the JWT header
            string header = "{\"typ\":\"JWT\",\"alg\":\"RS256\"}";  // Specify JWT and RS256 algorithm

            // Convert the header and payload to Base64 URL format
            string headerBase64 = Base64UrlEncode(Encoding.UTF8.GetBytes(header));
            string payloadBase64 = Base64UrlEncode(Encoding.UTF8.GetBytes(payload));

            // Concatenate the Base64Url-encoded header and payload
            string headerAndPayload = headerBase64 + "." + payloadBase64;

            // Generate the RSASHA256 signature using the private key
            string signatureBase64 = GenerateRS256Signature(headerAndPayload, privateKeyPath);

            // Convert the signature to Base64 URL format
            string signatureBase64Url = Base64UrlEncode(Convert.FromBase64String(signatureBase64));

            // Concatenate the header, payload, and signature to form the JWS
            string jws = headerBase64 + "." + payloadBase64 + "." + signatureBase64Url;

            return jws;
        }


        private static string GenerateRS256Signature(string message, string privateKeyPath)
        {

            // Load the certificate
            X509Certificate2 certificate = new X509Certificate2(privateKeyPath, ConfigurationManager.AppSettings["ClientCertificatePassword"],
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);


            // Extract RSA private key
            RSACryptoServiceProvider rsaProv = certificate.PrivateKey as RSACryptoServiceProvider;
            if (rsaProv == null)
            {
                throw new Exception("RSACryptoServiceProvider is null. Ensure the certificate has an exportable private key.");
            }

            RSAParameters rsaParams = rsaProv.ExportParameters(true);
            certificate.Dispose();

            // Convert RSAParameters to RsaPrivateCrtKeyParameters
            var privateKey = new Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters(
                new Org.BouncyCastle.Math.BigInteger(1, rsaParams.Modulus),
                new Org.BouncyCastle.Math.BigInteger(1, rsaParams.Exponent),
                new Org.BouncyCastle.Math.BigInteger(1, rsaParams.D),
                new Org.BouncyCastle.Math.BigInteger(1, rsaParams.P),
                new Org.BouncyCastle.Math.BigInteger(1, rsaParams.Q),
                new Org.BouncyCastle.Math.BigInteger(1, rsaParams.DP),
                new Org.BouncyCastle.Math.BigInteger(1, rsaParams.DQ),
                new Org.BouncyCastle.Math.BigInteger(1, rsaParams.InverseQ));

            // Create a signer for SHA256withRSA
            var signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, privateKey);

            byte[] messageBytes = Encoding.UTF8.GetBytes(message);
            signer.BlockUpdate(messageBytes, 0, messageBytes.Length);

            // Sign the message
            byte[] signatureBytes = signer.GenerateSignature();
            return Convert.ToBase64String(signatureBytes);
        }

        private static string Base64UrlEncode(byte[] input)
        {
            // Standard Base64 encoding
            return Convert.ToBase64String(input)
                .TrimEnd('=')                      // Remove padding
                .Replace('+', '-')                 // Replace '+' with '-'
                .Replace('/', '_');                // Replace '/' with '_'
        }

    }
}
