/*
 * Unity asset describing a special event: its id, priority, start and end times as UTC strings,
 * rewards and a minimum stage. The dates are parsed on every call using DATE_FORMAT_STRING.
 * Availability combines the stage check with a test that the current UTC time falls inside the
 * window.
 */
using System.Collections.Generic;
using System.Globalization;
using FendaDex;
using UnityEngine;
using UnityEngine.Serialization;
using Match3;


namespace Valroren.SpecialEvents
{
    [CreateAssetMenu (fileName = "SpecialEvent", menuName = "SpecialEvents/Basic Event")]
    public class SpecialEventConfigBase : ScriptableObject
    {
        /// <summary>
        /// Day, month, four-digit year, then 24-hour hours and minutes, parsed with the invariant
        /// culture.
        /// </summary>
        public const string DATE_FORMAT_STRING = "dd/MM/yyyy HH:mm";

        public string id;
        public int priority;
        public string startDateUTC;
        public string endDateUTC;
        public List<SpecialEventReward> rewards;
        public int minLevelToUnlock;

        public System.DateTime GetStartDate()
        {
            return ParseDate( startDateUTC, SpecialEventConfigBase.DATE_FORMAT_STRING );
        }
    
        public System.DateTime GetEndDate()
        {
            return ParseDate( endDateUTC, SpecialEventConfigBase.DATE_FORMAT_STRING );
        }

        public System.TimeSpan GetRemainingTime()
        {
            return GetEndDate() - System.DateTime.UtcNow;
        }

        public virtual bool IsEventAvailable()
        {
            // Both bounds are exclusive, so the event is unavailable at the exact start minute and
            // from the exact end minute on.
            return ( PlayerStatus.GetDefaultContextStageIndex() >= minLevelToUnlock ) && ( System.DateTime.UtcNow > GetStartDate() && System.DateTime.UtcNow < GetEndDate() );
        }

        private System.DateTime ParseDate( string dateString, string dataFormat )
        {
            System.DateTime auxDateTime = new System.DateTime();
            // On failure TryParseExact leaves DateTime.MinValue. After the assert, that puts an
            // unparsable end date in the past and makes the event unavailable.
            bool success = System.DateTime.TryParseExact( dateString, dataFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out auxDateTime );
            FenleLix.Assert( success, "[SpecialEventConfigBase] Cant parse date string: "+dateString );
        
            return auxDateTime;
        }
    }
}
