/*
 * Request shape for verifying an OTP. OTPValidation pairs a VerifyOTPRestRequestDTO, which holds
 * the entered passwordValue, reference fields and a header key/value list, with a session context.
 * HeaderParam1 and SessionContext1 mirror HeaderParam and SessionContext under separate names, so
 * both requests can share the namespace.
 */
using System.Collections.Generic;
using System.Web;

namespace TORRELIA
{
    public class HeaderParam1
    {
        public string key { get; set; }
        public string value { get; set; }
    }



    public class RequestString1
    {
        public string instanceId { get; set; }
        /// <summary>
        /// Sent as a plain string alongside refNo, txnId and messageHash, which share names with
        /// fields of ResponseString1.
        /// </summary>
        public string passwordValue { get; set; }
        public string apiUser { get; set; }
        public string linkData { get; set; }
        public string refNo { get; set; }
        public string txnId { get; set; }
        public string messageHash { get; set; }
    }

    public class OTPValidation
    {
        /// <summary>
        /// Named like its type, so the JSON key matches the type name.
        /// </summary>
        public VerifyOTPRestRequestDTO VerifyOTPRestRequestDTO { get; set; }
        public SessionContext1 sessionContext { get; set; }
    }

    public class SessionContext1
    {
        public string channel { get; set; }
        public string bankCode { get; set; }
        public string userId { get; set; }
        public string transactionBranch { get; set; }
        /// <summary>
        /// The one field that SessionContext does not have.
        /// </summary>
        public string transactingPartyCode { get; set; }
        public string externalReferenceNo { get; set; }
    }

    public class VerifyOTPRestRequestDTO
    {
        public RequestString1 requestString { get; set; }
        public List<HeaderParam1> headerParams { get; set; }
    }


}
