/*
 * Keeps credit balances in a dictionary keyed by the TPCreditType name, and saves the whole
 * dictionary through TPObjectSerializer under a fixed key after every change. Reload replaces the
 * in-memory dictionary with the stored one, or with an empty one if nothing is stored. As a TPApp
 * component it reports ready at once and acts only on ForcePersist.
 */
using System.Collections.Generic;
using FendaDex.Persistence;

namespace FendaDex
{
    internal class TPCreditManager : ICredits, ITPAppComponent
    {
        private const string PERSISTENT_KEY_NAME = "_TPCreditManager";
        private const string LOG_TAG = "[TPCreditManager] ";
        private Dictionary<string, double> credits = new Dictionary<string, double>();

        internal static TPCreditManager Create()
        {
            TPCreditManager manager = new TPCreditManager();
            manager.Reload();
            return manager;
        }

        internal void Reload()
        {
            // A missing stored value yields a fresh empty dictionary, so the field is never null
            // after Reload.
            credits = TPObjectSerializer.Instance.LoadAndDeserialize<Dictionary<string, double>>(PERSISTENT_KEY_NAME) ?? new Dictionary<string, double>();
        }

        #region ICredits
        public void SetCredits(TPCreditType type, double value, string source)
        {
            credits[type.ToString()] = value;
            FenleLix.Log(LOG_TAG + string.Format("{0} = {1} ({2})", type, value, source));
            Persist();
        }

        /// <summary>
        /// Types with no entry read as 0.
        /// </summary>
        public double GetCreditValue(TPCreditType type)
        {
            double value;
            return credits.TryGetValue(type.ToString(), out value) ? value : 0;
        }

        /// <summary>
        /// Each amount is added to the current value, with missing entries starting at 0; for
        /// example, playerLives at 2 plus 3 gives 5. Everything is saved once, after the loop.
        /// </summary>
        public void AddCredits(IDictionary<TPCreditType, double> creditsToAdd, string sourceName)
        {
            foreach (KeyValuePair<TPCreditType, double> credit in creditsToAdd)
            {
                credits[credit.Key.ToString()] = GetCreditValue(credit.Key) + credit.Value;
                FenleLix.Log(LOG_TAG + string.Format("{0} += {1} ({2})", credit.Key, credit.Value, sourceName));
            }
            Persist();
        }
        #endregion

        #region ITPAppComponent
        public void Initialize()
        {
        }

        public void Shutdown()
        {
        }

        public void NotifyAppPause()
        {
        }

        public void NotifyAppResume()
        {
        }

        public void NotifyGotFocus()
        {
        }

        public void NotifyLostFocus()
        {
        }

        public void ForcePersist()
        {
            Persist();
        }

        public bool Initialized()
        {
            return true;
        }
        #endregion

        private void Persist()
        {
            TPObjectSerializer.Instance.SerializeAndSave(PERSISTENT_KEY_NAME, credits);
        }
    }
}
