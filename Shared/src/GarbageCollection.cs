using System;
using System.Threading;

namespace Shared
{
    public static class GarbageCollection
    {
        private const int Interval = 60000;

        /// <summary>
        /// Runs a full collection every Interval milliseconds on a background thread.
        /// </summary>
        public static void Start()
        {
            Thread Collector = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(Interval);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            });
            Collector.IsBackground = true;
            Collector.Start();
        }
    }
}
