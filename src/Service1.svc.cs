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
        public Message OTPGeneration(OTPGenerationReq Req1)
        {
            #region Code When Encrption Happen
            string uII = ConfigurationManager.AppSettings["GatewayUrl"] + "/torrelia_OTPGenBackend";
            string MSHDFC = ConfigurationManager.AppSettings["GatewayUrl"] + "/Oauth";


            APIRequest Obj = new APIRequest();
            string pfxFilePath = ConfigurationManager.AppSettings["ClientCertificatePath"];
            // Step 1: Serialize the request body
            string RequestBody = new JavaScriptSerializer().Serialize(Req1);

            // Step 2: Generate JWS
            string jwsToken = JWSGenerator.GenerateJWS(RequestBody, pfxFilePath);

            string generatedKey = EncyptionHelper.GenerateRandomString(32);
            string generatedIV = EncyptionHelper.GenerateRandomIV(16);

            string EncirptedString = generatedIV + jwsToken;

            // Step 4: Encrypt the payload with the generated key
            string SignatureEncrypted = EncyptionHelper.EncryptWithAES(generatedKey, generatedIV, EncirptedString);
            //======================================Encrypt with publick key======================================
            string publicKeyPEM = File.ReadAllText(ConfigurationManager.AppSettings["GatewayPublicKeyPath"]);

            string dateTime = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string guid = Guid.NewGuid().ToString("N"); // UUID without hyphens

            string uniqueID = $"{dateTime}{guid}"; // Concatenate date and UUID without underscore

            string RequestString = string.Empty;
            string SymetricEncryptedValue = AsymmetricEncryptionHelper.EncryptSymmetricKeyWithPublicKey(generatedKey, publicKeyPEM);
            Obj.callOAuthApi(MSHDFC, ref RequestString);
            AuthRes Access_Token = new JavaScriptSerializer().Deserialize<AuthRes>(RequestString);
            Request RQ = new Request();
            RQ.RequestSignatureEncryptedValue = SignatureEncrypted;
            RQ.SymmetricKeyEncryptedValue = SymetricEncryptedValue;
            RQ.Scope = "ALNOREX";
            RQ.TransactionId = uniqueID;
            RQ.OAuthTokenValue = Access_Token.access_token;
            string json = new JavaScriptSerializer().Serialize(RQ);


            string ResponseString = string.Empty;
            Obj.callApi(uII, json, ref ResponseString);

            Response Res11 = new Response();
            Res11 = new JavaScriptSerializer().Deserialize<Response>(ResponseString);

            #endregion

            #region Code For Descrption
            if (Res11.Status == "SUCCESS")
            {
                string enckeyGenByAlnorex = Res11.GWSymmetricKeyEncryptedValue;
                string pass = ConfigurationManager.AppSettings["ClientCertificatePassword"];
                string decryptedKey = DecryptionHelper.DecryptSymmetricKey(enckeyGenByAlnorex, pfxFilePath, pass);

                string JWEString = Res11.ResponseSignatureEncryptedValue;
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
                    string decodedJson = JWSVerifier.DecodeJWSPayload(encodedPayload);
                    dec = decodedJson;
                }
                else
                {
                    dec = "Signature verification failed.";
                }
                Message mR = WebOperationContext.Current.CreateTextResponse(dec, "application/json; charset=utf-8", Encoding.UTF8);
                return mR;
            }
            #endregion

            #region CODE FOR Error response
            OTPGenRes OTR = new OTPGenRes();
            OTR.responseString = new ResponseString1();
            OTR.responseString.errorMsg = Res11.Status;
            string Errjson = new JavaScriptSerializer().Serialize(OTR);
            Message Err1 = WebOperationContext.Current.CreateTextResponse(Errjson, "application/json; charset=utf-8", Encoding.UTF8);
            return Err1;
            #endregion

        }
        public Message OTPValidation(OTPValidation Req1) 
        {
            #region Code When Encrption Happen
            string uII = ConfigurationManager.AppSettings["GatewayUrl"] + "/torrelia_OTPValBackend";
            string MSHDFC = ConfigurationManager.AppSettings["GatewayUrl"] + "/Oauth";


            APIRequest Obj = new APIRequest();
            string pfxFilePath = ConfigurationManager.AppSettings["ClientCertificatePath"];
            // Step 1: Serialize the request body
            string RequestBody = new JavaScriptSerializer().Serialize(Req1);

            // Step 2: Generate JWS
            string jwsToken = JWSGenerator.GenerateJWS(RequestBody, pfxFilePath);

            string generatedKey = EncyptionHelper.GenerateRandomString(32);
            string generatedIV = EncyptionHelper.GenerateRandomIV(16);

            string EncirptedString = generatedIV + jwsToken;

            // Step 4: Encrypt the payload with the generated key
            string SignatureEncrypted = EncyptionHelper.EncryptWithAES(generatedKey, generatedIV, EncirptedString);
            //======================================Encrypt with publick key======================================
            string publicKeyPEM = File.ReadAllText(ConfigurationManager.AppSettings["GatewayPublicKeyPath"]);

            string dateTime = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string guid = Guid.NewGuid().ToString("N"); // UUID without hyphens

            string uniqueID = $"{dateTime}{guid}"; // Concatenate date and UUID without underscore

            string RequestString = string.Empty;
            string SymetricEncryptedValue = AsymmetricEncryptionHelper.EncryptSymmetricKeyWithPublicKey(generatedKey, publicKeyPEM);
            Obj.callOAuthApi(MSHDFC, ref RequestString);
            AuthRes Access_Token = new JavaScriptSerializer().Deserialize<AuthRes>(RequestString);
            Request RQ = new Request();
            RQ.RequestSignatureEncryptedValue = SignatureEncrypted;
            RQ.SymmetricKeyEncryptedValue = SymetricEncryptedValue;
            RQ.Scope = "ALNOREX";
            RQ.TransactionId = uniqueID;
            RQ.OAuthTokenValue = Access_Token.access_token;
            string json = new JavaScriptSerializer().Serialize(RQ);


            string ResponseString = string.Empty;
            Obj.callApi(uII, json, ref ResponseString);

            Response Res11 = new Response();
            Res11 = JsonConvert.DeserializeObject<Response>(ResponseString);
            #endregion
            if (Res11.Status != "SUCCESS")
            {
                return WebOperationContext.Current.CreateTextResponse(new JavaScriptSerializer().Serialize(new OTPGenRes { responseString = new ResponseString1 { errorMsg = Res11.Status } }), "application/json; charset=utf-8", Encoding.UTF8);
            }

                string enckeyGenByAlnorex = Res11.GWSymmetricKeyEncryptedValue;
                string pass = ConfigurationManager.AppSettings["ClientCertificatePassword"];
                string decryptedKey = DecryptionHelper.DecryptSymmetricKey(enckeyGenByAlnorex, pfxFilePath, pass);

                string JWEString = Res11.ResponseSignatureEncryptedValue;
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
                    string decodedJson = JWSVerifier.DecodeJWSPayload(encodedPayload);
                    dec = decodedJson;
                }
                else
                {
                    dec = "Signature verification failed.";
                    return WebOperationContext.Current.CreateTextResponse(dec, "application/json; charset=utf-8", Encoding.UTF8);
                }
                ValidationRes deSerializedJSON = new JavaScriptSerializer().Deserialize<ValidationRes>(dec);
                deSerializedJSON.jwtToken = Res11.Idtokenjwt;
                string newJson = new JavaScriptSerializer().Serialize(deSerializedJSON);

                Message mR = WebOperationContext.Current.CreateTextResponse(newJson, "application/json; charset=utf-8", Encoding.UTF8);
                return mR;
        }
        public Message FetchCustomerdetails(Customerinfo Req1)
        {
            #region Code When Encrption Happen
            string uII = ConfigurationManager.AppSettings["GatewayUrl"] + "/torrelia_CustomerInfoBackend";
            string MSHDFC = ConfigurationManager.AppSettings["GatewayUrl"] + "/Oauth";

            APIRequest Obj = new APIRequest();

            CIFHDFC HDFCCIFNO = new CIFHDFC();
            AccountServiceRequest HDFCCUSTINFO = new AccountServiceRequest();
            HDFCCUSTINFO = Req1.AccountServiceRequest;
            HDFCCIFNO.AccountServiceRequest = HDFCCUSTINFO;
            
            string pfxFilePath = ConfigurationManager.AppSettings["ClientCertificatePath"];
            // Step 1: Serialize the request body
            string RequestBody = new JavaScriptSerializer().Serialize(HDFCCIFNO);

            // Step 2: Generate JWS
            string jwsToken = JWSGenerator.GenerateJWS(RequestBody, pfxFilePath);

            string generatedKey = EncyptionHelper.GenerateRandomString(32);
            string generatedIV = EncyptionHelper.GenerateRandomIV(16);

            string EncirptedString = generatedIV + jwsToken;

            // Step 4: Encrypt the payload with the generated key
            string SignatureEncrypted = EncyptionHelper.EncryptWithAES(generatedKey, generatedIV, EncirptedString);
            //======================================Encrypt with publick key======================================
            string publicKeyPEM = File.ReadAllText(ConfigurationManager.AppSettings["GatewayPublicKeyPath"]);

            string dateTime = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string guid = Guid.NewGuid().ToString("N"); // UUID without hyphens

            string uniqueID = $"{dateTime}{guid}"; // Concatenate date and UUID without underscore

            string RequestString = string.Empty;
            string SymetricEncryptedValue = AsymmetricEncryptionHelper.EncryptSymmetricKeyWithPublicKey(generatedKey, publicKeyPEM);
            Obj.callOAuthApi(MSHDFC, ref RequestString);
            AuthRes Access_Token = new JavaScriptSerializer().Deserialize<AuthRes>(RequestString);
            Request RQ = new Request();
            RQ.RequestSignatureEncryptedValue = SignatureEncrypted;
            RQ.SymmetricKeyEncryptedValue = SymetricEncryptedValue;
            RQ.Scope = "ALNOREX";
            RQ.TransactionId = uniqueID;
            RQ.OAuthTokenValue = Access_Token.access_token;
            RQ.Idtokenjwt = Req1.jwtToken;
            string json = JsonConvert.SerializeObject(RQ);

            string ResponseString = string.Empty;
            Obj.callApi(uII, json, ref ResponseString);

            Response Res11 = new Response();
            Res11 = new JavaScriptSerializer().Deserialize<Response>(ResponseString);
            #endregion

            #region Code For Descrption
            if (Res11.Status != "SUCCESS")
            {
                return WebOperationContext.Current.CreateTextResponse(new JavaScriptSerializer().Serialize(new OTPGenRes { responseString = new ResponseString1 { errorMsg = Res11.Status } }), "application/json; charset=utf-8", Encoding.UTF8);
            }
            string enckeyGenByAlnorex = Res11.GWSymmetricKeyEncryptedValue;
            string pass = ConfigurationManager.AppSettings["ClientCertificatePassword"];
            string decryptedKey = DecryptionHelper.DecryptSymmetricKey(enckeyGenByAlnorex, pfxFilePath, pass);

            string JWEString = Res11.ResponseSignatureEncryptedValue;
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
                string decodedJson = JWSVerifier.DecodeJWSPayload(encodedPayload);
                dec = decodedJson;
            }
            else
            {
                dec = "Signature verification failed.";
            }
            Message mR = WebOperationContext.Current.CreateTextResponse(dec, "application/json; charset=utf-8", Encoding.UTF8);
            return mR;
            #endregion
        }


        #region Class For Request and response
        public class AuthRes
        {
            public string token_type { get; set; }
            public string access_token { get; set; }
            public string scope { get; set; }
            public int expires_in { get; set; }
        }
        #endregion
    }

    public class Request
    {
        public string RequestSignatureEncryptedValue { get; set; }
        public string SymmetricKeyEncryptedValue { get; set; }
        public string Scope { get; set; }
        public string TransactionId { get; set; }
        public string OAuthTokenValue { get; set; }
        [JsonProperty("Id-token-jwt")]
        public string Idtokenjwt { get; set; }
    }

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

    public class ResponseString
    {
        public string statusCode { get; set; }
        public string refNo { get; set; }
        public string messageHash { get; set; }
        public string errorDetail { get; set; }
        public string txnId { get; set; }
    }

    public class ValidationRes
    {
        public Status status { get; set; }
        public object maintenanceType { get; set; }
        public object configVersionId { get; set; }
        public ResponseString responseString { get; set; }
        public string jwtToken { get; set; }
    }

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
