/*
 * Starts the built GDeskCore.exe under mono once for each command-line form. Each run must still
 * be going after three seconds and must have created its cache folder under cachedb. The program's
 * output folder is found by climbing from this test's bin folder and reusing its configuration and
 * framework folder names. Each cache folder is deleted first, so finding it proves this run
 * created it. A process still alive is killed in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace GDeskCore.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The README's start, from 002's own output folder, once per terminal argument.
        /// </summary>
        [Fact]
        public void Start_EveryTerminalArgument_OpensAWindowThatStaysUp_PosWithItsAuxService()
        {
            var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            var folder = Path.GetFullPath(Path.Combine(bin.FullName, "../../../../../GDeskCore/bin", bin.Parent.Name, bin.Name));
            // caches[i] pairs with arguments[i]. Both startup URLs that are not http URLs, and no
            // argument at all, lead to Test/Test.
            var caches = new[] { "localhost_8080/Pos", "localhost_8080/Office", "localhost_8080/Clerk", "127.0.0.1_9/Test", "Test/Test", "Test/Test" };
            var arguments = new[] { "--app=mpos", "--app=moffice", "--app=mclerk", "--startup-url=http://127.0.0.1:9/shop.html", "--startup-url=shop.html", "" };
            for (int i = 0; i < arguments.Length; i++)
            {
                var args = arguments[i];
                var cache = Path.Combine(folder, "cachedb", caches[i]);
                if (Directory.Exists(cache))
                {
                    Directory.Delete(cache, true);
                }
                var info = new ProcessStartInfo("mono", "GDeskCore.exe " + args) { WorkingDirectory = folder, UseShellExecute = false };
                // Makes Mono's file lookups tolerant of letter case and backslashes in paths.
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (var start = Process.Start(info))
                {
                    try
                    {
                        Thread.Sleep(3000);
                        Assert.False(start.HasExited, args);
                        Assert.True(Directory.Exists(cache), cache);
                        if (args == "--app=mpos")
                        {
                            // For mpos the auxiliary service must be listening on port 8899. A 404
                            // for the root shows that it answered.
                            var answer = Assert.Throws<WebException>(() => new WebClient().DownloadString("http://127.0.0.1:8899/"));
                            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)answer.Response).StatusCode);
                        }
                    }
                    finally
                    {
                        if (!start.HasExited)
                        {
                            start.Kill();
                            start.WaitForExit();
                        }
                    }
                }
            }
        }
    }
}
