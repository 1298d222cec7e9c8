/*
 * Contract for an analytics backend: initialization, events with dictionary or list parameters,
 * screen names, user properties, purchases and app pause notifications.
 */
using System.Collections.Generic;

namespace FendaDex
{
    public interface IAnalyticsSystem
    {
        void Initialize();

        void SendEvent(string eventType, Dictionary<string, string> parameters);

        void SendEvent(string eventType, List<AnalyticsParameter> parameters);

        void SetScreen(string screenName);

        void SetUserProperty(string propertyName, string propertyValue);

        void IncrementUserProperty(string propertyName, int increment);

        void LogPurchase(string purchaseID, float currencyAmount, string currencyCode);

        void OnApplicationPause(bool pause);
    }
}
