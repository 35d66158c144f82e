// Stand-in for the controller runtime's Eclr.Environment: its microsecond tick counter.
using System;
using System.Diagnostics;

namespace Eclr
{
    public static class Environment
    {
        /// <summary>
        /// Microseconds from a fixed point, wrapping at 2^32.
        /// </summary>
        public static uint GetMicroTickCount()
        {
            return (uint)(Stopwatch.GetElapsedTime(0).Ticks / 10);
        }
    }
}
