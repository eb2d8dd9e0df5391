using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Email.Mapi;
using GraphHandler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xunit;

namespace SuiteTests
{
    /// <summary>PstO365 writes archived calendar items and tasks into a mailbox over EWS.</summary>
    public class EwsTests
    {
        const string User = Suite.Mailbox;

        /// <summary>What the EWS stand-in holds for the mailbox.</summary>
        internal static JObject Stored()
        {
            IRestResponse response = new RestClient("https://outlook.office365.com/EWS/stored/" + User).Execute(new RestRequest(Method.GET));
            Assert.True(response.IsSuccessful, response.Content);
            return JsonConvert.DeserializeObject<JObject>(response.Content, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        static string Destination(PstO365 pst, string top, string archive, bool bCalendar, out string name)
        {
            name = "";
            string err = "";
            string uri = pst.GetDesFolderUriFromSourceHierarcy(new List<string> { top, archive, "2023" }, bCalendar, ref name, ref err);
            Assert.False(string.IsNullOrEmpty(uri), err);
            return uri;
        }

        [Fact]
        public void FolderHierarchyIsCreatedOnceForCalendarsAndTasks()
        {
            var pst = new PstO365(Suite.ClientId, Suite.ClientSecret, Suite.TenantId, User);
            string archive = "Archive-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            foreach (var kind in new[] { Tuple.Create("Calendar", true, "CalendarFolder"), Tuple.Create("Tasks", false, "TasksFolder") })
            {
                string uri = Destination(pst, kind.Item1, archive, kind.Item2, out string name);
                Assert.Equal(uri, Destination(pst, kind.Item1, archive, kind.Item2, out string again));
                Assert.Equal(kind.Item1 + "\\" + archive + "\\2023", name);
                Assert.Equal(name, again);
                JToken folder = Stored()["folders"].Single(f => (string)f["path"] == name);
                Assert.Equal(uri, (string)folder["uri"]);
                Assert.Equal(kind.Item3, (string)folder["folderType"]);
                Assert.Single(Stored()["folders"], f => (string)f["path"] == kind.Item1 + "\\" + archive);
            }
        }

        [Fact]
        public void AppointmentAndTaskArriveInTheirFolders()
        {
            var pst = new PstO365(Suite.ClientId, Suite.ClientSecret, Suite.TenantId, User);
            string archive = "Archive-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string dir = Suite.NewFolder();
            string err = "";

            string calendar = Destination(pst, "Calendar", archive, true, out string calendarName);
            Assert.True(pst.MigratePstCalendarsUsingEWS(MapiMessage.FromFile(MsgFiles.Appointment(dir, archive + " review")), calendar, ref err), err);
            string tasks = Destination(pst, "Tasks", archive, false, out string tasksName);
            Assert.True(pst.MigratePstTasksUsingEWS(MapiMessage.FromFile(MsgFiles.Task(dir, archive + " plan")), tasks, ref err), err);

            JToken[] items = Stored()["items"].ToArray();
            JToken appointment = items.Single(i => (string)i["subject"] == archive + " review");
            Assert.Equal(calendarName, (string)appointment["folderPath"]);
            Assert.Equal("CalendarItem", (string)appointment["itemType"]);
            Assert.Equal("2024-05-06T14:00:00Z", (string)appointment["start"]);
            JToken task = items.Single(i => (string)i["subject"] == archive + " plan");
            Assert.Equal(tasksName, (string)task["folderPath"]);
            Assert.Equal("Task", (string)task["itemType"]);
            Assert.Equal("2024-06-10T00:00:00Z", (string)task["end"]);
        }

        [Fact]
        public void WrongSecretGivesFalseAndTheErrorText()
        {
            var pst = new PstO365(Suite.ClientId, "wrong-secret", Suite.TenantId, User);
            string dir = Suite.NewFolder();
            string name = "", err = "";
            Assert.True(string.IsNullOrEmpty(pst.GetDesFolderUriFromSourceHierarcy(new List<string> { "Calendar", "Archive", "2023" }, true, ref name, ref err)));
            Assert.False(string.IsNullOrEmpty(err));

            err = "";
            Assert.False(pst.MigratePstCalendarsUsingEWS(MapiMessage.FromFile(MsgFiles.Appointment(dir, "Denied")), "4:AAAA", ref err));
            Assert.Contains("AADSTS7000215", err);
            err = "";
            Assert.False(pst.MigratePstTasksUsingEWS(MapiMessage.FromFile(MsgFiles.Task(dir, "Denied")), "4:AAAA", ref err));
            Assert.False(string.IsNullOrEmpty(err));
        }
    }
}
