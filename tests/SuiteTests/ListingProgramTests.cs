/*
 * Runs the built O365GraphHandlerExe as a separate process and reads the CSV and status file it
 * writes; it also calls Program.Validateargs directly. The arguments are, in order: tenant, client
 * id, secret, user, operation, CSV path and status file path. Operation 0 lists every user, 1 only
 * mailbox users and 2 only unified groups. Exit code 1 means an empty argument, 2 a token failure
 * and 6 an unknown operation.
 */
using System.IO;
using System.Linq;
using O365GraphHandlerExe;
using Xunit;

namespace SuiteTests
{
    /// <summary>O365GraphHandlerExe as it is started: users, mailboxes and group mailboxes to CSV.</summary>
    public class ListingProgramTests
    {
        /// <summary>
        /// Points at the Debug net48 build under Suite.Root, so that project must be built before
        /// these tests run.
        /// </summary>
        static readonly string Exe = Path.Combine(Suite.Root, "O365GraphHandlerExe", "bin", "Debug", "net48", "O365GraphHandlerExe.exe");

        /// <summary>
        /// The CSV and status file go into an "out" subfolder that does not exist yet, so the
        /// program must create it. A missing file gives null instead of throwing, which lets the
        /// error test call this and check only the exit code and status.
        /// </summary>
        static string[] RunListing(int operation, string secret, out int exitCode, out string status)
        {
            string dir = Suite.NewFolder();
            string csv = Path.Combine(dir, "out", "list.csv");
            string statusFile = Path.Combine(dir, "out", "status.txt");
            exitCode = Suite.Run(Exe, Suite.TenantId, Suite.ClientId, secret, Suite.Mailbox, operation.ToString(), csv, statusFile);
            status = File.Exists(statusFile) ? File.ReadAllText(statusFile) : null;
            return File.Exists(csv) ? File.ReadAllLines(csv) : null;
        }

        [Fact]
        public void Operation0WritesEveryUserAcrossPages()
        {
            string[] lines = RunListing(0, Suite.ClientSecret, out int exitCode, out string status);

            Assert.Equal(0, exitCode);
            Assert.StartsWith("Exit_Code: 0", status);
            var users = Suite.Tenant["users"];
            Assert.Equal(users.Count(), lines.Length);
            // Each line is id, userPrincipalName and displayName joined by commas with no quoting,
            // matched here against the first tenant user.
            Assert.Contains(users[0]["id"] + "," + users[0]["userPrincipalName"] + "," + users[0]["displayName"], lines);
            // Operation 0 keeps guests, unlike the mailbox listing.
            Assert.Contains(lines, l => l.Contains(Suite.Guest));
        }

        [Fact]
        public void Operation1SkipsUsersWithoutMailbox()
        {
            string[] lines = RunListing(1, Suite.ClientSecret, out int exitCode, out string status);

            Assert.Equal(0, exitCode);
            // Operation 1 must drop both the user without a mailbox and the guest.
            Assert.Equal(Suite.Tenant["users"].Count(u => (bool)u["mailbox"]), lines.Length);
            Assert.Contains(lines, l => l.Contains(Suite.Mailbox));
            Assert.DoesNotContain(lines, l => l.Contains(Suite.NoMailbox) || l.Contains(Suite.Guest));
        }

        [Fact]
        public void Operation2WritesOnlyUnifiedGroups()
        {
            string[] lines = RunListing(2, Suite.ClientSecret, out int exitCode, out string status);

            Assert.Equal(0, exitCode);
            var unified = Suite.Tenant["groups"].Where(g => g["groupTypes"].Any(t => (string)t == "Unified")).ToList();
            Assert.Equal(unified.Count, lines.Length);
            // Group lines are id, mail and displayName.
            Assert.Contains(unified[0]["id"] + "," + unified[0]["mail"] + "," + unified[0]["displayName"], lines);
        }

        [Fact]
        public void ErrorsEndWithTheirExitCodes()
        {
            // Only six arguments are given, so the program ends with code 1 before any network
            // call.
            Assert.Equal(1, Suite.Run(Exe, "a", "b", "c", "d", "0", "e"));

            // A wrong secret ends with code 2. The status file starts with the exit code line and
            // carries the token service's error text.
            RunListing(0, "wrong-secret", out int exitCode, out string status);
            Assert.Equal(2, exitCode);
            Assert.StartsWith("Exit_Code: 2", status);
            Assert.Contains("Status_Message: AADSTS7000215: Invalid client secret", status);

            // Operation 3 is outside 0 to 2 and gives code 6.
            RunListing(3, Suite.ClientSecret, out exitCode, out status);
            Assert.Equal(6, exitCode);
        }

        [Fact]
        public void ValidateargsNamesTheFirstEmptyArgument()
        {
            int exitCode = 0;
            string message = "";
            // Validateargs checks its parameters in order and reports the first empty one with
            // code 1 and a message naming it. The tenant id is the first parameter checked and the
            // status file path the last.
            Program.Validateargs("", "client", "secret", "user", "0", "out.csv", "status.txt", ref exitCode, ref message);
            Assert.Equal(1, exitCode);
            Assert.Equal("Please give Tenant Id", message);

            // exitCode is reset so the second assertion cannot pass on the first call's value.
            exitCode = 0;
            Program.Validateargs("tenant", "client", "secret", "user", "0", "out.csv", "", ref exitCode, ref message);
            Assert.Equal(1, exitCode);
            Assert.Equal("Please give status file Path", message);
        }

        [Fact]
        public void ValidateargsRejectsAnUnknownOperation()
        {
            // Both an out-of-range number and non-numeric text give code 6.
            foreach (string operation in new[] { "9", "users" })
            {
                int exitCode = 0;
                string message = "";
                Program.Validateargs("tenant", "client", "secret", "user", operation, "out.csv", "status.txt", ref exitCode, ref message);
                Assert.Equal(6, exitCode);
                Assert.Equal("Please give Correct OperationType", message);
            }
        }
    }
}
