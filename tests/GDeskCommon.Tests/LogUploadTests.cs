/*
 * Runs the log upload worker end to end. Lines logged through Logger.Current and Logger.Webview go
 * into the app_log and webview_log tables of the SQLite database. Each RunUploadWork round probes
 * the server at uploadLogUrl, posts the rows, and deletes them only after a 200 answer. The tests
 * read the tables through DbHelperSQLite, while LogServerHost captures the posted body and
 * headers. The round finishes after RunUploadWork returns, so every outcome is awaited by polling.
 */
using G.DeskCommon;
using LogServer;
using Maticsoft.DBUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading;
using Xunit;

namespace GDeskCommon.Tests
{
    /// <summary>
    /// The upload worker as Program.Main starts it; each RunUploadWork call runs one round at once
    /// (the next only after 5 minutes), and brivirio.db lies in the working directory.
    /// </summary>
    public class LogUploadTests
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Static, so the setup round runs once per test run rather than once per test instance;
        /// the lock guards the check and the set.
        /// </summary>
        private static bool _started;

        public LogUploadTests()
        {
            lock (_lock)
            {
                if (!_started)
                {
                    // The first round creates the tables; nothing answers at uploadLogUrl yet.
                    RoundLogging("ConnectServer Failed");
                    _started = true;
                }
            }
        }

        [Fact]
        public void Round_PostsBothLogsWithDeviceInfo_AndDeletesThemAfter200()
        {
            // 3000 characters exceed the 2048 that the posted content keeps, so the body checks
            // below see a cut copy. The Guid keeps the row unique in the shared tables.
            string app = "app " + Guid.NewGuid() + new string('a', 3000);
            string web = "web " + Guid.NewGuid() + new string('w', 3000);
            Logger.Current.Info(app);
            Logger.Webview.Warn(web);
            Assert.Contains(app, Messages("app_log"));
            Assert.Contains(web, Messages("webview_log"));
            PostedLog post = RoundPosting(200);
            // Rows are removed only after the 200 reply arrives, so this polls instead of checking
            // once.
            WaitFor(() => !Messages("app_log").Contains(app) && !Messages("webview_log").Contains(web));

            JObject body = JObject.Parse(post.Body);
            JToken device = body["deviceInfo"];
            string os = null, version = null;
            OSDevice.GetOperatingSystem(ref os, ref version);
            SetupModel setup = new SetupXml().Read();
            Assert.Equal(OSDevice.GetNetCardMAC(), (string)device["deviceId"]);
            Assert.Equal(OSDevice.GetNetCardMAC(), post.Headers["brivirio-device-id"]);
            Assert.Equal(os, (string)device["os"]);
            Assert.Equal("Windows", (string)device["platform"]);
            Assert.Equal(ConfigurationManager.AppSettings["version"], (string)device["appShell"]);
            Assert.Equal(setup.IsPosSetup, (string)device["mPosWebVersion"]);
            Assert.Equal(setup.IsOfficeStup, (string)device["mOfficeWebVersion"]);
            // App entries wrap the cut text as message:...,appdomain:..., while web entries carry
            // the cut text alone.
            Assert.Contains(body["logs"], l => (string)l["type"] == "app" && (string)l["level"] == "INFO"
                && ((string)l["content"]).StartsWith("message:" + app.Substring(0, 2048) + ",appdomain:"));
            Assert.Contains(body["logs"], l => (string)l["type"] == "web" && (string)l["level"] == "WARN" && (string)l["content"] == web.Substring(0, 2048));
        }

        [Fact]
        public void ServerAnswers500_RowsStayForTheNextRound()
        {
            string app = "kept " + Guid.NewGuid();
            Logger.Current.Info(app);
            // Earlier rounds may already have logged failures, so the count taken before this
            // round is the baseline.
            int failures = Messages("app_log").Count(m => m.Contains("UploadLogs Failed"));
            Assert.Contains(app, RoundPosting(500).Body);
            WaitFor(() => Messages("app_log").Count(m => m.Contains("UploadLogs Failed")) > failures);
            Assert.Contains(app, Messages("app_log"));
        }

        [Fact]
        public void ServerDown_RoundStopsAtTheProbe_RowsStay()
        {
            string web = "down " + Guid.NewGuid();
            Logger.Webview.Info(web);
            RoundLogging("ConnectServer Failed");
            Assert.Contains(web, Messages("webview_log"));
        }

        /// <summary>
        /// Runs a round with the log server stand-in answering status and gives back the body it got.
        /// </summary>
        private static PostedLog RoundPosting(int status)
        {
            LogServerHost server = new LogServerHost(ConfigurationManager.AppSettings["uploadLogUrl"]) { Status = status };
            server.Start();
            try
            {
                Logger.RunUploadWork();
                // Waits up to 15 seconds for the post. The finally stops the host even if this
                // assertion fails, which frees the URL for later tests.
                Assert.True(server.Posts.TryTake(out PostedLog post, 15000));
                return post;
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// Runs a round with no server and waits for the app log line that ends it.
        /// </summary>
        private static void RoundLogging(string text)
        {
            // Before the first round, app_log may not exist yet, so the count stays 0 until
            // sqlite_master lists the table.
            Func<int> count = () => DbHelperSQLite.Query("select name from sqlite_master where name='app_log'").Tables[0].Rows.Count == 0
                ? 0 : Messages("app_log").Count(m => m.Contains(text));
            int before = count();
            Logger.RunUploadWork();
            WaitFor(() => count() > before);
        }

        private static List<string> Messages(string table)
        {
            return DbHelperSQLite.Query("select message from " + table).Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
        }

        private static void WaitFor(Func<bool> done)
        {
            // Polls up to 150 times at 100 ms, about 15 seconds, then asserts once more so that a
            // timeout fails the test.
            for (int i = 0; i < 150 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(done());
        }
    }
}
