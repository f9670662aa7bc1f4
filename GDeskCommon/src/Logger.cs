/*
 * Ships locally stored log rows to a remote endpoint from a background thread. RunUploadWork
 * starts a loop that creates the SQLite log tables if needed. Then, every five minutes, it probes
 * the server with a HEAD request, reads the oldest rows of app_log and webview_log, wraps them
 * with device details into one JSON body and posts it. The same rows are deleted only after a 200
 * answer, using row counts that buildingData leaves in shared static fields, so buildingData and
 * ClearDBLog must run in that order within one round. Failures are logged or swallowed, and the
 * loop tries again next round.
 */
using DotNet.Utilities;
using log4net;
using Maticsoft.DBUtility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace G.DeskCommon
{
    public static class Logger
    {
        /// <summary>
        /// Logger for application messages, named App.Logging in the log4net configuration; this
        /// class also uses it to report its own upload failures.
        /// </summary>
        public static ILog Current;

        /// <summary>
        /// Logger for messages from the embedded web view, named Webview.Logging.
        /// </summary>
        public static ILog Webview;

        private static string _userAgent;

        /// <summary>
        /// Target of both the HEAD probe and the POST; the upload thread replaces this default with
        /// the uploadLogUrl app setting when that setting exists.
        /// </summary>
        private static string _uploadLogUrl;

        /// <summary>
        /// Rows of each table in the last body buildingData built; ClearDBLog deletes just these.
        /// </summary>
        private static int _appLogCount;

        /// <summary>
        /// Webview counterpart of _appLogCount, set by buildingData and read by ClearDBLog.
        /// </summary>
        private static int _webviewLogCount;

        static Logger()
        {
            Logger.Current = LogManager.GetLogger("App.Logging");
            Logger.Webview = LogManager.GetLogger("Webview.Logging");
            Logger._userAgent = "UserAgent: Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) SelvobexWindows/39.0.2171.65 Safari/537.36";
            Logger._uploadLogUrl = "http://log.example/api/log";
        }

        /// <summary>
        /// Starts the upload loop on a new thread and returns at once; the thread marks itself as
        /// background so it does not keep the process alive, and otherwise it never exits.
        /// </summary>
        public static void RunUploadWork()
        {
            Thread thread = new Thread(() => {
                Thread.CurrentThread.IsBackground = true;
                // The tables must exist before the first query in buildingData, so this runs once
                // before the loop.
                Logger.InitLogDB();
                if (ConfigurationManager.AppSettings["uploadLogUrl"] != null)
                {
                    Logger._uploadLogUrl = ConfigurationManager.AppSettings["uploadLogUrl"];
                }
                while (true)
                {
                    if (Logger.ConnectServer())
                    {
                        string postData = string.Empty;
                        // Nothing is sent when both tables are empty (postData stays empty). Rows are
                        // deleted only after the server answered 200, so a failed round resends
                        // the same rows.
                        if (Logger.buildingData(ref postData) && !string.IsNullOrEmpty(postData) && Logger.UploadLogs(postData))
                        {
                            Logger.ClearDBLog();
                        }
                    }
                    // Waits 300000 ms, five minutes, between rounds, including after a failed
                    // probe, a failed build or a failed upload.
                    Thread.Sleep(300000);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Probes the upload URL with a HEAD request and five-second timeouts. Only a status code
        /// of 0 or an exception counts as unreachable; any other status, even 404 or 500, returns
        /// true.
        /// </summary>
        private static bool ConnectServer()
        {
            HttpHelper httpHelper = new HttpHelper();
            try
            {
                HttpResult result = httpHelper.GetHtml(new HttpItem()
                {
                    Method = "head",
                    URL = Logger._uploadLogUrl,
                    Timeout = 5000,
                    ReadWriteTimeout = 5000,
                    UserAgent = Logger._userAgent,
                    Encoding = Encoding.UTF8
                });
                if (result.StatusCode == 0)
                {
                    Logger.Current.Debug(string.Concat("UPDATE LOG: ConnectServer Failed! StatusCode:", result.StatusCode, Logger._uploadLogUrl));
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                Logger.Current.Debug(string.Concat("UPDATE LOG: ConnectServer Failed!", exception.Message, exception.StackTrace));
            }
            return false;
        }

        /// <summary>
        /// Fills postData with the JSON body for one upload and sets both count fields. When both
        /// tables are empty it returns true with postData untouched, and it returns false only when
        /// a query or a device lookup throws.
        /// </summary>
        private static bool buildingData(ref string postData)
        {
            try
            {
                // Oldest first, at most 200 per table, so one request carries up to 400 entries.
                // ClearDBLog must use the same order, and the counts kept here as its limits.
                DataSet appLogs = DbHelperSQLite.Query("select * from app_log order by date asc, rowid asc limit 200");
                DataSet webviewLogs = DbHelperSQLite.Query("select * from webview_log order by date asc, rowid asc limit 200");
                Logger._appLogCount = appLogs.Tables[0].Rows.Count;
                Logger._webviewLogCount = webviewLogs.Tables[0].Rows.Count;
                if (appLogs.Tables[0].Rows.Count != 0 || webviewLogs.Tables[0].Rows.Count != 0)
                {
                    // Device details are gathered only when there is something to send.
                    UploadDeviceInfoModel uploadDeviceInfoModel = new UploadDeviceInfoModel()
                    {
                        hardware = OSDevice.GetComputerModel(),
                        deviceId = OSDevice.GetNetCardMAC(),
                        deviceType = OSDevice.GetComputerType()
                    };
                    string os = string.Empty;
                    string version = string.Empty;
                    OSDevice.GetOperatingSystem(ref os, ref version);
                    uploadDeviceInfoModel.os = os;
                    uploadDeviceInfoModel.platformVersion = version;
                    uploadDeviceInfoModel.platform = "Windows";
                    if (uploadDeviceInfoModel.os.IndexOf("windows", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        uploadDeviceInfoModel.platform = "Windows";
                    }
                    if (ConfigurationManager.AppSettings["version"] != null)
                    {
                        // appShell stays null when the version setting is absent, and it is then
                        // serialized as null.
                        uploadDeviceInfoModel.appShell = ConfigurationManager.AppSettings["version"];
                    }
                    SetupModel setupModel = new SetupXml().Read();
                    uploadDeviceInfoModel.mPosWebVersion = setupModel.IsPosSetup;
                    uploadDeviceInfoModel.mOfficeWebVersion = setupModel.IsOfficeStup;
                    List<UploadLogs> uploadLogs = new List<UploadLogs>();
                    for (int i = 0; i < appLogs.Tables[0].Rows.Count; i++)
                    {
                        string message = appLogs.Tables[0].Rows[i]["message"].ToString();
                        // Messages are cut to their first 2048 characters, so a 5000-character
                        // message is sent as its first 2048.
                        if (message.Length > 2048)
                        {
                            message = message.Substring(0, 2048);
                        }
                        // Each app row becomes one content string. For example, message boom from
                        // method Run with username X gives
                        // "message:boom,appdomain:…,location:…,method:Run,pc-name:X". The username
                        // column is labelled pc-name, and file, line, thread and stacktracedetail
                        // are not sent.
                        uploadLogs.Add(new UploadLogs()
                        {
                            date = appLogs.Tables[0].Rows[i]["date"].ToString(),
                            level = appLogs.Tables[0].Rows[i]["level"].ToString(),
                            type = "app",
                            content = string.Format("message:{4},appdomain:{0},location:{1},method:{2},pc-name:{3}", appLogs.Tables[0].Rows[i]["appdomain"].ToString(), appLogs.Tables[0].Rows[i]["location"].ToString(), appLogs.Tables[0].Rows[i]["method"].ToString(), appLogs.Tables[0].Rows[i]["username"].ToString(), message)
                        });
                    }
                    for (int j = 0; j < webviewLogs.Tables[0].Rows.Count; j++)
                    {
                        string message = webviewLogs.Tables[0].Rows[j]["message"].ToString();
                        if (message.Length > 2048)
                        {
                            message = message.Substring(0, 2048);
                        }
                        // Webview rows send only their message as content, tagged type web; app
                        // entries come first in the array.
                        uploadLogs.Add(new UploadLogs()
                        {
                            date = webviewLogs.Tables[0].Rows[j]["date"].ToString(),
                            level = webviewLogs.Tables[0].Rows[j]["level"].ToString(),
                            type = "web",
                            content = message
                        });
                    }
                    UploadLogModel uploadLogModel = new UploadLogModel()
                    {
                        deviceInfo = uploadDeviceInfoModel,
                        logs = uploadLogs.ToArray()
                    };
                    // Property names are serialized as written, e.g.
                    // {"deviceInfo":{…},"logs":[{"date":…,"type":"app",…}]}.
                    postData = JsonConvert.SerializeObject(uploadLogModel);
                    Console.WriteLine(postData.Length);
                }
                return true;
            }
            catch (Exception exception)
            {
                Logger.Current.Debug(string.Concat("UPDATE LOG: buildingData Failed!", exception.Message, exception.StackTrace));
            }
            return false;
        }

        /// <summary>
        /// Posts the JSON as UTF-8 bytes with an octet-stream content type and the network card MAC
        /// in a device-id header. Only 200 OK returns true. Any other status or exception is logged
        /// at Error level and returns false, which leaves the rows in place for the next round.
        /// </summary>
        private static bool UploadLogs(string data)
        {
            HttpHelper httpHelper = new HttpHelper();
            try
            {
                WebHeaderCollection webHeaderCollection = new WebHeaderCollection();
                webHeaderCollection.Add("brivirio-device-id", OSDevice.GetNetCardMAC());
                HttpResult result = httpHelper.GetHtml(new HttpItem()
                {
                    Header = webHeaderCollection,
                    Method = "post",
                    URL = Logger._uploadLogUrl,
                    Timeout = 5000,
                    ReadWriteTimeout = 5000,
                    UserAgent = Logger._userAgent,
                    Encoding = Encoding.UTF8,
                    PostDataType = PostDataType.Byte,
                    PostEncoding = Encoding.UTF8,
                    PostdataByte = Encoding.UTF8.GetBytes(data),
                    Expect100Continue = false,
                    ContentType = "application/octet-stream"
                });
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                Logger.Current.Error(string.Concat("[UPDATE LOG] UploadLogs Failed! statusCode:", result.StatusCode, "    url:", Logger._uploadLogUrl));
            }
            catch (Exception exception)
            {
                Logger.Current.Error(string.Concat("[UPDATE LOG] UploadLogs Failed!", exception.Message, exception.StackTrace));
            }
            return false;
        }

        /// <summary>
        /// Deletes the rows buildingData sent, by its ordering and counts, so rows that share a date
        /// with them or came in since stay; then runs VACUUM to shrink the file. Errors are
        /// swallowed so the loop keeps running. Rows that stay behind are sent again.
        /// </summary>
        private static void ClearDBLog()
        {
            try
            {
                // LIMIT with the stored count picks the same oldest rows that buildingData read
                // under the same ORDER BY; with a count of 0 nothing is deleted from that table.
                DbHelperSQLite.ExecuteSql("DELETE FROM app_log WHERE rowid IN (SELECT rowid FROM app_log ORDER BY date ASC, rowid ASC LIMIT @count)", new SQLiteParameter("@count", Logger._appLogCount));
                DbHelperSQLite.ExecuteSql("DELETE FROM webview_log WHERE rowid IN (SELECT rowid FROM webview_log ORDER BY date ASC, rowid ASC LIMIT @count)", new SQLiteParameter("@count", Logger._webviewLogCount));
                DbHelperSQLite.ExecuteSql("VACUUM");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the database file in the current working directory when it is absent. It then
        /// creates each table only if sqlite_master lists no table of that name, so repeated calls
        /// keep existing rows. Any error is swallowed, and the loop then runs against whatever
        /// exists.
        /// </summary>
        private static void InitLogDB()
        {
            try
            {
                string dbFile = "brivirio.db";
                if (!File.Exists(dbFile))
                {
                    SQLiteConnection.CreateFile(dbFile);
                }
                DataSet appTable = DbHelperSQLite.Query("select count(*) from sqlite_master where type='table' and name='app_log';");
                if (Convert.ToInt32(appTable.Tables[0].Rows[0][0]) == 0)
                {
                    // The column names here must match those buildingData reads: appdomain, date,
                    // level, location, message, method and username.
                    DbHelperSQLite.ExecuteSql("CREATE TABLE app_log (    appdomain        VARCHAR,    [date]             DATETIME,    file             VARCHAR,    location         VARCHAR,    level            VARCHAR,    line             INTEGER,    message          VARCHAR,    method           VARCHAR,    stacktracedetail VARCHAR,    thread           VARCHAR,    username         VARCHAR);");
                }
                DataSet webviewTable = DbHelperSQLite.Query("select count(*) from sqlite_master where type='table' and name='webview_log';");
                if (Convert.ToInt32(webviewTable.Tables[0].Rows[0][0]) == 0)
                {
                    // webview_log holds only the four columns the upload reads.
                    DbHelperSQLite.ExecuteSql("CREATE TABLE webview_log ( appdomain VARCHAR, level     VARCHAR, [date]      DATETIME, message   VARCHAR);");
                }
            }
            catch
            {
            }
        }
    }
}
