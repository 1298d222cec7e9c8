/*
 * Forwards analytics calls to a list of analytics systems. A singleton instance builds the list in
 * Awake, and each event, screen, user property, purchase and pause notice is passed to every
 * system in turn. Events built on TPAnalyticsEvent arrive through the internal SendEvent overload.
 * A static helper builds a tracking string from the device id, the current time and random
 * characters.
 */
namespace FendaDex
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using UnityEngine;

    public class TPAnalytics : TPSingleton<TPAnalytics>, IUserPropertyManager
    {
        /// <summary>
        /// Filled only by Initialize; it stays empty until Awake runs, so earlier calls reach no
        /// system.
        /// </summary>
        private readonly List<IAnalyticsSystem> analyticsSystems = new List<IAnalyticsSystem>();

		/// <summary>
		/// Used to submit custom events using key-values
		/// </summary>
		public void SendEvent(string eventType, Dictionary<string, string> parameters)
        {
			foreach (IAnalyticsSystem analyzing in analyticsSystems)
			{
				analyzing.SendEvent(eventType, parameters);
			}
        }

        internal void SendEvent(string eventType, List<AnalyticsParameter> parameters)
        {
            foreach (IAnalyticsSystem analyzing in analyticsSystems)
            {
                analyzing.SendEvent(eventType, parameters);
            }
        }

		/// <summary>
		/// Submits that current screen name
		/// </summary>
		public void SetScreen(string screenName)
		{
			FenleLix.Log("TPAnalytics.SetScreen :: " + screenName);

			foreach (IAnalyticsSystem analyzing in analyticsSystems)
			{
				analyzing.SetScreen(screenName);
			}
		}

		/// <summary>
		/// Uses the deviceUniqueIdentifier, the current date and a random 10 character string to form an unique string for tracking purpose
		/// </summary>
		public static string GenerateUniqueString()
		{
			// Uses the shared Utils.STRING_BUILDER, so it is cleared first to drop text left by
			// earlier users.
			Utils.STRING_BUILDER.Clear();
			string buildExtraInformation = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			Utils.STRING_BUILDER.Append(SystemInfo.deviceUniqueIdentifier);
			Utils.STRING_BUILDER.Append(DateTime.Now.ToString(CultureInfo.InvariantCulture));

			for (int i = 0; i < 10; i++)
			{
				// Unity's integer Random.Range excludes the upper bound, so indices run from 0 to
				// 61 over the 62-character alphabet.
				int randomPicker = UnityEngine.Random.Range(0, buildExtraInformation.Length);
				Utils.STRING_BUILDER.Append(buildExtraInformation[randomPicker]);
			}
			return Utils.STRING_BUILDER.ToString();
		}

		public void SetUserProperty(string propertyName, string propertyValue)
		{
			foreach (IAnalyticsSystem analyzing in analyticsSystems)
			{
				analyzing.SetUserProperty(propertyName, propertyValue);
			}
		}

		public void IncrementUserProperty(string propertyName, int increment)
		{
			foreach (IAnalyticsSystem analyzing in analyticsSystems)
			{
				analyzing.IncrementUserProperty(propertyName, increment);
			}
		}

		public void LogPurchase(string purchaseID, float currencyAmount, string currencyCode, bool isValid)
		{
			// Invalid purchases, and every purchase in a debug build, are dropped before any
			// system sees them.
			if (!isValid || Debug.isDebugBuild)
			{
				return;
			}

			foreach (IAnalyticsSystem analyzing in analyticsSystems)
			{
				analyzing.LogPurchase(purchaseID, currencyAmount, currencyCode);
			}
		}

        private void Initialize()
		{
			// Clearing first keeps a repeated Initialize from registering the systems twice.
			analyticsSystems.Clear();

            var facebook = new TPAnalyticsFacebook();
            facebook.Initialize();
            analyticsSystems.Add(facebook);

            var flurry = new TPAnalyticsFirebase();
            analyticsSystems.Add(flurry);
            flurry.Initialize();

            var appsFlyer = new TPAnalyticsAppsFlyer();
            analyticsSystems.Add(appsFlyer);
            appsFlyer.Initialize();
        }

        private void Awake()
        {
            // Runs the singleton base's Awake before building the system list.
            base.Awake();
            this.Initialize();
        }

        private void OnApplicationPause(bool pause)
        {
            // Forwards both pause (true) and resume (false) to every system.
            foreach (IAnalyticsSystem analyzing in analyticsSystems)
            {
                analyzing.OnApplicationPause(pause);
            }
        }
    }
}
