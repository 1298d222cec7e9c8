/*
 * Serializable product definition: name, consumable or non-consumable type, credits and bonus
 * granted, and a list of credit prices.
 */
using System;
using System.Collections.Generic;

namespace FendaDex.Shop
{
    [Serializable]
    public class TPProductConfigEntry
    {
        public string Name;
        public TPProductType productType;
        public List<TPCreditAmount> creditsToReceive = new List<TPCreditAmount>();
        public List<TPCreditAmount> bonusToReceive = new List<TPCreditAmount>();
        public List<TPPriceEntry> prices = new List<TPPriceEntry>();

        public enum TPProductType
        {
            TPConsumable,
            TPNonConsumable
        }

        [Serializable]
        public class TPCreditAmount
        {
            public TPCreditType type;
            public double amount;
        }

        [Serializable]
        public class TPPriceEntry
        {
            /// <summary>
            /// One price may combine several credit types, each with its own amount.
            /// </summary>
            public List<TPCreditAmount> cost = new List<TPCreditAmount>();
        }
    }
}
