/*
 * Forwards three client requests to a remote gateway inside an encrypted envelope and returns the
 * gateway's answer once it is verified. Each method serializes its input and passes it with the
 * client certificate path to JWSGenerator.GenerateJWS. It puts a random IV in front of the token,
 * encrypts the result with EncryptWithAES under a fresh random key, and encrypts that key with the
 * gateway public key read from a PEM file. It then fetches an OAuth token, posts the envelope
 * under a new transaction id and, when Status is "SUCCESS", decrypts the returned key with the
 * client certificate and password. The decrypted payload is checked with JWSVerifier and decoded
 * for the caller. Every call reads the GatewayUrl, ClientCertificatePath,
 * ClientCertificatePassword and GatewayPublicKeyPath settings afresh, and the methods share no
 * state between requests.
 */
using System;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using System.Web;

namespace TORRELIA
{
    public class Service1 : IService1
    {
        /// <summary>
        /// When the signature checks out, the caller gets the decoded payload text unchanged. A
        /// malformed token or a failed check yields a plain sentence, and any non-SUCCESS gateway
        /// status becomes an OTPGenRes carrying that status as errorMsg.
        /// </summary>
        public Message OTPGeneration(OTPGenerationReq Req1)
        {
            #region Code When Encrption Happen
            string apiUrl = ConfigurationManager.AppSettings["GatewayUrl"] + "/torrelia_OTPGenBackend";
            // Every operation builds its OAuth and backend URLs from the same GatewayUrl setting,
            // so that one value moves all gateway traffic.
            string oauthUrl = ConfigurationManager.AppSettings["GatewayUrl"] + "/Oauth";


            APIRequest apiRequest = new APIRequest();
            // The same certificate file signs the outgoing body and later decrypts the gateway's
            // symmetric key, so it must hold the private key used for both.
            string pfxFilePath = ConfigurationManager.AppSettings["ClientCertificatePath"];
            // Serialize the request body
            string RequestBody = new JavaScriptSerializer().Serialize(Req1);

            // Generate JWS
            string jwsToken = JWSGenerator.GenerateJWS(RequestBody, pfxFilePath);

            // A new key and IV are made on every call and never stored, so nothing from one
            // request can be replayed into another.
            string generatedKey = EncyptionHelper.GenerateRandomString(32);
            string generatedIV = EncyptionHelper.GenerateRandomIV(16);

            // The IV is also placed in the plaintext, so after encryption the payload still
            // carries those 16 characters at its front. The response is unwrapped on the same
            // layout further down.
            string payloadToEncrypt = generatedIV + jwsToken;

            // Encrypt the payload with the generated key
            string SignatureEncrypted = EncyptionHelper.EncryptWithAES(generatedKey, generatedIV, payloadToEncrypt);
            //======================================Encrypt with publick key======================================
            string publicKeyPEM = File.ReadAllText(ConfigurationManager.AppSettings["GatewayPublicKeyPath"]);

            // DateTime.Now gives local time, not UTC. The id is 18 timestamp digits
            // (4+2+2+2+2+2+4) followed by the 32 hex digits of the GUID, 50 characters in all.
            string dateTime = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string guid = Guid.NewGuid().ToString("N"); // UUID without hyphens

            string uniqueID = $"{dateTime}{guid}"; // Concatenate date and UUID without underscore

            string oauthResponseJson = string.Empty;
            // Only the holder of the private key matching the configured PEM can recover
            // generatedKey, and without it the gateway cannot read SignatureEncrypted.
            string SymetricEncryptedValue = AsymmetricEncryptionHelper.EncryptSymmetricKeyWithPublicKey(generatedKey, publicKeyPEM);
            // callOAuthApi writes the token response into oauthResponseJson through the ref
            // argument. A token is requested on every call and is not kept for later requests.
            apiRequest.callOAuthApi(oauthUrl, ref oauthResponseJson);
            AuthRes oauthResponse = new JavaScriptSerializer().Deserialize<AuthRes>(oauthResponseJson);
            Request RQ = new Request();
            RQ.RequestSignatureEncryptedValue = SignatureEncrypted;
            RQ.SymmetricKeyEncryptedValue = SymetricEncryptedValue;
            // All three operations send the same fixed scope literal.
            RQ.Scope = "ALNOREX";
            RQ.TransactionId = uniqueID;
            RQ.OAuthTokenValue = oauthResponse.access_token;
            // Idtokenjwt is never set on this path. JavaScriptSerializer also ignores
            // JsonProperty, so any value would go out under its C# name.
            string json = new JavaScriptSerializer().Serialize(RQ);


            string ResponseString = string.Empty;
            // callApi posts the JSON envelope and returns the raw response body through
            // ResponseString.
            apiRequest.callApi(apiUrl, json, ref ResponseString);

            // JavaScriptSerializer binds by C# property names, so the Id-token-jwt field is not
            // read here. This operation has no use for it.
            Response gatewayResponse = new JavaScriptSerializer().Deserialize<Response>(ResponseString);

            #endregion

            #region Code For Descrption
            // The status must equal "SUCCESS" exactly, case included. A null Status, or any other
            // value, goes to the error block at the end.
            if (gatewayResponse.Status == "SUCCESS")
            {
                string enckeyGenByAlnorex = gatewayResponse.GWSymmetricKeyEncryptedValue;
                string pass = ConfigurationManager.AppSettings["ClientCertificatePassword"];
                // Decrypting the gateway's key needs both the certificate file and the password
                // from configuration.
                string decryptedKey = DecryptionHelper.DecryptSymmetricKey(enckeyGenByAlnorex, pfxFilePath, pass);

                string JWEString = gatewayResponse.ResponseSignatureEncryptedValue;
                string decryptedPayload = DecryptionHelper.DecryptResponseSignature(JWEString, decryptedKey);

                string dec = string.Empty;

                // These lines split off the first 16 characters to match the IV-prefixed layout
                // used for outgoing payloads.
                string receivedIV = decryptedPayload.Substring(0, 16);
                string receivedJSONPart = decryptedPayload.Substring(16);

                // Split the JWS token

                string[] parts = decryptedPayload.Split('.');

                // Check if the number of parts are correct
                if (parts.Length != 3)
                {
                    // The body is a plain sentence sent with a JSON content type, so callers must
                    // be ready for text that does not parse as JSON.
                    dec = "Invalid JWS format.";
                    return WebOperationContext.Current.CreateTextResponse(dec, "application/json; charset=utf-8", Encoding.UTF8);
                }

                // Extract the parts
                string encodedHeader = parts[0];
                // The payload segment is decoded only after the signature over the header and
                // payload has been checked.
                string encodedPayload = parts[1];
                string signature = parts[2];

                // The gateway public key serves two roles: it encrypts the outgoing symmetric key
                // and verifies the incoming signature.
                string publicKeyPEMVer = File.ReadAllText(ConfigurationManager.AppSettings["GatewayPublicKeyPath"]);

                bool isSignatureVerified = JWSVerifier.VerifyJWSSignature(encodedHeader, encodedPayload, signature, publicKeyPEMVer);

                if (isSignatureVerified)
                {
                    // The decoded payload becomes the response body without being parsed, so its
                    // shape is whatever the gateway signed.
                    dec = JWSVerifier.DecodeJWSPayload(encodedPayload);
                }
                else
                {
                    dec = "Signature verification failed.";
                }
                return WebOperationContext.Current.CreateTextResponse(dec, "application/json; charset=utf-8", Encoding.UTF8);
            }
            #endregion

            #region CODE FOR Error response
            // Only the gateway status string reaches the client. For example, a Status of
            // "FAILURE" comes back as responseString.errorMsg = "FAILURE".
            OTPGenRes OTR = new OTPGenRes();
            OTR.responseString = new ResponseString1();
            OTR.responseString.errorMsg = gatewayResponse.Status;
            string Errjson = new JavaScriptSerializer().Serialize(OTR);
            return WebOperationContext.Current.CreateTextResponse(Errjson, "application/json; charset=utf-8", Encoding.UTF8);
            #endregion

        }
        /// <summary>
        /// The outbound half matches OTPGeneration. The gateway response is read with Json.NET, a
        /// failed signature check returns at once, and a verified payload is reshaped through
        /// ValidationRes before it is returned.
        /// </summary>
        public Message OTPValidation(OTPValidation Req1) 
        {
            #region Code When Encrption Happen
            string apiUrl = ConfigurationManager.AppSettings["GatewayUrl"] + "/torrelia_OTPValBackend";
            string oauthUrl = ConfigurationManager.AppSettings["GatewayUrl"] + "/Oauth";


            APIRequest apiRequest = new APIRequest();
            string pfxFilePath = ConfigurationManager.AppSettings["ClientCertificatePath"];
            // Serialize the request body
            string RequestBody = new JavaScriptSerializer().Serialize(Req1);

            // Generate JWS
            string jwsToken = JWSGenerator.GenerateJWS(RequestBody, pfxFilePath);

            string generatedKey = EncyptionHelper.GenerateRandomString(32);
            string generatedIV = EncyptionHelper.GenerateRandomIV(16);

            string payloadToEncrypt = generatedIV + jwsToken;

            // Encrypt the payload with the generated key
            string SignatureEncrypted = EncyptionHelper.EncryptWithAES(generatedKey, generatedIV, payloadToEncrypt);
            //======================================Encrypt with publick key======================================
            string publicKeyPEM = File.ReadAllText(ConfigurationManager.AppSettings["GatewayPublicKeyPath"]);

            string dateTime = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string guid = Guid.NewGuid().ToString("N"); // UUID without hyphens

            string uniqueID = $"{dateTime}{guid}"; // Concatenate date and UUID without underscore

            string oauthResponseJson = string.Empty;
            string SymetricEncryptedValue = AsymmetricEncryptionHelper.EncryptSymmetricKeyWithPublicKey(generatedKey, publicKeyPEM);
            apiRequest.callOAuthApi(oauthUrl, ref oauthResponseJson);
            AuthRes oauthResponse = new JavaScriptSerializer().Deserialize<AuthRes>(oauthResponseJson);
            Request RQ = new Request();
            RQ.RequestSignatureEncryptedValue = SignatureEncrypted;
            RQ.SymmetricKeyEncryptedValue = SymetricEncryptedValue;
            RQ.Scope = "ALNOREX";
            RQ.TransactionId = uniqueID;
            RQ.OAuthTokenValue = oauthResponse.access_token;
            string json = new JavaScriptSerializer().Serialize(RQ);


            string ResponseString = string.Empty;
            apiRequest.callApi(apiUrl, json, ref ResponseString);

            // Json.NET honours JsonProperty, so the gateway's Id-token-jwt field lands in
            // Idtokenjwt, which is copied into the reply below.
            Response gatewayResponse = JsonConvert.DeserializeObject<Response>(ResponseString);
            #endregion
            // This error body has the same shape as the one OTPGeneration returns.
            if (gatewayResponse.Status != "SUCCESS")
            {
                return WebOperationContext.Current.CreateTextResponse(new JavaScriptSerializer().Serialize(new OTPGenRes { responseString = new ResponseString1 { errorMsg = gatewayResponse.Status } }), "application/json; charset=utf-8", Encoding.UTF8);
            }

                string enckeyGenByAlnorex = gatewayResponse.GWSymmetricKeyEncryptedValue;
                string pass = ConfigurationManager.AppSettings["ClientCertificatePassword"];
                string decryptedKey = DecryptionHelper.DecryptSymmetricKey(enckeyGenByAlnorex, pfxFilePath, pass);

                string JWEString = gatewayResponse.ResponseSignatureEncryptedValue;
                string decryptedPayload = DecryptionHelper.DecryptResponseSignature(JWEString, decryptedKey);

                string dec = string.Empty;

                string receivedIV = decryptedPayload.Substring(0, 16);
                string receivedJSONPart = decryptedPayload.Substring(16);

                string[] parts = decryptedPayload.Split('.');

                if (parts.Length != 3)
                {
                    dec = "Invalid JWS format.";
                    return WebOperationContext.Current.CreateTextResponse(dec, "application/json; charset=utf-8", Encoding.UTF8);
                }

                string encodedHeader = parts[0];
                string encodedPayload = parts[1];
                string signature = parts[2];

                string publicKeyPEMVer = File.ReadAllText(ConfigurationManager.AppSettings["GatewayPublicKeyPath"]);

                bool isSignatureVerified = JWSVerifier.VerifyJWSSignature(encodedHeader, encodedPayload, signature, publicKeyPEMVer);

                if (isSignatureVerified)
                {
                    dec = JWSVerifier.DecodeJWSPayload(encodedPayload);
                }
                else
                {
                    dec = "Signature verification failed.";
                    return WebOperationContext.Current.CreateTextResponse(dec, "application/json; charset=utf-8", Encoding.UTF8);
                }
                // The verified payload must be JSON that fits ValidationRes. Members the class
                // does not declare are dropped when it is serialized again.
                ValidationRes deSerializedJSON = new JavaScriptSerializer().Deserialize<ValidationRes>(dec);
                // The token returned here is what a client later sends as jwtToken to
                // CustomerInfo, and that operation forwards it to the gateway as Id-token-jwt.
                deSerializedJSON.jwtToken = gatewayResponse.Idtokenjwt;
                string newJson = new JavaScriptSerializer().Serialize(deSerializedJSON);

                return WebOperationContext.Current.CreateTextResponse(newJson, "application/json; charset=utf-8", Encoding.UTF8);
        }
        /// <summary>
        /// Only AccountServiceRequest is signed. The caller's jwtToken travels in the envelope
        /// beside the encrypted body rather than inside it.
        /// </summary>
        public Message FetchCustomerdetails(Customerinfo Req1)
        {
            #region Code When Encrption Happen
            string apiUrl = ConfigurationManager.AppSettings["GatewayUrl"] + "/torrelia_CustomerInfoBackend";
            string oauthUrl = ConfigurationManager.AppSettings["GatewayUrl"] + "/Oauth";

            APIRequest apiRequest = new APIRequest();

            // Copying the one field into a new object keeps jwtToken out of the signed and
            // encrypted request body.
            CIFHDFC cifRequest = new CIFHDFC();
            cifRequest.AccountServiceRequest = Req1.AccountServiceRequest;
            
            string pfxFilePath = ConfigurationManager.AppSettings["ClientCertificatePath"];
            // Serialize the request body
            string RequestBody = new JavaScriptSerializer().Serialize(cifRequest);

            // Generate JWS
            string jwsToken = JWSGenerator.GenerateJWS(RequestBody, pfxFilePath);

            string generatedKey = EncyptionHelper.GenerateRandomString(32);
            string generatedIV = EncyptionHelper.GenerateRandomIV(16);

            string payloadToEncrypt = generatedIV + jwsToken;

            // Encrypt the payload with the generated key
            string SignatureEncrypted = EncyptionHelper.EncryptWithAES(generatedKey, generatedIV, payloadToEncrypt);
            //======================================Encrypt with publick key======================================
            string publicKeyPEM = File.ReadAllText(ConfigurationManager.AppSettings["GatewayPublicKeyPath"]);

            string dateTime = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string guid = Guid.NewGuid().ToString("N"); // UUID without hyphens

            string uniqueID = $"{dateTime}{guid}"; // Concatenate date and UUID without underscore

            string oauthResponseJson = string.Empty;
            string SymetricEncryptedValue = AsymmetricEncryptionHelper.EncryptSymmetricKeyWithPublicKey(generatedKey, publicKeyPEM);
            apiRequest.callOAuthApi(oauthUrl, ref oauthResponseJson);
            AuthRes oauthResponse = new JavaScriptSerializer().Deserialize<AuthRes>(oauthResponseJson);
            Request RQ = new Request();
            RQ.RequestSignatureEncryptedValue = SignatureEncrypted;
            RQ.SymmetricKeyEncryptedValue = SymetricEncryptedValue;
            RQ.Scope = "ALNOREX";
            RQ.TransactionId = uniqueID;
            RQ.OAuthTokenValue = oauthResponse.access_token;
            RQ.Idtokenjwt = Req1.jwtToken;
            // Json.NET is used here so the Id-token-jwt name from JsonProperty appears on the
            // wire. JavaScriptSerializer would write Idtokenjwt instead.
            string json = JsonConvert.SerializeObject(RQ);

            string ResponseString = string.Empty;
            apiRequest.callApi(apiUrl, json, ref ResponseString);

            // The response is read with JavaScriptSerializer, so its Id-token-jwt field is not
            // bound, and this operation does not return it.
            Response gatewayResponse = new JavaScriptSerializer().Deserialize<Response>(ResponseString);
            #endregion

            #region Code For Descrption
            if (gatewayResponse.Status != "SUCCESS")
            {
                return WebOperationContext.Current.CreateTextResponse(new JavaScriptSerializer().Serialize(new OTPGenRes { responseString = new ResponseString1 { errorMsg = gatewayResponse.Status } }), "application/json; charset=utf-8", Encoding.UTF8);
            }
            string enckeyGenByAlnorex = gatewayResponse.GWSymmetricKeyEncryptedValue;
            string pass = ConfigurationManager.AppSettings["ClientCertificatePassword"];
            string decryptedKey = DecryptionHelper.DecryptSymmetricKey(enckeyGenByAlnorex, pfxFilePath, pass);

            string JWEString = gatewayResponse.ResponseSignatureEncryptedValue;
            string decryptedPayload = DecryptionHelper.DecryptResponseSignature(JWEString, decryptedKey);

            string dec = string.Empty;

            string receivedIV = decryptedPayload.Substring(0, 16);
            string receivedJSONPart = decryptedPayload.Substring(16);

            // Split the JWS token

            string[] parts = decryptedPayload.Split('.');

            // Check if the number of parts are correct
            if (parts.Length != 3)
            {
                dec = "Invalid JWS format.";
                return WebOperationContext.Current.CreateTextResponse(dec, "application/json; charset=utf-8", Encoding.UTF8);
            }

            // Extract the parts
            string encodedHeader = parts[0];
            string encodedPayload = parts[1];
            string signature = parts[2];
            string publicKeyPEMVer = File.ReadAllText(ConfigurationManager.AppSettings["GatewayPublicKeyPath"]);

            bool isSignatureVerified = JWSVerifier.VerifyJWSSignature(encodedHeader, encodedPayload, signature, publicKeyPEMVer);

            if (isSignatureVerified)
            {
                dec = JWSVerifier.DecodeJWSPayload(encodedPayload);
            }
            else
            {
                // Unlike OTPValidation, the failure sentence falls through to the shared return
                // below.
                dec = "Signature verification failed.";
            }
            return WebOperationContext.Current.CreateTextResponse(dec, "application/json; charset=utf-8", Encoding.UTF8);
            #endregion
        }


