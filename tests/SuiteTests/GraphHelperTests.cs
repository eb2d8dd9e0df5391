/*
 * Checks the helper libraries that list mail folders, list mailbox users, write user details to
 * JSON and fetch Graph tokens in three ways. Each call takes the client id, secret and tenant id
 * separately, reports failures through a ref error string, and is given a status file path. That
 * path sits in a new folder from Suite.NewFolder, so tests never share a status file. User turns a
 * tenant JSON entry into the CUserDetail these calls expect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AccessTokenHandler;
using DataWriting;
using Newtonsoft.Json.Linq;
using O365GraphHelper;
using Xunit;

namespace SuiteTests
{
    /// <summary>O365GraphHelper, DataWriting and AccessTokenHandler against the stand-in.</summary>
    public class GraphHelperTests
    {
        /// <summary>
        /// Looks the user up by UPN in the tenant JSON; First throws if the UPN is not there. Only
        /// id, UPN and display name are copied, so the calls under test must need no more than
        /// these.
        /// </summary>
        static CUserDetail User(string upn)
        {
            var user = Suite.Tenant["users"].First(u => (string)u["userPrincipalName"] == upn);
            return new CUserDetail { id = (string)user["id"], UserPrincipalName = upn, DisplayName = (string)user["displayName"] };
        }

        [Fact]
        public void MailFoldersOfAMailboxUserWithCounts()
        {
            string status = Path.Combine(Suite.NewFolder(), "status.txt");
            string err = "";
            var folders = new List<CMailFolderDetail>();
            // Both classes fill a list passed by ref and return true on success. err is given to
            // Assert.True as the failure message.
            Assert.True(new CGetMailFolders().GetMailFolders(User(Suite.Mailbox), ref folders, Suite.ClientId, Suite.ClientSecret, Suite.TenantId, ref err, status), err);
            var created = new List<CMailFolderDetail>();
            Assert.True(new CCreateMailFolder().GetMailFolders(User(Suite.Mailbox), ref created, Suite.ClientId, Suite.ClientSecret, Suite.TenantId, ref err, status), err);

            // More than one page of Graph's default size, the hidden folder included.
            Assert.True(folders.Count > 10);
            // The two classes must return the same folder ids in the same order.
            Assert.Equal(folders.Select(f => f.Id), created.Select(f => f.Id));
            // Inbox must be visible, carry a parent id and report a count of zero or more.
            Assert.Contains(folders, f => f.DisplayName == "Inbox" && !f.IsHidden && f.TotalItemCount >= 0 && f.ParentFolderId != null);
            Assert.Contains(folders, f => f.IsHidden);
        }

        [Fact]
        public void MailFoldersOfAUserWithoutMailboxGiveTheLicenceMessage()
        {
            string status = Path.Combine(Suite.NewFolder(), "status.txt");
            string err = "";
            var folders = new List<CMailFolderDetail>();
            // A user without a mailbox makes the call fail with a licence message in err, and
            // nothing is added to the list.
            Assert.False(new CGetMailFolders().GetMailFolders(User(Suite.NoMailbox), ref folders, Suite.ClientId, Suite.ClientSecret, Suite.TenantId, ref err, status));
            Assert.Contains("does not have valid Microsoft365 License", err);
            Assert.Empty(folders);
        }

        [Fact]
        public void MailFoldersWithAWrongSecretReturnFalse()
        {
            string status = Path.Combine(Suite.NewFolder(), "status.txt");
            string err = "";
            var folders = new List<CMailFolderDetail>();
            // Both classes fail with a wrong secret. The second call overwrites err, and its exact
            // text shows the failure is reported at the token step, before any folder is added.
            Assert.False(new CGetMailFolders().GetMailFolders(User(Suite.Mailbox), ref folders, Suite.ClientId, "wrong-secret", Suite.TenantId, ref err, status));
            Assert.False(new CCreateMailFolder().GetMailFolders(User(Suite.Mailbox), ref folders, Suite.ClientId, "wrong-secret", Suite.TenantId, ref err, status));
            Assert.Equal("Error while getting access token", err);
            Assert.Empty(folders);
        }

        [Fact]
        public void GetMailBoxKeepsUsersWithMailThatWereNotInvited()
        {
            string err = "";
            // GetMailBox is given the credentials rather than a token, so it fetches its own.
            List<CUserDetail> users = new CGetMailBox().GetMailBox(Suite.ClientId, Suite.ClientSecret, Suite.TenantId, ref err, Path.Combine(Suite.NewFolder(), "status.txt"));

            Assert.Contains(users, u => u.UserPrincipalName == Suite.NoMailbox);
            Assert.DoesNotContain(users, u => u.UserPrincipalName == Suite.Guest);
            // The expected count is users whose mail is not null and whose creationType is not
            // "Invitation". A user without a mailbox but with a mail address is kept, while the
            // guest is dropped.
            Assert.Equal(Suite.Tenant["users"].Count(u => u["mail"].Type != JTokenType.Null && (string)u["creationType"] != "Invitation"), users.Count);
        }

        [Fact]
        public void WriteJsonFileWritesTheUsersBesideTheExecutable()
        {
            var users = new List<CUserDetail> { User(Suite.Mailbox), User(Suite.NoMailbox) };
            // WriteJsonFile takes no path. It writes UserDetails\UsersDetails.json under the
            // executable's directory, and the users appear in list order.
            Assert.True(new CWriteUserDetail().WriteJsonFile(users));

            string file = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "UserDetails", "UsersDetails.json");
            JArray written = JArray.Parse(File.ReadAllText(file));
            Assert.Equal(new[] { Suite.Mailbox, Suite.NoMailbox }, written.Select(u => (string)u["UserPrincipalName"]));
        }

        [Fact]
        public void GetAccessTokenByEachMethodAndReusesTheRestToken()
        {
            string status = Path.Combine(Suite.NewFolder(), "status.txt");
            string err = "";
            var handler = new CGetAccessTokenForGraph();
            // The same handler instance, asked twice by the rest-client method, returns the
            // identical token, so it keeps that token between calls.
            string rest = handler.GetAccessToken(Suite.ClientId, Suite.ClientSecret, Suite.TenantId, CEnumMethodType.UsingRestClient, ref err, status);
            Assert.False(string.IsNullOrEmpty(rest), err);
            Assert.Equal(rest, handler.GetAccessToken(Suite.ClientId, Suite.ClientSecret, Suite.TenantId, CEnumMethodType.UsingRestClient, ref err, status));

            // Each of the other two methods gets a fresh handler and must return a token different
            // from the rest-client one, showing they fetch their own.
            foreach (CEnumMethodType method in new[] { CEnumMethodType.UsingSDK, CEnumMethodType.UsingHttpClient })
            {
                string token = new CGetAccessTokenForGraph().GetAccessToken(Suite.ClientId, Suite.ClientSecret, Suite.TenantId, method, ref err, status);
                Assert.False(string.IsNullOrEmpty(token), method + ": " + err);
                Assert.NotEqual(rest, token);
            }
        }

        [Fact]
        public void GetAccessTokenWithAWrongSecretWritesTheStatusFile()
        {
            string status = Path.Combine(Suite.NewFolder(), "status.txt");
            string err = "";
            // On failure the call returns null, sets err to the fixed text, and creates the status
            // file with a "Status: Failed" entry in a folder where it did not exist.
            Assert.Null(new CGetAccessTokenForGraph().GetAccessToken(Suite.ClientId, "wrong-secret", Suite.TenantId, CEnumMethodType.UsingRestClient, ref err, status));
            Assert.Equal("Error while getting access token", err);
            Assert.Contains("Status: Failed", File.ReadAllText(status));
        }
    }
}
