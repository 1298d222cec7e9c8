/*
 * Holds one won reward pack and a list of missed reward packs; the list is null until assigned.
 */
using System.Collections.Generic;
using FendaDex;
using FendaDex.Analytics;
using UnityEngine.Networking;
using Valroren.Logger;
using FendaDex.Persistence;
using UnityEngine;
using Valroren.Utils;

namespace Valroren.DailyReward
{
    public class DailyRewardResult
    {
        public RewardPack wonRewardPack;
        public List<RewardPack> missedRewardPacks;
    }
}