        #region Class For Request and response
        /// <summary>
        /// Property names copy the OAuth response keys because JavaScriptSerializer binds by name.
        /// </summary>
        public class AuthRes
        {
            public string token_type { get; set; }
            public string access_token { get; set; }
            public string scope { get; set; }
            public int expires_in { get; set; }
        }
        #endregion
    }

    /// <summary>
    /// This is the envelope posted to each backend: the encrypted signed payload, the encrypted
    /// key, scope, transaction id, OAuth token and an optional id token.
    /// </summary>
    public class Request
    {
        public string RequestSignatureEncryptedValue { get; set; }
        public string SymmetricKeyEncryptedValue { get; set; }
        public string Scope { get; set; }
        public string TransactionId { get; set; }
        public string OAuthTokenValue { get; set; }
        /// <summary>
        /// Only Json.NET applies this name. JavaScriptSerializer writes and reads the property as
        /// Idtokenjwt.
        /// </summary>
        [JsonProperty("Id-token-jwt")]
        public string Idtokenjwt { get; set; }
    }

    /// <summary>
    /// Both encrypted values must be present when Status is "SUCCESS", because the key and payload
    /// are decrypted from them.
    /// </summary>
    public class Response
    {
        public string ResponseSignatureEncryptedValue { get; set; }
        public string GWSymmetricKeyEncryptedValue { get; set; }
        public string Scope { get; set; }
        public string TransactionId { get; set; }
        public string Status { get; set; }

