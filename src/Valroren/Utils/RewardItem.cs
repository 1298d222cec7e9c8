/*
 * Serializable pair of a reward type and an amount.
 */
using UnityEngine;

namespace Valroren.Utils
{
    [System.Serializable]
    public class RewardItem
    {
        public RewardType type;
        public int amount;
    }
}
