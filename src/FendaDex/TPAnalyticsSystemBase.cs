/*
 * Logging-only analytics back ends. Every call is formatted into a message prefixed with the
 * subclass's SystemName and written through FenleLix.Log. User properties are also kept in an
 * in-memory dictionary, which IncrementUserProperty reads back. The three subclasses differ only
 * in the name they supply.
 */
using System.Collections.Generic;
using System.Linq;

namespace FendaDex
{
    public abstract class TPAnalyticsSystemBase : IAnalyticsSystem
    {
        private readonly Dictionary<string, string> userProperties = new Dictionary<string, string>();

        protected abstract string SystemName { get; }

        public IDictionary<string, string> UserProperties
        {
            get { return userProperties; }
        }

        public virtual void Initialize()
        {
            Log("initialized");
        }

        /// <summary>
        /// A null dictionary yields empty braces. Otherwise pairs appear as key=value, joined by
        /// commas in dictionary enumeration order, so level=3 and mode=hard give "event name
        /// {level=3, mode=hard}".
        /// </summary>
        public void SendEvent(string eventType, Dictionary<string, string> parameters)
        {
            string values = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value).ToArray());
            Log("event " + eventType + " {" + values + "}");
        }

        public void SendEvent(string eventType, List<AnalyticsParameter> parameters)
        {
            string values = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.ToString()).ToArray());
            Log("event " + eventType + " {" + values + "}");
        }

        public void SetScreen(string screenName)
        {
            Log("screen " + screenName);
        }

        public void SetUserProperty(string propertyName, string propertyValue)
        {
            userProperties[propertyName] = propertyValue;
            Log("user property " + propertyName + "=" + propertyValue);
        }

        /// <summary>
        /// A missing or non-numeric current value counts as 0, because TryParse leaves 0 on
        /// failure. For example, "7" with increment 3 stores "10", and "abc" with increment 2
        /// stores "2". The result goes through SetUserProperty, so it is also logged.
        /// </summary>
        public void IncrementUserProperty(string propertyName, int increment)
        {
            string current;
            int value;
            userProperties.TryGetValue(propertyName, out current);
            int.TryParse(current, out value);
            SetUserProperty(propertyName, (value + increment).ToString());
        }

        public void LogPurchase(string purchaseID, float currencyAmount, string currencyCode)
        {
            Log(string.Format("purchase {0} {1} {2}", purchaseID, currencyAmount, currencyCode));
        }

        /// <summary>
        /// Does nothing; the base keeps no pending data that a pause would need to flush.
        /// </summary>
        public void OnApplicationPause(bool pause)
        {
        }

        private void Log(string message)
        {
            FenleLix.Log("[" + SystemName + "] " + message);
        }
    }

    public class TPAnalyticsFacebook : TPAnalyticsSystemBase
    {
        protected override string SystemName { get { return "TPAnalyticsFacebook"; } }
    }

    public class TPAnalyticsFirebase : TPAnalyticsSystemBase
    {
        protected override string SystemName { get { return "TPAnalyticsFirebase"; } }
    }

    public class TPAnalyticsAppsFlyer : TPAnalyticsSystemBase
    {
        protected override string SystemName { get { return "TPAnalyticsAppsFlyer"; } }
    }
}
