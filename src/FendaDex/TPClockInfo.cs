/*
 * Serializable timer record with an id and start and end times. Elapsed and remaining spans are
 * measured from DateTime.UtcNow.
 */
using System;

namespace FendaDex
{
    [Serializable]
    public class TPClockInfo
    {
        public TPClockInfo()
        {
        }

        public TPClockInfo(string id, DateTime startTime, DateTime endTime)
        {
            Id = id;
            StartTime = startTime;
            EndTime = endTime;
        }

        public string Id { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public TimeSpan ElapsedTime
        {
            get { return DateTime.UtcNow - StartTime; }
        }

        /// <summary>
        /// Negative once EndTime has passed. Because DateTime subtraction ignores Kind, both spans
        /// are only correct when the stored times are UTC.
        /// </summary>
        public TimeSpan RemainingTime
        {
            get { return EndTime - DateTime.UtcNow; }
        }
    }
}
