/*
 * Asset, created from the TPConfigs menu, that holds the default lists of maximum deltas, one
 * general and one per session.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FendaDex.Shop
{
    [CreateAssetMenu(fileName = "CheaterConfig", menuName = "TPConfigs/TPCheaterConfig")]
    public class TPCheaterConfig : ScriptableObject
    {
        public List<TPCheaterConfigMaxDelta> defaultDeltas;

        public List<TPCheaterConfigMaxDeltaPerSession> defaultDeltasPerSession;

        /// <summary>
        /// Starts both lists empty so a new asset never has null lists.
        /// </summary>
        public TPCheaterConfig()
        {
            defaultDeltas = new List<TPCheaterConfigMaxDelta>();
            defaultDeltasPerSession = new List<TPCheaterConfigMaxDeltaPerSession>();
        }
    }
}
