/*
 * Asset, created from the TPConfigs menu, that holds the array of product entries.
 */
using UnityEngine;

namespace FendaDex.Shop
{
    [CreateAssetMenu(fileName = "ProductConfig", menuName = "TPConfigs/TPProductConfig")]
    public class TPProductConfig : ScriptableObject
    {
        public TPProductConfigEntry[] products;
    }
}
