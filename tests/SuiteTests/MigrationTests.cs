/*
 * Runs the migration over a folder tree laid out as the scanner writes it. Each folder has a
 * FolderInfo.dat giving the target path (levels joined by <<LFPTag>>), folder type, mailbox and
 * row index, and the session root has a ReadStatus.txt. Migrate sets static CGlobalData fields and
 * then calls either CMsgMigratorUsingGraph or the EWS handler. Those statics stay set for later
 * tests in the same process, so each test sets them again through Migrate. After a run, the tests
 * check that .msg files are gone, that the items are in the mailbox, and that the status file has
 * lines that start with the folder's row index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GraphHandler;
using MsgToEWSDataStatus;
using MsgToEWSGlobalData;
using MsgToEWSMigrator;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SuiteTests
{
    /// <summary>
    /// The migration program (MsgToEWSMigrator): Main stops at the licence check, and the Graph
    /// migration behind it moves a scanner's tree of .msg files into a mailbox of the stand-in.
    /// </summary>
    public class MigrationTests
    {
        const string User = Suite.Mailbox;
        static readonly string Exe = Path.Combine(Suite.Root, "MsgToEWSMigrator", "bin", "Debug", "net48", "MsgToEWSConsoleExe.exe");

        static string Unique(string name) => name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>A folder of the scanner's tree, with its FolderInfo.dat.</summary>
        static string Folder(string root, string dir, string folderName, string folderType, int row)
        {
            string path = Path.Combine(root, dir);
            Directory.CreateDirectory(path);
            // Writes four key=value lines. RowIndex comes back as the first number of that
            // folder's status line, and FolderType picks the kind of item created.
            File.WriteAllLines(Path.Combine(path, "FolderInfo.dat"), new[] { "FolderName=" + folderName, "FolderType=" + folderType, "MailboxEmail=" + User, "RowIndex=" + row });
            return path;
        }

        /// <summary>Sets the session as Program.InstanceHandlerNew does, then migrates (through Graph, or the EWS path).</summary>
        static bool Migrate(string root, string readStatus, string duplicateItems, out string statusFile, bool ews = false)
        {
            // "Completed" lets the migration run, while "Canceled" makes it send nothing and write
            // no status file, as CanceledSendsNothing shows.
            File.WriteAllText(Path.Combine(root, "ReadStatus.txt"), "ReadStatus=" + readStatus);
            statusFile = Path.Combine(root, "status.txt");
            // These statics must be set before StartMigration, which takes only the credentials
            // and root.
            CGlobalData.m_strStatusFileName = statusFile;
            CGlobalData.m_strMigSessionFolderPath = root;
            CGlobalData.m_strDuplicateItems = duplicateItems;
            // The duplicate setting goes both into the global field and onto the credentials.
            var credentials = new Credentials { TenantId = Suite.TenantId, ClientId = Suite.ClientId, ClientSecret = Suite.ClientSecret, strDuplicateItems = duplicateItems };
            string err = "";
            // The EWS path takes its own access parameters, a CMsgMigratorEx, the root and the
            // user, and its err is discarded.
            return ews ? new CMsgMigrationHandler().StartMigration(new CAccessParameters(Suite.TenantId, Suite.ClientId, Suite.ClientSecret), new CMsgMigratorEx(), root, User, ref err)
                : new CMsgMigratorUsingGraph().StartMigration(credentials, root);
        }

        static string MailFolderId(params string[] path)
        {
            string dest = "", err = "";
            // Finds or creates the mail folder path, so tests can list that folder's messages.
            return new CEmail().GetMailFolderId(path.ToList(), Suite.Token(), User, ref dest, ref err);
        }

        [Fact]
        public void TreeOfEveryKindReachesTheMailbox()
        {
            string root = Suite.NewFolder();
            string projects = Unique("Projects"), people = Unique("People"), archive = Unique("Archive"), todo = Unique("Todo");
            // "Inbox<<LFPTag>>" plus the unique name targets a folder under Inbox. The calendar's
            // type is given in lower case and must still be recognised.
            string mail = Folder(root, "Inbox", "Inbox<<LFPTag>>" + projects, "IPF.Note", 1);
            MsgFiles.Mail(mail, Unique("First"), 100);
            MsgFiles.Mail(mail, Unique("Second"), 100);
            MsgFiles.Contact(Folder(root, "Contacts", "Contacts<<LFPTag>>" + people, "IPF.Contact", 2), "Smith");
            MsgFiles.Appointment(Folder(root, "Calendar", "Calendar<<LFPTag>>" + archive, "ipf.appointment", 3), "Review");
            MsgFiles.Task(Folder(root, "Tasks", "Tasks<<LFPTag>>" + todo, "IPF.Task", 4), "Plan");

            Assert.True(Migrate(root, "Completed", "false", out string statusFile));

            // No .msg file is left anywhere in the tree after a successful run, so each sent file
            // is deleted.
            Assert.Empty(Directory.GetFiles(root, "*.msg", SearchOption.AllDirectories));
            Assert.Equal(2, Suite.List("users/" + User + "/mailFolders/" + MailFolderId("Inbox", projects) + "/messages").Count);
            JToken folder = Suite.List("users/" + User + "/contactFolders").Single(f => (string)f["displayName"] == people);
            Assert.Equal("Smith", (string)Suite.List("users/" + User + "/contactFolders/" + folder["id"] + "/contacts").Single()["surname"]);
            JToken calendar = Suite.List("users/" + User + "/calendars").Single(c => (string)c["name"] == "Calendar (" + archive + ")");
            Assert.Equal("Review", (string)Suite.List("users/" + User + "/calendars/" + calendar["id"] + "/events").Single()["subject"]);
            // The calendar and To Do list are named "Calendar (<name>)" and "Tasks (<name>)".
            JToken list = Suite.List("users/" + User + "/todo/lists").Single(l => (string)l["displayName"] == "Tasks (" + todo + ")");
            Assert.Equal("Plan", (string)Suite.List("users/" + User + "/todo/lists/" + list["id"] + "/tasks").Single()["title"]);

            string[] lines = File.ReadAllLines(statusFile);
            Assert.Equal(5, lines.Length);
            // Row 1 is the mail folder with two items, both counted as sent. Row 4 is the task
            // folder with one.
            Assert.Contains("1, 2, 2, 0, 0", lines);
            Assert.Contains("4, 1, 1, 0, 0", lines);
        }

        [Fact]
        public void CanceledSendsNothing()
        {
            string root = Suite.NewFolder();
            string projects = Unique("Projects");
            string file = MsgFiles.Mail(Folder(root, "Inbox", "Inbox<<LFPTag>>" + projects, "IPF.Note", 1), Unique("Kept"), 100);

            Assert.True(Migrate(root, "Canceled", "false", out string statusFile));

            Assert.True(File.Exists(file));
            Assert.False(File.Exists(statusFile));
        }

        [Fact]
        public void UnreadableFileFailsAndDuplicatesAreNotSentTwice()
        {
            string root = Suite.NewFolder();
            string projects = Unique("Projects");
            string dir = Folder(root, "Inbox", "Inbox<<LFPTag>>" + projects, "IPF.Note", 7);
            string subject = Unique("Once");
            MsgFiles.Mail(dir, subject, 100);
            string bad = Path.Combine(dir, "bad.msg");
            // This file is not a compound file, so reading it fails. It stays on disk and is
            // counted as a failure: in "7, 2, 1, 1, 0", two items give one sent and one failed.
            File.WriteAllText(bad, "not a compound file");

            // Upper-case "TRUE" turns on the duplicate check, keeping ids in the per-folder
            // database.
            Assert.True(Migrate(root, "Completed", "TRUE", out string statusFile));
            Assert.True(File.Exists(bad));
            Assert.Equal("7, 2, 1, 1, 0", File.ReadAllLines(statusFile).Last());

            // The same item again, from a later scan of the same folder.
            MsgFiles.Mail(dir, subject, 100);
            // The repeated item carries the same message id, so it is not posted again. Its file
            // is still removed.
            Assert.True(Migrate(root, "Completed", "TRUE", out statusFile));
            Assert.Single(Suite.List("users/" + User + "/mailFolders/" + MailFolderId("Inbox", projects) + "/messages"));
            Assert.False(File.Exists(Path.Combine(dir, subject + ".msg")));
        }

        [Fact]
        public void NameWithSeveralTagsGivesOneEwsFolderAndNestedGraphFolders()
        {
            string root = Suite.NewFolder();
            string projects = Unique("Projects"), plans = Unique("Plans"), subject = Unique("Deep");
            string dir = Folder(root, "Inbox", "Inbox<<LFPTag>>" + projects + "<<LFPTag>>" + plans, "IPF.Note", 1);
            MsgFiles.Mail(dir, subject, 100);

            // EWS makes one folder below Inbox, named with the rest of the path.
            Assert.True(Migrate(root, "Completed", "false", out string statusFile, ews: true));
            JToken item = EwsTests.Stored()["items"].Single(i => (string)i["subject"] == subject);
            Assert.Equal("Inbox\\" + projects + "\\" + plans, (string)item["folderPath"]);

            // Graph makes a folder for each level.
            MsgFiles.Mail(dir, subject, 100);
            Assert.True(Migrate(root, "Completed", "false", out statusFile));
            Assert.Single(Suite.List("users/" + User + "/mailFolders/" + MailFolderId("Inbox", projects, plans) + "/messages"));
        }

        [Fact]
        public void FailedStatusAppendLeavesTheStatusFileFree()
        {
            string dir = Path.Combine(Suite.NewFolder(), "later");
            CGlobalData.m_strStatusFileName = Path.Combine(dir, "status.txt");
            // This first append fails because the folder is missing. The next call, after the
            // folder exists, must finish within ten seconds, and the file then holds only its
            // line.
            new CStatusUpdater().UpdateStatus("1, 0, 0, 0, 0");   // its folder does not exist yet
            Directory.CreateDirectory(dir);
            Assert.True(Task.Run(() => new CStatusUpdater().UpdateStatus("1, 1, 1, 0, 0")).Wait(10000));
            Assert.Equal(new[] { "1, 1, 1, 0, 0" }, File.ReadAllLines(CGlobalData.m_strStatusFileName));
        }

        [Fact]
        public void MainStopsAtTheLicenceCheck()
        {
            string dir = Suite.NewFolder();
            // Nine arguments; with all of them the program ends with code 2 at the licence check,
            // and without the last one it ends with code 1.
            var args = new List<string> { Suite.TenantId, Suite.ClientId, Suite.ClientSecret, "0", dir, User, Path.Combine(dir, "out.txt"), Path.Combine(dir, "status.txt"), "true" };
            Assert.Equal(2, Suite.Run(Exe, args.ToArray()));
            Assert.Equal(1, Suite.Run(Exe, args.Take(8).ToArray()));
        }
    }
}
