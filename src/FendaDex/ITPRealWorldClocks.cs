/*
 * Named clocks, set by start and end times or a seconds offset, then read or removed.
 */
using System;

namespace FendaDex
{
    public interface ITPRealWorldClocks
    {
        TPClockInfo SetClock(string id, DateTime startTime, DateTime endTime);

        TPClockInfo SetClock(string id, double offsetInSeconds);

        TPClockInfo GetClock(string id);

        void RemoveClock(string id);
    }
}
