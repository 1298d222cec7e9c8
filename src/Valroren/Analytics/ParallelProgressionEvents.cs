/*
 * Analytics event named "event_started" that carries an event id and the event's duration in hours
 * as its parameters.
 */
using FendaDex;
using UnityEngine;

namespace Valroren.Analytics
{
    public class ParallelProgressionStartEvent : TPAnalyticsEvent
    {
        public ParallelProgressionStartEvent(string eventId, double eventDurationInHours) : base(10)
        {
            AddParameter("event_id", eventId);
            AddParameter("event_duration_hours", eventDurationInHours);
        }

        protected override string EventName
        {
            get
            {
                return "event_started";
            }
        }
    }
}
