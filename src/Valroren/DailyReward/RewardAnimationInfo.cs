/*
 * Serializable record pairing a reward type with a sprite and HUD destination flags.
 */
using System;
using UnityEngine;
using Valroren.Utils;

namespace Valroren.DailyReward
{
    [Serializable]
    public class RewardAnimationInfo
    {
        public RewardType rewardType;
        public Sprite sprite;
        public HudDestination animationDestination;
    }
}
