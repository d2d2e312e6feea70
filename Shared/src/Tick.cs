using System;

namespace Shared
{
    public static class Tick
    {
        /// <summary>
        /// The system's millisecond tick.
        /// </summary>
        public static int GetTickCount()
        {
            return Environment.TickCount;
        }
        /// <summary>
        /// The wall-clock time of a tick, in milliseconds since 1970 UTC.
        /// </summary>
        public static long ToClientTime(uint Tick)
        {
            uint Elapsed = (uint)GetTickCount() - Tick;
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - Elapsed;
        }
    }
}
