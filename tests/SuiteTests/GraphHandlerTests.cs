/*
 * Checks GraphHandler's token, user and group calls against the tenant that Suite.Tenant
 * describes, and the per-folder database that CReadWriteDB keeps of message ids. Most tests get a
 * token from Suite.Token() and pass it, with a ref error string, to a fresh CUser or CGroup. The
 * first test instead fills a Credentials object and lets CGraphToken write the token back into it.
 * Expected counts come from the tenant JSON, so the tests follow that data rather than fixed
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GraphHandler;
using Xunit;

namespace SuiteTests
{
    /// <summary>GraphHandler's calls that need no .msg file, and its duplicate-item database.</summary>
    public class GraphHandlerTests
    {
        [Fact]
        public void GenrateGraphTokenFillsTheCredentials()
        {
            // Credentials is both the input and the output here: GenrateGraphToken writes
            // AcessToken and TokenExpireTime back onto this same object, and the next two asserts
            // read them from it.
            var credentials = new Credentials { TenantId = Suite.TenantId, ClientId = Suite.ClientId, ClientSecret = Suite.ClientSecret };
            string err = "";
            Assert.True(new CGraphToken().GenrateGraphToken(credentials, ref err), err);
            Assert.False(string.IsNullOrEmpty(credentials.AcessToken));
            Assert.True(credentials.TokenExpireTime > DateTime.Now);

            // The same object is reused with a bad secret. The call must return false and
            // overwrite err, which was empty after the successful call.
            credentials.ClientSecret = "wrong-secret";
            Assert.False(new CGraphToken().GenrateGraphToken(credentials, ref err));
            Assert.False(string.IsNullOrEmpty(err));
        }

        [Fact]
        public void UsersMailboxesAndUserDetail()
        {
            string token = Suite.Token();
            string err = "";
            var users = new CUser();
            // Both counts come from the tenant JSON. GetUsers must return every user, while
            // GetMailBoxUSer must keep only those whose "mailbox" flag is true.
            Assert.Equal(Suite.Tenant["users"].Count(), users.GetUsers(token, ref err).Count);
            List<CUserProperty> mailboxes = users.GetMailBoxUSer(token, ref err);
            Assert.Equal(Suite.Tenant["users"].Count(u => (bool)u["mailbox"]), mailboxes.Count);
            Assert.DoesNotContain(mailboxes, u => u.UserPrincipalName == Suite.NoMailbox);

            bool isMailbox = false;
            // isMailbox is a ref flag that GetUserDetail sets. It is reset before the second call,
            // so a false result there cannot be left over from the first call.
            CUserProperty detail = users.GetUserDetail(Suite.Mailbox, token, ref isMailbox, ref err);
            Assert.Equal("Adele Vance", detail.DisplayName);
            Assert.Equal(new[] { "+1 425 555 0106" }, detail.lBussinessPhones);
            Assert.True(isMailbox);
            isMailbox = false;
            users.GetUserDetail(Suite.NoMailbox, token, ref isMailbox, ref err);
            Assert.False(isMailbox);
        }

        [Fact]
        public void ListingsWithAnExpiredTokenReturnNothing()
        {
            string err = "";
            // An expired token gives empty lists rather than an exception, for both users and
            // groups.
            Assert.Empty(new CUser().GetUsers(Suite.ExpiredToken, ref err));
            Assert.Empty(new CGroup().GetGroupMailbox(Suite.ExpiredToken, ref err));
        }

        [Fact]
        public void GroupMailboxesAreTheUnifiedGroups()
        {
            string err = "";
            List<CGroupProperty> groups = new CGroup().GetGroupMailbox(Suite.Token(), ref err);
            // Only groups whose groupTypes array contains "Unified" count. Both sides are sorted
            // by id, so the comparison ignores listing order.
            var unified = Suite.Tenant["groups"].Where(g => g["groupTypes"].Any(t => (string)t == "Unified")).Select(g => (string)g["id"]);
            Assert.Equal(unified.OrderBy(i => i), groups.Select(g => g.id).OrderBy(i => i));
        }

        [Fact]
        public void ReadWriteDBRemembersMessageIdsPerFolder()
        {
            // A fresh GUID in the user name gives each run its own database folder, which is why
            // OpenDb reports that no database existed before.
            string user = "db." + Guid.NewGuid().ToString("N") + "@contoso.onmicrosoft.com";
            var folders = new List<string> { "Inbox", "Projects" };
            var db = new CReadWriteDB(user, folders);
            // OpenDb answers whether the database was there before.
            Assert.False(db.OpenDb());
            // CreateTable has to follow OpenDb before any insert or lookup.
            Assert.True(db.CreateTable());
            Assert.True(db.InsertMessageId("<one@contoso>"));
            Assert.True(db.IsMessageExist("<one@contoso>"));
            Assert.False(db.IsMessageExist("<two@contoso>"));
            db.CloseDb();

            // The database path is the executable's directory, then DupDb\EDB, the user, and each
            // folder of the list in turn. The file is named after the last folder plus "DupDb.db",
            // so Inbox and Projects give ...\Inbox\Projects\ProjectsDupDb.db.
            string dir = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "DupDb", "EDB", user, "Inbox", "Projects");
            Assert.True(File.Exists(Path.Combine(dir, "ProjectsDupDb.db")));

            // A second instance with the same user and folders opens the same file. CreateTable
            // must still succeed on the existing table, and the id inserted before closing is
            // found again.
            var again = new CReadWriteDB(user, folders);
            Assert.True(again.OpenDb());
            Assert.True(again.CreateTable());
            Assert.True(again.IsMessageExist("<one@contoso>"));
            again.CloseDb();
        }
    }
}
