using System;
using System.Diagnostics;

namespace EVDEVAN.Core
{
    public static class Constants
    {
        /// <summary>
        /// Converts DateTime/TimeSpan ticks (100 ns) into Stopwatch ticks at the Stopwatch's frequency.
        /// </summary>
        public static double ConvertDateTimeTicksToStopwatchTicks(long dateTimeTicks)
        {
            return dateTimeTicks * ((double)Stopwatch.Frequency / TimeSpan.TicksPerSecond);
        }
    }
}
