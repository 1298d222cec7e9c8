using System;

namespace FendaDex.Shop
{
    [Serializable]
    public class TPProductConfigEntry
    {
        public string Name;
        public TPProductType productType;

        public enum TPProductType
        {
            TPConsumable,
            TPNonConsumable
        }
    }
}
