/*
 * Declares a WCF REST contract with three POST operations that bind JSON request bodies and return
 * a raw Message, so the implementation writes the JSON text itself instead of having WCF serialize
 * a typed result.
 */
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.Ocsp;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace TORRELIA
{
    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "/OTPGeneration", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, Method = "POST")]
        Message OTPGeneration(OTPGenerationReq Req1);

        [OperationContract]
        [WebInvoke(UriTemplate = "/OTPValidation", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, Method = "POST")]
        Message OTPValidation(OTPValidation Req1);

        /// <summary>
        /// Clients reach this operation through the /CustomerInfo route, not through the method
        /// name, because the UriTemplate alone fixes the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/CustomerInfo", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, Method = "POST")]
        Message FetchCustomerdetails(Customerinfo Req1);
    }
}
