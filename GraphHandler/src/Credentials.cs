/*
 * Holds the app registration values used to request an OAuth token, along with token-related and
 * duplicate-item properties.
 */
namespace GraphHandler
{
    public class Credentials
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string TenantId { get; set; }

        public string AcessToken { get; set; }

        public System.DateTime TokenExpireTime { get; set; } 

        public string strDuplicateItems { get; set; } = null;
    }
}