        [JsonProperty("Id-token-jwt")]
        public string Idtokenjwt { get; set; }
    }
    
    public class ExtendedReply
    {
        public string messages { get; set; }
    }

    public class PostingDate
    {
        public string dateString { get; set; }
    }

    /// <summary>
    /// Holds the response details inside a validation reply. Error bodies use ResponseString1
    /// instead.
    /// </summary>
    public class ResponseString
    {
        public string statusCode { get; set; }
        public string refNo { get; set; }
        public string messageHash { get; set; }
        public string errorDetail { get; set; }
        public string txnId { get; set; }
    }

    /// <summary>
    /// Matches the decoded OTP validation payload. jwtToken is filled in by the service after
    /// decoding, not taken from the payload.
    /// </summary>
    public class ValidationRes
    {
        public Status status { get; set; }
        public object maintenanceType { get; set; }
        public object configVersionId { get; set; }
        public ResponseString responseString { get; set; }
        public string jwtToken { get; set; }
    }

    /// <summary>
    /// Members typed object accept any JSON value, so their contents pass through deserialization
    /// and reserialization without being checked.
    /// </summary>
    public class Status
    {
        public bool isOverriden { get; set; }
        public int replyCode { get; set; }
        public string replyText { get; set; }
        public object memo { get; set; }
        public string externalReferenceNo { get; set; }
        public string internalReferenceNumber { get; set; }
        public PostingDate postingDate { get; set; }
        public string errorCode { get; set; }
        public ExtendedReply extendedReply { get; set; }
        public object validationErrors { get; set; }
        public object userReferenceNumber { get; set; }
    }
}
