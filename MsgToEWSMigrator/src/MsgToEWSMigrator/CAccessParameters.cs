using System.Collections.Generic;

namespace MsgToEWSMigrator
{
    /// <summary>
    /// The app registration a token is requested for. Scopes holds the EWS resource's ".default"
    /// scope, as the client-credentials flow requires.
    /// </summary>
    internal class CAccessParameters
    {
        public CAccessParameters(string tenantId, string clientId, string clientSecret)
        {
            TenantId = tenantId;
            ClientId = clientId;
            ClientSecret = clientSecret;
        }

        public string TenantId { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public IEnumerable<string> Scopes { get; set; } = new List<string> { "https://outlook.office365.com/.default" };
    }
}
