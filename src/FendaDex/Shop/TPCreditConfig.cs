/*
 * Asset, created from the TPConfigs menu, that lists credit entries and serialized credits and
 * looks up a credit by its type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FendaDex.Shop
{
    [CreateAssetMenu(fileName = "CreditConfig", menuName = "TPConfigs/TPCreditConfig")]
    internal class TPCreditConfig : ScriptableObject
    {
        public List<TPCreditConfigEntry> creditsEnum = new List<TPCreditConfigEntry>();

        public List<TPSerialCredit> credits = new List<TPSerialCredit>();

        /// <summary>
        /// Scans the list in order and returns the first credit of the given type, so later
        /// duplicates are ignored; returns null when none matches.
        /// </summary>
        public TPSerialCredit FindCredit(TPCreditType key)
        {
            foreach (TPSerialCredit credit in this.credits)
            {
                if (credit.Type == key)
                {
                    return credit;
                }
            }

            return null;
        }
    }
}
