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
    /// <summary>
    /// Holds the app and browser loggers and runs the background loop that sends stored log entries
    /// to the log server and deletes them once delivered.
    /// </summary>
    public static class Logger
    {
        public static ILog Current;

        public static ILog Webview;

        private static string _userAgent;

        /// <summary>
        /// Default target; RunUploadWork replaces it with the "uploadLogUrl" app setting when that
        /// is present.
        /// </summary>
        private static string _uploadLogUrl;

        /// <summary>
        /// Rows of each table in the last body buildingData built; ClearDBLog deletes just these.
        /// </summary>
        private static int _appLogCount;

        private static int _webviewLogCount;

        static Logger()
        {
            Logger.Current = LogManager.GetLogger("App.Logging");
            Logger.Webview = LogManager.GetLogger("Webview.Logging");
            Logger._userAgent = "UserAgent: Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) SelvobexWindows/39.0.2171.65 Safari/537.36";
            Logger._uploadLogUrl = "http://log.example/api/log";
        }

        /// <summary>
        /// Each call starts another never-ending loop, so call it once. The thread is a background
        /// thread, so it does not keep the process alive at exit.
        /// </summary>
        public static void RunUploadWork()
        {
            Thread thread = new Thread(() => {
                Thread.CurrentThread.IsBackground = true;
                // The tables must exist before the first query in buildingData runs.
                Logger.InitLogDB();
                if (ConfigurationManager.AppSettings["uploadLogUrl"] != null)
                {
                    Logger._uploadLogUrl = ConfigurationManager.AppSettings["uploadLogUrl"].ToString();
                }
                while (true)
                {
                    if (Logger.ConnectServer())
                    {
                        string str = string.Empty;
                        // Nothing is sent when both tables are empty (str stays empty). Rows are
                        // deleted only after the server answered 200, so a failed round resends
                        // the same rows.
                        if (Logger.buildingData(ref str) && !string.IsNullOrEmpty(str) && Logger.UploadLogs(str))
                        {
                            Logger.ClearDBLog();
                        }
                    }
                    // 300000 ms = 5 minutes between rounds, whatever the outcome.
                    Thread.Sleep(300000);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// HEAD probe so that no body is built or sent while the server is unreachable.
        /// </summary>
        private static bool ConnectServer()
        {
            HttpHelper httpHelper = new DotNet.Utilities.HttpHelper();
            bool flag;
            try
            {
                DotNet.Utilities.HttpResult html = httpHelper.GetHtml(new DotNet.Utilities.HttpItem()
                {
                    Method = "head",
                    URL = Logger._uploadLogUrl,
                    Timeout = 5000,
                    ReadWriteTimeout = 5000,
                    UserAgent = Logger._userAgent,
                    Encoding = Encoding.UTF8
                });
                // Only status 0 counts as no answer; any other status, error codes included, lets
                // the upload go ahead.
                if (html.StatusCode == 0)
                {
                    Logger.Current.Debug(string.Concat("UPDATE LOG: ConnectServer Failed! StatusCode:", html.StatusCode, Logger._uploadLogUrl));
                    flag = false;
                    return flag;
                }
                return true;
            }
            catch (Exception exception)
            {
                Logger.Current.Debug(string.Concat("UPDATE LOG: ConnectServer Failed!", exception.Message, exception.StackTrace));
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Returns true with postData unchanged when there are no rows, and false with postData
        /// unchanged on any error.
        /// </summary>
        private static bool buildingData(ref string postData)
        {
            bool flag;
            try
            {
                // Oldest first, at most 200 per table, so one request carries up to 400 entries.
                // ClearDBLog must use the same order, and the counts kept here as its limits.
                DataSet dataSet = DbHelperSQLite.Query("select * from app_log order by date asc, rowid asc limit 200");
                DataSet dataSet1 = DbHelperSQLite.Query("select * from webview_log order by date asc, rowid asc limit 200");
                Logger._appLogCount = dataSet.Tables[0].Rows.Count;
                Logger._webviewLogCount = dataSet1.Tables[0].Rows.Count;
                if (dataSet.Tables[0].Rows.Count != 0 || dataSet1.Tables[0].Rows.Count != 0)
                {
                    UploadDeviceInfoModel uploadDeviceInfoModel = new UploadDeviceInfoModel()
                    {
                        hardware = OSDevice.GetComputerModel(),
                        deviceId = OSDevice.GetNetCardMAC(),
                        deviceType = OSDevice.GetComputerType()
                    };
                    string str = string.Empty;
                    string str1 = string.Empty;
                    OSDevice.GetOperatingSystem(ref str, ref str1);
                    uploadDeviceInfoModel.os = str;
                    uploadDeviceInfoModel.platformVersion = str1;
                    uploadDeviceInfoModel.platform = "Windows";
                    if (uploadDeviceInfoModel.os.IndexOf("windows", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        uploadDeviceInfoModel.platform = "Windows";
                    }
                    if (ConfigurationManager.AppSettings["version"] != null)
                    {
                        uploadDeviceInfoModel.appShell = ConfigurationManager.AppSettings["version"].ToString();
                    }
                    SetupModel setupModel = (new SetupXml()).Read();
                    uploadDeviceInfoModel.mPosWebVersion = setupModel.IsPosSetup;
                    uploadDeviceInfoModel.mOfficeWebVersion = setupModel.IsOfficeStup;
                    List<UploadLogs> uploadLogs = new List<UploadLogs>();
                    for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                    {
                        string str2 = dataSet.Tables[0].Rows[i]["message"].ToString();
                        // Messages are cut to 2048 characters to bound the request size.
                        if (str2.Length > 2048)
                        {
                            str2 = str2.Substring(0, 2048);
                        }
                        List<UploadLogs> uploadLogs1 = uploadLogs;
                        UploadLogs uploadLog = new UploadLogs()
                        {
                            date = dataSet.Tables[0].Rows[i]["date"].ToString(),
                            level = dataSet.Tables[0].Rows[i]["level"].ToString(),
                            type = "app",
                            content = string.Format("message:{4},appdomain:{0},location:{1},method:{2},pc-name:{3}", new object[] { dataSet.Tables[0].Rows[i]["appdomain"].ToString(), dataSet.Tables[0].Rows[i]["location"].ToString(), dataSet.Tables[0].Rows[i]["method"].ToString(), dataSet.Tables[0].Rows[i]["username"].ToString(), str2 })
                        };
                        uploadLogs1.Add(uploadLog);
                    }
                    for (int j = 0; j < dataSet1.Tables[0].Rows.Count; j++)
                    {
                        string str3 = dataSet1.Tables[0].Rows[j]["message"].ToString();
                        if (str3.Length > 2048)
                        {
                            str3 = str3.Substring(0, 2048);
                        }
                        uploadLogs.Add(new UploadLogs()
                        {
                            date = dataSet1.Tables[0].Rows[j]["date"].ToString(),
                            level = dataSet1.Tables[0].Rows[j]["level"].ToString(),
                            type = "web",
                            content = str3
                        });
                    }
                    UploadLogModel uploadLogModel = new UploadLogModel()
                    {
                        deviceInfo = uploadDeviceInfoModel,
                        logs = uploadLogs.ToArray()
                    };
                    // Property names serialize unchanged, so renaming a model property changes the
                    // JSON keys the server receives.
                    postData = JsonConvert.SerializeObject(uploadLogModel);
                    Console.WriteLine(postData.Length);
                }
                return true;
            }
            catch (Exception exception)
            {
                Logger.Current.Debug(string.Concat("UPDATE LOG: buildingData Failed!", exception.Message, exception.StackTrace));
                flag = false;
            }
            return flag;
        }

        private static bool UploadLogs(string data)
        {
            HttpHelper httpHelper = new DotNet.Utilities.HttpHelper();
            bool flag;
            try
            {
                WebHeaderCollection webHeaderCollection = new WebHeaderCollection();
                // The same value as deviceInfo.deviceId in the body.
                webHeaderCollection.Add("brivirio-device-id", OSDevice.GetNetCardMAC());
                DotNet.Utilities.HttpResult statusCode = httpHelper.GetHtml(new DotNet.Utilities.HttpItem()
                {
                    Header = webHeaderCollection,
                    Method = "post",
                    URL = Logger._uploadLogUrl,
                    Timeout = 5000,
                    ReadWriteTimeout = 5000,
                    UserAgent = Logger._userAgent,
                    Encoding = Encoding.UTF8,
                    PostDataType = DotNet.Utilities.PostDataType.Byte,
                    PostEncoding = Encoding.UTF8,
                    PostdataByte = Encoding.UTF8.GetBytes(data),
                    Expect100Continue = false,
                    ContentType = "application/octet-stream"
                });
                // Only 200 counts as delivered. Any other status keeps the rows for the next
                // round.
                if (statusCode.StatusCode == HttpStatusCode.OK)
                {
                    flag = true;
                }
                else
                {
                    Logger.Current.Error(string.Concat(new object[] { "[UPDATE LOG] UploadLogs Failed! statusCode:", statusCode.StatusCode, "    url:", Logger._uploadLogUrl }));
                    flag = false;
                }
            }
            catch (Exception exception)
            {
                Logger.Current.Error(string.Concat("[UPDATE LOG] UploadLogs Failed!", exception.Message, exception.StackTrace));
                flag = false;
            }
            return flag;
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
                DbHelperSQLite.ExecuteSql("DELETE FROM app_log WHERE rowid IN (SELECT rowid FROM app_log ORDER BY date ASC, rowid ASC LIMIT @count)", new SQLiteParameter("@count", Logger._appLogCount));
                DbHelperSQLite.ExecuteSql("DELETE FROM webview_log WHERE rowid IN (SELECT rowid FROM webview_log ORDER BY date ASC, rowid ASC LIMIT @count)", new SQLiteParameter("@count", Logger._webviewLogCount));
                DbHelperSQLite.ExecuteSql("VACUUM");
            }
            catch
            {
            }
        }

        /// <summary>
        /// The database file is a relative path, so it lives in the current working directory. Each
        /// table is created only when sqlite_master does not list it. Errors are swallowed.
        /// </summary>
        private static void InitLogDB()
        {
            try
            {
                string str = "brivirio.db";
                if (!File.Exists(str))
                {
                    SQLiteConnection.CreateFile(str);
                }
                {
                    DataSet dataSet = DbHelperSQLite.Query("select count(*) from sqlite_master where type='table' and name='app_log';");
                    if (Convert.ToInt32(dataSet.Tables[0].Rows[0][0]) == 0)
                    {
                        // buildingData reads date, level, message, appdomain, location, method and
                        // username from this table.
                        DbHelperSQLite.ExecuteSql("CREATE TABLE app_log (    appdomain        VARCHAR,    [date]             DATETIME,    file             VARCHAR,    location         VARCHAR,    level            VARCHAR,    line             INTEGER,    message          VARCHAR,    method           VARCHAR,    stacktracedetail VARCHAR,    thread           VARCHAR,    username         VARCHAR);");
                    }
                    DataSet nums = DbHelperSQLite.Query("select count(*) from sqlite_master where type='table' and name='webview_log';");
                    if (Convert.ToInt32(nums.Tables[0].Rows[0][0]) == 0)
                    {
                        DbHelperSQLite.ExecuteSql("CREATE TABLE webview_log ( appdomain VARCHAR, level     VARCHAR, [date]      DATETIME, message   VARCHAR);");
                    }
                }
            }
            catch
            {
            }
        }
    }
}
