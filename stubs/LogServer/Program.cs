// Log server stand-in: run by hand in place of the log server; prints each posted batch.
using System;

namespace LogServer
{
    internal static class Program
    {
        /// <summary>
        /// Argument: the URL to answer at (uploadLogUrl), by default http://127.0.0.1:8808/api/log.
        /// </summary>
        private static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8808/api/log";
            LogServerHost server = new LogServerHost(url);
            server.Start();
            Console.WriteLine("Log server stand-in listening at " + url);
            foreach (PostedLog post in server.Posts.GetConsumingEnumerable())
            {
                Console.WriteLine("POST brivirio-device-id: " + post.Headers["brivirio-device-id"]);
                Console.WriteLine(post.Body);
            }
        }
    }
}
