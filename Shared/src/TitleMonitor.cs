/*
 * Rewrites the console title every second on a background thread with the module name, the time
 * since Initialize and the working set. Initialize must run before Start, or the thread finds
 * Uptime null.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Shared
{
    /// <summary>
    /// Keeps the console title showing the module, its uptime and the memory in use.
    /// </summary>
    public static class TitleMonitor
    {
        private static string Module;
        private static Stopwatch Uptime;

        public static void Initialize(string Module)
        {
            TitleMonitor.Module = Module;
            Uptime = Stopwatch.StartNew();
        }
        public static void Start()
        {
            Thread Monitor = new Thread(() =>
            {
                while (true)
                {
                    // With this format, 1 day 2 h 3 min 4 s shows as 1.02:03:04, and a working set
                    // of 2,097,152 bytes shows as 2048 KB.
                    Console.Title = String.Format("{0} - Uptime: {1:d\\.hh\\:mm\\:ss} - Memory: {2} KB",
                        Module, Uptime.Elapsed, Environment.WorkingSet / 1024);
                    Thread.Sleep(1000);
                }
            });
            Monitor.IsBackground = true;
            Monitor.Start();
        }
    }
}
