using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xunit;

// The tests share the stand-in server and the programs' static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuiteTests
{
    /// <summary>
    /// The sample tenant of the stand-in server (stubs/GraphServer/tenant.json), and running the
    /// suite's programs under Mono.
    /// </summary>
    static class Suite
    {
        public static readonly string Root = FindRoot();
        public static readonly JObject Tenant = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "GraphServer", "tenant.json")));
        public static string TenantId => (string)Tenant["tenantId"];
        public static string ClientId => (string)Tenant["clientId"];
        public static string ClientSecret => (string)Tenant["clientSecret"];
        public static string ExpiredToken => (string)Tenant["expiredToken"];
        public const string Mailbox = "AdeleV@contoso.onmicrosoft.com";
        public const string NoMailbox = "PradeepG@contoso.onmicrosoft.com";
        public const string Guest = "patti_fabrikam.com#EXT#@contoso.onmicrosoft.com";

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "MsgToO365Suite.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "suitetests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs the action with the process's local time zone set to zone (TZ), then restores it.</summary>
        public static void InZone(string zone, Action action)
        {
            string before = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", before);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>Runs a program of the suite under Mono and returns its exit code.</summary>
        public static int Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo("mono", "\"" + program + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(program)
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(300000), program + " did not end");
                return process.ExitCode;
            }
        }

        /// <summary>A Graph token from the sign-in stand-in, as CGraphToken asks for it.</summary>
        public static string Token()
        {
            var credentials = new GraphHandler.Credentials { TenantId = TenantId, ClientId = ClientId, ClientSecret = ClientSecret };
            string err = "";
            Assert.True(new GraphHandler.CGraphToken().GenrateGraphToken(credentials, ref err), err);
            return credentials.AcessToken;
        }

        /// <summary>Every item of a Graph collection on the stand-in, following its next links.</summary>
        public static JArray List(string path)
        {
            var all = new JArray();
            string url = "https://graph.microsoft.com/v1.0/" + path;
            string token = Token();
            while (url != null)
            {
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Bearer " + token);
                IRestResponse response = new RestClient(url).Execute(request);
                Assert.True(response.IsSuccessful, response.Content);
                JObject page = JObject.Parse(response.Content);
                foreach (var item in page["value"])
                {
                    all.Add(item);
                }
                url = (string)page["@odata.nextLink"];
            }
            return all;
        }
    }
}
