/*
 * Request shape for an OTP generation call. OTPGenerationReq pairs a SessionContext with a
 * dispatch request, whose requestString holds an E2FARequestDTO block, an AXIOMRequestDTO block,
 * splitOTP and emailid, alongside a list of key/value header pairs. Apart from the nested objects
 * and the list, every member is a string, so numbers, dates and flags travel as text and unset
 * members stay null.
 */
using System.Collections.Generic;

namespace TORRELIA
{
    public class AXIOMRequestDTO
    {
        /// <summary>
        /// Every field here is a string, including date-, flag- and id-like ones, so callers format
        /// values before assigning them.
        /// </summary>
        public string userid { get; set; }
        public string pwd { get; set; }
        public string ctype { get; set; }
        public string sender { get; set; }
        public string pno { get; set; }
        public string msgtxt { get; set; }
        public string dcode { get; set; }
        public string submitdate { get; set; }
        public string brd { get; set; }
        public string intflag { get; set; }
        public string msgid { get; set; }
        public string drlflag { get; set; }
        public string dndalert { get; set; }
        public string msgtype { get; set; }
        public string priority { get; set; }
        public string consumer_name { get; set; }
        public string otpflag { get; set; }
        public string alert { get; set; }
        public string tag { get; set; }
        public string countrycode { get; set; }
        public string languageid { get; set; }
        public string subjectLine { get; set; }
        public string attachment { get; set; }
        public string txId { get; set; }
        public string ornid { get; set; }
        public string tempid { get; set; }
        public string filler_1 { get; set; }
        public string filler_2 { get; set; }
        public string filler_3 { get; set; }
        public string filler_4 { get; set; }
        public string filler_5 { get; set; }
    }

    public class E2FARequestDTO
    {
        public string instanceId { get; set; }
        public string apiUser { get; set; }
        /// <summary>
        /// A string rather than a bool, so whatever text is assigned is sent as is.
        /// </summary>
        public string forceNew { get; set; }
        public string linkData { get; set; }
        public string refNo { get; set; }
        public string messageHash { get; set; }
    }

    public class HeaderParam
    {
        public string key { get; set; }
        public string value { get; set; }
    }

    public class OTPGenAndSMSEmailDispatchOrchestrationRequestDTO
    {
        public RequestString requestString { get; set; }
        /// <summary>
        /// A list of key/value pairs rather than a dictionary, so duplicate keys are allowed and
        /// order is kept.
        /// </summary>
        public List<HeaderParam> headerParams { get; set; }
    }

    public class RequestString
    {
        public string splitOTP { get; set; }
        public string emailid { get; set; }
        public E2FARequestDTO E2FARequestDTO { get; set; }
        public AXIOMRequestDTO AXIOMRequestDTO { get; set; }
    }

    public class OTPGenerationReq
    {
        /// <summary>
        /// The property is named like its type, so a JSON serializer emits the type name as the
        /// key.
        /// </summary>
        public OTPGenAndSMSEmailDispatchOrchestrationRequestDTO OTPGenAndSMSEmailDispatchOrchestrationRequestDTO { get; set; }
        public SessionContext sessionContext { get; set; }
    }

    /// <summary>
    /// Same fields as SessionContext1 in OtpValidation.cs except transactingPartyCode.
    /// </summary>
    public class SessionContext
    {
        public string channel { get; set; }
        public string userId { get; set; }
        public string externalReferenceNo { get; set; }
        public string bankCode { get; set; }
        public string transactionBranch { get; set; }
    }
}
