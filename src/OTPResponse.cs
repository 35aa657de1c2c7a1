/*
 * Response shape for the OTP generation call. OTPGenRes holds a Status1 with the reply code, text
 * and references, and a ResponseString1 with the values returned for the generated OTP. The "1"
 * suffixes keep these names distinct from similarly named types elsewhere in the namespace.
 */
namespace TORRELIA
{
    public class ExtendedReply1
    {
        /// <summary>
        /// Typed as object, so any JSON value can bind here and callers must check its runtime type
        /// before use.
        /// </summary>
        public object messages { get; set; }
    }

    public class PostingDate1
    {
        public string dateString { get; set; }
    }

    public class ResponseString1
    {
        public string refNo { get; set; }
        public string datetimeExpire { get; set; }
        public string serverId { get; set; }
        public string incrementedCounter { get; set; }
        /// <summary>
        /// errorMsg and errorDetail are typed as object for the same reason, while the other fields
        /// are strings.
        /// </summary>
        public object errorMsg { get; set; }
        /// <summary>
        /// One of the few non-string fields, together with replyCode and isOverriden.
        /// </summary>
        public bool freshPassword { get; set; }
        public string currentTimestampInMilliSeconds { get; set; }
        public string serverInstanceId { get; set; }
        public string divisionCode { get; set; }
        public string datatimeGen { get; set; }
        public object errorDetail { get; set; }
        public string messageHash { get; set; }
        public string otpReferenceData { get; set; }
        public string statusCode { get; set; }
        public string txnId { get; set; }
    }

    public class OTPGenRes
    {
        public Status1 status { get; set; }
        public string maintenanceType { get; set; }
        public string configVersionId { get; set; }
        public ResponseString1 responseString { get; set; }
    }

    public class Status1
    {
        public bool isOverriden { get; set; }
        /// <summary>
        /// An int rather than a string, unlike the code-like fields errorCode and statusCode.
        /// </summary>
        public int replyCode { get; set; }
        public string replyText { get; set; }
        public string memo { get; set; }
        public string externalReferenceNo { get; set; }
        public string internalReferenceNumber { get; set; }
        public PostingDate1 postingDate { get; set; }
        public string errorCode { get; set; }
        public ExtendedReply1 extendedReply { get; set; }
        public string validationErrors { get; set; }
        public string userReferenceNumber { get; set; }
    }
}
