/*
 * Payload classes for an account service request. CIFHDFC and Customerinfo each wrap one
 * AccountServiceRequest, with Customerinfo also carrying a jwtToken string. The request nests
 * SoaFillers and SoaStandard groups, and every leaf is a string property that stays null unless
 * set.
 */
namespace TORRELIA
{
    public class CIFHDFC
    {
        /// <summary>
        /// The property is named like its type, so a JSON serializer emits the key
        /// "AccountServiceRequest".
        /// </summary>
        public AccountServiceRequest AccountServiceRequest { get; set; }
    }

    public class Customerinfo 
    {
        public AccountServiceRequest AccountServiceRequest { get; set; }
        public string jwtToken { get; set; }
    }
    public class AccountServiceRequest
    {
        public string accountId { get; set; }
        public string sourceId { get; set; }
        public string customerId { get; set; }
        public string PanNo { get; set; }
        public string AadharNo { get; set; }
        public string MobileNo { get; set; }
        public string UCICNo { get; set; }
        public SoaFillers soaFillers { get; set; }
        public SoaStandard soaStandard { get; set; }
    }

    public class SoaFillers
    {
        public string MASKED_CARD_NO { get; set; }
        public string filler2 { get; set; }
        public string filler3 { get; set; }
        public string filler4 { get; set; }
        public string filler5 { get; set; }
    }

    public class SoaStandard
    {
        public string service_user { get; set; }
        /// <summary>
        /// Held as a plain string property, so it is serialized along with the rest of the object.
        /// </summary>
        public string service_password { get; set; }
        public string consumer_name { get; set; }
        public string unique_id { get; set; }
        public string time_stamp { get; set; }
    }
}
