/*
 * Builds Outlook items as .msg files with MsgFiles, reads them with Aspose.Email's MapiMessage,
 * and passes them to GraphHandler's CEmail, CContact, CCalendar and CTask. What was posted is then
 * read back through Suite.List on Graph resource paths. Each folder-id method takes a path list
 * whose first entry names a root folder, finds or creates each level, and returns the last id,
 * reporting through ref dest and err strings. All tests share one mailbox, so names get a unique
 * suffix, which lets each test use Single on its own folder. The create methods return false and
 * fill err when the post fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Email.Mapi;
using GraphHandler;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SuiteTests
{
    /// <summary>
    /// GraphHandler's CEmail, CContact, CCalendar and CTask take Outlook items read from .msg
    /// files into a mailbox of the stand-in, which stores what they post.
    /// </summary>
    public class MailItemTests
    {
        const string User = Suite.Mailbox;

        /// <summary>
        /// Appends a dash and the first eight hex digits of a new GUID, so reruns never find
        /// folders or items left from earlier runs.
        /// </summary>
        static string Unique(string name) => name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void MailFolderPathIsCreatedOnceAndFoundAgain()
        {
            string token = Suite.Token();
            string projects = Unique("Projects");
            var path = new List<string> { "Inbox", projects, "2024" };
            string dest = "", err = "";
            // The same path is resolved twice. The second call must find the folders rather than
            // create them, which the Single checks on display name and child list confirm.
            string first = new CEmail().GetMailFolderId(path, token, User, ref dest, ref err);
            string again = new CEmail().GetMailFolderId(path, token, User, ref dest, ref err);

            Assert.False(string.IsNullOrEmpty(first), err);
            Assert.Equal(first, again);
            // Graph addresses the root as "inbox". The new folder must appear once under it, and
            // its only child is the last level, whose id the call returned.
            Assert.Single(Suite.List("users/" + User + "/mailFolders/inbox/childFolders"), f => (string)f["displayName"] == projects);
            string projectsId = (string)Suite.List("users/" + User + "/mailFolders/inbox/childFolders").First(f => (string)f["displayName"] == projects)["id"];
            Assert.Equal(first, (string)Suite.List("users/" + User + "/mailFolders/" + projectsId + "/childFolders").Single()["id"]);
        }

        [Fact]
        public void CreateMailPostsTheMessageAsSent()
        {
            string token = Suite.Token();
            string subject = Unique("Report");
            string dest = "", err = "";
            // Each mail goes into its own new folder named after its subject, so the messages
            // listing holds exactly that one item.
            string folder = new CEmail().GetMailFolderId(new List<string> { "Inbox", subject }, token, User, ref dest, ref err);
            // The third argument of MsgFiles.Mail is the attachment size in bytes, and the
            // attachment content is MsgFiles.Bytes of that size.
            MapiMessage msg = MapiMessage.FromFile(MsgFiles.Mail(Suite.NewFolder(), subject, 2000));

            Assert.True(new CEmail().CreateMail(User, token, folder, msg, 5, ref err), err);

            JToken mail = Suite.List("users/" + User + "/mailFolders/" + folder + "/messages").Single();
            // Subject, body, sender, recipients, categories and internet message id all come from
            // the .msg file.
            Assert.Equal(subject, (string)mail["subject"]);
            Assert.Contains("Body of " + subject, (string)mail["body"]["content"]);
            Assert.Equal("megan@fabrikam.com", (string)mail["sender"]["emailAddress"]["address"]);
            Assert.Equal("AlexW@contoso.onmicrosoft.com", (string)mail["toRecipients"].Single()["emailAddress"]["address"]);
            Assert.Equal("DiegoS@contoso.onmicrosoft.com", (string)mail["ccRecipients"].Single()["emailAddress"]["address"]);
            Assert.Equal(new[] { "Red", "Blue" }, mail["categories"].Select(c => (string)c));
            Assert.Equal("<" + subject + "@fabrikam.com>", (string)mail["internetMessageId"]);
            // Sent is the client submit time, received the delivery time, which also goes as 0x0E06.
            Assert.Equal(new DateTime(2024, 3, 1, 9, 30, 0), (DateTime)mail["sentDateTime"]);
            // Received is five minutes after sent here, so swapping the two times would fail.
            Assert.Equal(new DateTime(2024, 3, 1, 9, 35, 0), (DateTime)mail["receivedDateTime"]);
            Assert.Equal(new DateTime(2024, 3, 1, 9, 35, 0), (DateTime)mail["singleValueExtendedProperties"].Single(p => (string)p["id"] == "SystemTime 0x0E06")["value"]);
            JToken attachment = mail["attachments"].Single();
            // A 2000-byte attachment comes back inline as base64 contentBytes equal to the
            // generated bytes.
            Assert.Equal(Convert.ToBase64String(MsgFiles.Bytes(2000)), (string)attachment["contentBytes"]);
            // The name is compared in lower case, so its letter case may change on the way.
            Assert.Equal("data.bin", ((string)attachment["name"]).ToLower());
        }

        [Fact]
        public void DeletedItemsPathIsFoundByItsDisplayName()
        {
            string token = Suite.Token();
            string old = Unique("Old");
            string dest = "", err = "";
            // "Deleted Items" is matched by display name among the top-level folders. The new
            // child must be created under it, never as a top-level folder.
            string folder = new CEmail().GetMailFolderId(new List<string> { "Deleted Items", old }, token, User, ref dest, ref err);

            Assert.False(string.IsNullOrEmpty(folder), err);
            string deleted = (string)Suite.List("users/" + User + "/mailFolders").Single(f => (string)f["displayName"] == "Deleted Items")["id"];
            Assert.Single(Suite.List("users/" + User + "/mailFolders/" + deleted + "/childFolders"), f => (string)f["id"] == folder);
            Assert.DoesNotContain(Suite.List("users/" + User + "/mailFolders"), f => (string)f["displayName"] == old);
        }

        [Fact]
        public void LargeAttachmentArrivesWholeThroughTheUploadSession()
        {
            string token = Suite.Token();
            string subject = Unique("Large");
            string dest = "", err = "";
            string folder = new CEmail().GetMailFolderId(new List<string> { "Inbox", subject }, token, User, ref dest, ref err);
            // 3 * 1024 * 1024 + 500000 is 3,645,728 bytes. The attachment is read from the
            // message's attachments listing and must match size and content exactly, so every part
            // must arrive in order.
            int size = 3 * 1024 * 1024 + 500000;
            MapiMessage msg = MapiMessage.FromFile(MsgFiles.Mail(Suite.NewFolder(), subject, size));

            Assert.True(new CEmail().CreateMail(User, token, folder, msg, 5, ref err), err);

            JToken mail = Suite.List("users/" + User + "/mailFolders/" + folder + "/messages").Single();
            JToken attachment = Suite.List("users/" + User + "/mailFolders/" + folder + "/messages/" + mail["id"] + "/attachments").Single();
            Assert.Equal(size, (int)attachment["size"]);
            Assert.Equal(Convert.ToBase64String(MsgFiles.Bytes(size)), (string)attachment["contentBytes"]);
        }

        [Fact]
        public void ContactFolderAndContact()
        {
            string token = Suite.Token();
            string dest = "", err = "";
            // A path of just the root gives the well-known id "contacts" rather than a looked-up
            // folder id.
            Assert.Equal("contacts", new CContact().GetContactFolderId(token, User, new List<string> { "Contacts" }, ref dest, ref err));
            string friends = Unique("Friends");
            var path = new List<string> { "Contacts", friends };
            string folder = new CContact().GetContactFolderId(token, User, path, ref dest, ref err);
            Assert.False(string.IsNullOrEmpty(folder), err);
            Assert.Equal(folder, new CContact().GetContactFolderId(token, User, path, ref dest, ref err));

            MapiMessage msg = MapiMessage.FromFile(MsgFiles.Contact(Suite.NewFolder(), "Doe"));
            // ToMapiMessageItem turns the message into its item type, and the cast to MapiContact
            // requires a contact file.
            Assert.True(new CContact().CreateContact(User, token, folder, (MapiContact)msg.ToMapiMessageItem(), 5, ref err), err);

            JToken contact = Suite.List("users/" + User + "/contactFolders/" + folder + "/contacts").Single();
            Assert.Equal("Jane", (string)contact["givenName"]);
            Assert.Equal("Doe", (string)contact["surname"]);
            Assert.Equal("Jane Doe", (string)contact["displayName"]);
            // The email address is built from the surname given to MsgFiles.Contact.
            Assert.Equal("jane.Doe@fabrikam.com", (string)contact["emailAddresses"][0]["address"]);
            Assert.Equal("+1 555 0100", (string)contact["mobilePhone"]);
            Assert.Equal("Fabrikam", (string)contact["companyName"]);
            Assert.Equal("Redmond", (string)contact["homeAddress"]["city"]);
            Assert.Equal("1 Main St", (string)contact["homeAddress"]["street"]);
        }

        [Fact]
        public void ContactBirthdayAndFreeBusyLocationKeepTheirValues()
        {
            string token = Suite.Token();
            string err = "", name = Unique("Roe");
            var contact = (MapiContact)MapiMessage.FromFile(MsgFiles.Contact(Suite.NewFolder(), name)).ToMapiMessageItem();
            // In a zone ahead of UTC, where the birthday (UTC midnight) is another hour local time.
            Suite.InZone("Asia/Tokyo", () => Assert.True(new CContact().CreateContact(User, token, "contacts", contact, 5, ref err), err));

            JToken posted = Suite.List("users/" + User + "/contacts").Single(c => (string)c["surname"] == name);
            // The birthday must still be UTC midnight, so no zone offset may be added on the way.
            Assert.Equal(new DateTime(1980, 3, 14, 0, 0, 0, DateTimeKind.Utc), ((DateTime)posted["birthday"]).ToUniversalTime());
            // The extended property id is compared in lower case. Its value ends with the unique
            // name, which ties it to this contact.
            Assert.Equal("https://fb.fabrikam.com/" + name, (string)posted["singleValueExtendedProperties"].Single(p => ((string)p["id"]).ToLower() == "string {00062004-0000-0000-c000-000000000046} id 0x80d8")["value"]);
        }

        [Fact]
        public void CalendarAndAppointment()
        {
            string token = Suite.Token();
            string archive = Unique("Archive");
            var path = new List<string> { "Calendar", archive };
            string dest = "", err = "";
            // A path under "Calendar" gives a single calendar named "Calendar (<name>)", as the
            // GetCalendar check below shows, and the same id comes back on the second call.
            string calendar = new CCalendar().GetCalenderFolderId(path, token, User, ref dest, ref err);
            Assert.False(string.IsNullOrEmpty(calendar), err);
            Assert.Equal(calendar, new CCalendar().GetCalenderFolderId(path, token, User, ref dest, ref err));
            Assert.Single(new CCalendar().GetCalendar(User, token, ref err), c => c.name == "Calendar (" + archive + ")" && c.id == calendar);
            // GetGroupCalendar takes no error string and must return at least one entry for this
            // mailbox.
            Assert.NotEmpty(new CCalendar().GetGroupCalendar(User, token));

            MapiMessage msg = MapiMessage.FromFile(MsgFiles.Appointment(Suite.NewFolder(), "Review"));
            JToken appointment = null;
            // Migrated on a machine east of UTC, the start keeps its clock value under its "Utc" label.
            Suite.InZone("Asia/Tokyo", () =>
            {
                // The post and the read both run inside the Tokyo zone. The start's dateTime must
                // read as the .msg clock value, unshifted by the local offset.
                Assert.True(new CCalendar().CreateAppointment(User, token, calendar, (MapiCalendar)msg.ToMapiMessageItem(), 5, ref err), err);
                appointment = Suite.List("users/" + User + "/calendars/" + calendar + "/events").Single();
                Assert.Equal(new DateTime(2024, 5, 6, 14, 0, 0), (DateTime)appointment["start"]["dateTime"]);
            });
            Assert.Equal("Utc", (string)appointment["start"]["timeZone"]);
            Assert.Equal("Review", (string)appointment["subject"]);
            // Outside the zone, start and end read as UTC are one hour apart.
            Assert.Equal(new DateTime(2024, 5, 6, 14, 0, 0, DateTimeKind.Utc), ((DateTime)appointment["start"]["dateTime"]).ToUniversalTime());
            Assert.Equal(new DateTime(2024, 5, 6, 15, 0, 0, DateTimeKind.Utc), ((DateTime)appointment["end"]["dateTime"]).ToUniversalTime());
            Assert.Equal("Room 1", (string)appointment["locations"][0]["displayName"]);
            Assert.Equal("AlexW@contoso.onmicrosoft.com", (string)appointment["attendees"].Single()["emailAddress"]["address"]);
            JToken attachment = Suite.List("users/" + User + "/calendars/" + calendar + "/events/" + appointment["id"] + "/attachments").Single();
            Assert.Equal("agenda.txt", (string)attachment["name"]);
        }

        [Fact]
        public void TodoListAndTask()
        {
            string token = Suite.Token();
            string todo = Unique("Todo");
            var path = new List<string> { "Tasks", todo };
            string dest = "", err = "";
            // Like calendars, the To Do list is created once and found again by the same path.
            string list = new CTask().GetListFolderId(path, token, User, ref dest, ref err);
            Assert.False(string.IsNullOrEmpty(list), err);
            Assert.Equal(list, new CTask().GetListFolderId(path, token, User, ref dest, ref err));

            string file = MsgFiles.Task(Suite.NewFolder(), "Plan");
            // To Do's checklist: one item checked, one not (it has no completion date).
            MsgFiles.AddNamed(file, MsgFiles.PublicStrings, "IOpenTypedFacet.Com_Microsoft_Todo_Subtasks",
                "{\"value\":[{\"Subject\":\"Book\",\"IsCompleted\":true,\"CompletedDateTime\":\"2024-06-02T08:00:00Z\"},{\"Subject\":\"Pay\",\"IsCompleted\":false}]}");
            var mapiTask = (MapiTask)MapiMessage.FromFile(file).ToMapiMessageItem();
            // StartDate is set after reading, with Local kind, to exercise the local-to-UTC
            // conversion.
            mapiTask.StartDate = new DateTime(2024, 6, 1, 9, 0, 0, DateTimeKind.Local);
            Assert.True(new CTask().CreateTask(User, token, list, mapiTask, 5, ref err), err);

            JToken task = Suite.List("users/" + User + "/todo/lists/" + list + "/tasks").Single();
            Assert.Equal("Plan", (string)task["title"]);
            // Status and importance are mapped from the task's own values into Graph's enum
            // strings.
            Assert.Equal("inProgress", (string)task["status"]);
            Assert.Equal("high", (string)task["importance"]);
            // Only the date of the due time is compared, so its time and zone are not checked.
            Assert.Equal(new DateTime(2024, 6, 10), ((DateTime)task["dueDateTime"]["dateTime"]).Date);
            // A date held as local time goes as UTC, under a zone name Graph knows.
            Assert.Equal("UTC", (string)task["startDateTime"]["timeZone"]);
            Assert.Equal(new DateTime(2024, 6, 1, 9, 0, 0, DateTimeKind.Local).ToUniversalTime(), ((DateTime)task["startDateTime"]["dateTime"]).ToUniversalTime());
            Assert.Equal(new[] { "Book", "Pay" }, task["checklistItems"].Select(i => (string)i["displayName"]));
            JToken checkedDate = task["checklistItems"][0]["checkedDateTime"];
            // checkedDateTime must be a JSON date, not a string. The second, unchecked item is not
            // asserted.
            Assert.Equal(JTokenType.Date, checkedDate.Type);
            Assert.Equal(new DateTime(2024, 6, 2, 8, 0, 0, DateTimeKind.Utc), ((DateTime)checkedDate).ToUniversalTime());
            JToken attachment = Suite.List("users/" + User + "/todo/lists/" + list + "/tasks/" + task["id"] + "/attachments").Single();
            Assert.Equal("notes.txt", (string)attachment["name"]);
        }

        [Fact]
        public void UnknownUserAndExpiredTokenComeBackAsErrorTexts()
        {
            string token = Suite.Token();
            string dest = "", err = "";
            // The root "Tasks" list is resolved with a valid token first, so the failures below
            // come from the user and the token, not the list.
            string list = new CTask().GetListFolderId(new List<string> { "Tasks" }, token, User, ref dest, ref err);
            MapiTask task = (MapiTask)MapiMessage.FromFile(MsgFiles.Task(Suite.NewFolder(), "Fault")).ToMapiMessageItem();

            // An unknown user makes the post fail, and err carries Graph's error code text.
            Assert.False(new CTask().CreateTask("nobody@contoso.onmicrosoft.com", token, list, task, 5, ref err));
            Assert.Contains("Request_ResourceNotFound", err);
            // The failed post was made three times.
            Assert.Contains("Error Occur While Creating Task Retrying: 2:", System.IO.File.ReadAllText(CGraphLogger.GetInstance().GetMigrationLogFilePath()));
            Assert.False(new CTask().CreateTask(User, Suite.ExpiredToken, list, task, 5, ref err));
            Assert.Contains("InvalidAuthenticationToken", err);
            // With an expired token, GetMailFolderId returns null or empty instead of throwing.
            Assert.True(string.IsNullOrEmpty(new CEmail().GetMailFolderId(new List<string> { "Inbox", "Any" }, Suite.ExpiredToken, User, ref dest, ref err)));
        }
    }
}
