/*
 * Plain data holders for contact and contact folder records, with no behaviour of their own. The
 * lowercase property names match JSON keys directly, so Json.NET can fill them by name without
 * attributes.
 */
using System.Collections.Generic;
using RestSharp;
using Newtonsoft.Json;
using Aspose.Email.Mapi;

namespace GraphHandler
{
    /// <summary>
    /// Every scalar field is a string, so date values such as birthday and createdDateTime stay as
    /// raw text and are never parsed here. A key missing from the JSON leaves its property null, so
    /// callers must check before use.
    /// </summary>
    public class CContactProperty
    {
        public string assistantName { get; set; }
        public string birthday { get; set; }
        public string changeKey { get; set; }
        public string companyName { get; set; }
        public string createdDateTime { get; set; }
        public string givenName { get; set; }
        public string fileAs { get; set; }
        public string generation { get; set; }
        public string jobTitle { get; set; }
        public string mobilePhone { get; set; }
        public string middleName { get; set; }
        public string nickName { get; set; }
        public string title { get; set; }
        public string surname { get; set; }
        public string spouseName { get; set; }
        public string yomiSurname { get; set; }
        public string yomiGivenName { get; set; }
        public string yomiCompanyName { get; set; }
        public string displayName { get; set; }
        public string profession { get; set; }
        public string manager { get; set; }
        /// <summary>
        /// The three addresses are separate nested objects rather than a list, and any of them may
        /// be null.
        /// </summary>
        public physicalAddressProperty otherAddress { get; set; }
        public physicalAddressProperty businessAddress { get; set; }
        public physicalAddressProperty homeAddress { get; set; }
        /// <summary>
        /// Phones, categories and IM addresses are plain string lists, while email addresses use
        /// their own element type.
        /// </summary>
        public List<EmailAdddress> emailAddresses { get; set; }
        public System.Collections.Generic.List<string> businessPhones { get; set; }
        public string department { get; set; }
        public System.Collections.Generic.List<string> homePhones { get; set; }
        public string officeLocation { get; set; }
        public System.Collections.Generic.List<string> categories { get; set; }
        public string personalNotes { get; set; }
        public System.Collections.Generic.List<SingleExtendedProperty> singleValueExtendedProperties { get; set; }
        public string businessHomePage { get; set; }
        public System.Collections.Generic.List<string> imAddresses { get; set; }
    }

    /// <summary>
    /// A folder keeps only its name, its id and its parent's id.
    /// </summary>
    public class ContactFolderProperty
    {
        public string displayName { get; set; }
        public string id { get; set; }
        public string parentFolderId { get; set; }
    }
}
