/*
 * Lists Microsoft 365 groups from Microsoft Graph by paging through the /groups endpoint with a
 * bearer token. It keeps only groups whose first groupTypes entry is "Unified". Each page is
 * deserialized into Grouplist, which holds that page's CGroupProperty records and the
 * @odata.nextLink used as the next request URL. The loop runs while a page supplies a next link. A
 * failed page ends the loop, records the Graph error, and leaves the groups from earlier pages in
 * the result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GraphHandler
{
    public class CGroup
    {
        /// <summary>
        /// Returns whatever was collected before a failure, so a partial list can come back. An
        /// HTTP failure or an exception sets strErrorMessage.
        /// </summary>
        public List<CGroupProperty> GetGroupMailbox(string AccessToken, ref string strErrorMessage)
        {

            List<CGroupProperty> GroupList = new List<CGroupProperty>();
            try
            {
                string ODataNextLink = string.Empty;
                // A null or empty token skips every request, so an empty list comes back with
                // strErrorMessage left unchanged.
                if (!string.IsNullOrEmpty(AccessToken))
                {
                    // $top=999 asks for pages of up to 999 groups, which cuts the number of round
                    // trips for large tenants.
                    string GroupUrl = "https://graph.microsoft.com/v1.0/groups?$top=999";
                    do
                    {
                        // A new client is built on each pass because the URL changes to the next
                        // link after every successful page.
                        RestClient GroupClient = new RestClient(GroupUrl);
                        RestRequest request = new RestRequest();
                        request.Method = Method.GET;
                        request.AddHeader("Authorization", "Bearer " + AccessToken);
                        var GroupResonse = GroupClient.Execute(request);

                        if (GroupResonse.IsSuccessful)
                        {
                            Grouplist groupPage = JsonConvert.DeserializeObject<Grouplist>(GroupResonse.Content);
                            foreach (var objgroups in groupPage.value)
                            {
                                // Only the first entry is compared. For example, groupTypes
                                // ["DynamicMembership","Unified"] is skipped, while
                                // ["Unified","DynamicMembership"] is kept. A group with an empty
                                // list is skipped.
                                if (objgroups.groupTypes.Count > 0)
                                {
                                    string groupstype = objgroups.groupTypes[0]?.ToString();
                                    if (!string.IsNullOrEmpty(groupstype) && groupstype == "Unified")
                                    {

                                        GroupList.Add(objgroups);
                                    }
                                }
                            }

                            // The next link is a complete URL that already carries the query, so
                            // it replaces GroupUrl directly.
                            if (groupPage.odatanextLink != null)
                            {
                                ODataNextLink = groupPage.odatanextLink;
                                GroupUrl = ODataNextLink;
                            }
                            else
                            {
                                ODataNextLink = string.Empty;
                            }
                        }
                        else
                        {
                            // Clearing the link ends the do-while loop after this failed page.
                            // Groups gathered from earlier pages stay in GroupList.
                            ODataNextLink = string.Empty;                         

                            // This expects Graph's error JSON. A body that is empty or shaped
                            // differently throws here, and the catch then replaces the message
                            // with exception details.
                            JObject o = JObject.Parse(GroupResonse.Content);
                            string ErrorCode = (o["error"]["code"]).ToString();
                            string ErrorMesage = (o["error"]["message"]).ToString();
                            strErrorMessage = "Error : " + ErrorCode + "\r\nError description: " + ErrorMesage;
                        }
                    } while (!string.IsNullOrEmpty(ODataNextLink));
                }
            }
            catch (Exception ex)
            {
                // Builds a message from the whole inner exception chain plus the stack trace and
                // returns it through strErrorMessage.
                string errormessage = ex.Message;
                // The outer exception is saved because ex is reassigned while walking the chain,
                // and the stack trace wanted is the outermost one. Inner messages are joined with
                // no separator.
                Exception outerException = ex;
                while (ex.InnerException != null)
                {                    
                    errormessage = errormessage + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                errormessage = errormessage + "StackTrace" + outerException.StackTrace;
                strErrorMessage = errormessage;
            }
            return GroupList;
        }
    }

    /// <summary>
    /// One group record as deserialized from a Graph page. Several date, flag and option values are
    /// typed as string or object rather than parsed types.
    /// </summary>
    public class CGroupProperty
    {
        public string id { get; set; }
        public string deletedDateTime { get; set; }
        public string classification { get; set; }
        public string createdDateTime { get; set; }
        public object creationOptions { get; set; }
        public string description { get; set; }
        public string displayName { get; set; }
        public string expirationDateTime { get; set; }
        public List<string> groupTypes { get; set; }
        public string isAssignableToRole { get; set; }
        public string mail { get; set; }
        public bool mailEnabled { get; set; }
        public string mailNickname { get; set; }
        public string membershipRule { get; set; }
        public string membershipRuleProcessingState { get; set; }
        public string onPremisesDomainName { get; set; }
        public string onPremisesLastSyncDateTime { get; set; }
        public string onPremisesNetBiosName { get; set; }
        public string onPremisesSamAccountName { get; set; }
        public string onPremisesSecurityIdentifier { get; set; }
        public string onPremisesSyncEnabled { get; set; }
        public object onPremisesProvisioningErrors { get; set; }
        public object serviceProvisioningErrors { get; set; }
        public string preferredDataLocation { get; set; }
        public string preferredLanguage { get; set; }
        public List<string> proxyAddresses { get; set; }
        public string renewedDateTime { get; set; }
        public object resourceBehaviorOptions { get; set; }
        public object resourceProvisioningOptions { get; set; }
        public bool securityEnabled { get; set; }
        public string securityIdentifier { get; set; }
        public string theme { get; set; }
        public string uniqueName { get; set; }
        public string visibility { get; set; }
        /// <summary>
        /// Selected is not set anywhere in this code, so it stays false after deserialization
        /// unless the JSON carries a matching key.
        /// </summary>
        public bool Selected { get; set; }
    }

    public class Grouplist
    {
        [JsonProperty("@odata.nextLink")]
        public string odatanextLink { get; set; }
        public List<CGroupProperty> value { get; set; }
    }
}
