/*
 * Holds one directory user's profile fields for the user queries, plus a Selected flag that has no
 * counterpart in the service's data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GraphHandler
{
    public class CUserProperty
    {
        /// <summary>
        /// The attribute maps the service's businessPhones key onto this differently named
        /// property.
        /// </summary>
        [JsonProperty("businessPhones")]
        public List<string> lBussinessPhones { get; set; }
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string JobTitle { get; set; }
        public string Mail { get; set; }        
        public string MobilePhone { get; set; }
        public string OfficeLocation { get; set; }
        public string PreferredLanguage { get; set; }
        public string Surname { get; set; }
        public string UserPrincipalName { get; set; }
        public string id { get; set; }

        /// <summary>
        /// Neither CUser path sets Selected, so it starts false.
        /// </summary>
        public bool Selected { get; set; }

    }
}
