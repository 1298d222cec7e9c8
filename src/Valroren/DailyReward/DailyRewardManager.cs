/*
 * Runs a five-day daily reward sequence from a remote config and player prefs. Progress is stored
 * as the last claimed day (1 to 5) and the last claim date as yyyy-MM-dd. Every query recomputes
 * the current day, missed-day state and claimed-today state from those two values and today's
 * local date. DrawRewards picks a won pack and five missed packs from the day's gacha lists, and
 * ClaimReward grants one pack, advances the stored day and date and sends an analytics event. It
 * also builds the local notification for the next reward.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FendaDex;
using FendaDex.Persistence;
using I2.Loc;
using Valroren.Analytics;
using Valroren.RemoteConfig;
using Valroren.Utils;

namespace Valroren.DailyReward
{
    public class DailyRewardManager
    {
        #region Constants

        /// <summary>
        /// Days cycle 1 to 5, so after day 5 the next claim is day 1 again.
        /// </summary>
        public const int NUMBER_OF_REWARD_DAYS = 5;
        /// <summary>
        /// Number of missed packs drawn alongside the won pack.
        /// </summary>
        public const int MISSED_REWARD_PACKS_AMOUNT = 5;

        private const string REWARD_SOURCE = "kDailyReward";
        private const string TUTORIAL_SEEN_KEY = "dailyRewardTutorialSeen";
        private const string LAST_CLAIM_DATE_KEY = "dailyRewardLastClaimDate";
        private const string LAST_CLAIMED_DAY_KEY = "dailyRewardLastClaimedDay";
        private const string LOST_DAY_SEEN_KEY = "dailyRewardLostDaySeen";
        private const string DATE_FORMAT = "yyyy-MM-dd";

        private const string NOTIFICATION_TITLE = "Valroren";
        private const string NOTIFICATION_TERM = "local_notification_daily_reward";
        private const string NOTIFICATION_TAG = "dailyRewardNotification";

        private const string LOG_TAG = "DailyRewardManager: ";

        #endregion

        private static DailyRewardManager _instance;

        /// <summary>
        /// Created lazily on first access and kept for the rest of the run.
        /// </summary>
        public static DailyRewardManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DailyRewardManager();
                }

                return _instance;
            }
        }

        #region Config

        /// <summary>
        /// The feature is off when the remote config is missing, when its disabled flag is set, or
        /// when Validate reports it invalid; only the invalid case logs an error.
        /// </summary>
        public bool IsDailyRewardDisabled()
        {
            DailyRewardRemoteConfig config = GetConfig();
            if (config == null)
            {
                return true;
            }

            if (config.disabled.ToBool())
            {
                return true;
            }

            bool isValid;
            string error = config.Validate(out isValid);
            if (!isValid)
            {
                FenleLix.LogError(LOG_TAG + error);
            }

            return !isValid;
        }

        private DailyRewardRemoteConfig GetConfig()
        {
            return ValrorenEconomyRemoteConfig.GetDailyRewardRemoteConfig();
        }

        /// <summary>
        /// A missing config counts as no reset.
        /// </summary>
        private bool ResetsSequenceOnMissedDay()
        {
            DailyRewardRemoteConfig config = GetConfig();
            return config != null && config.resetSequenceOnMissedDay.ToBool();
        }

        #endregion

        #region Tutorial

        public int GetTutorialSeen()
        {
            return TPPlayerPrefs.Get(TUTORIAL_SEEN_KEY, 0);
        }

        public void SetTutorialSeen()
        {
            TPPlayerPrefs.Set(TUTORIAL_SEEN_KEY, 1);
        }

        #endregion

        #region Reward Days

        /// <summary>
        /// Examples: never claimed gives 1; claimed today gives the stored day (at least 1); last
        /// day 3 claimed yesterday gives 4; last day 5 gives 1 through 5 % 5 + 1; a gap of two or
        /// more days gives 1 only when the config resets on missed days, and otherwise the sequence
        /// continues.
        /// </summary>
        public int GetCurrentRewardDay()
        {
            int lastClaimedDay = GetLastClaimedDay();
            int daysSinceLastClaim = GetDaysSinceLastClaim();

            if (daysSinceLastClaim < 0)
            {
                return 1;
            }

            if (daysSinceLastClaim == 0)
            {
                return Math.Max(lastClaimedDay, 1);
            }

            if (daysSinceLastClaim > 1 && ResetsSequenceOnMissedDay())
            {
                return 1;
            }

            return lastClaimedDay % NUMBER_OF_REWARD_DAYS + 1;
        }

        public int GetLostRewardDay()
        {
            if (!HasLostSequence())
            {
                return 0;
            }

            // Example: last claimed day 3 with a missed day and reset enabled gives 4, the day the
            // player would have reached.
            return GetLastClaimedDay() + 1;
        }

        public bool DidLoseRewardDay()
        {
            if (!HasLostSequence())
            {
                return false;
            }

            // True until CleanLostDayFlag stores the current claim date as seen; a new claim
            // changes that date, so the flag can become true again after the next gap.
            return TPPlayerPrefs.Get(LOST_DAY_SEEN_KEY, string.Empty) != TPPlayerPrefs.Get(LAST_CLAIM_DATE_KEY, string.Empty);
        }

        public void CleanLostDayFlag()
        {
            TPPlayerPrefs.Set(LOST_DAY_SEEN_KEY, TPPlayerPrefs.Get(LAST_CLAIM_DATE_KEY, string.Empty));
        }

        private bool HasLostSequence()
        {
            int lastClaimedDay = GetLastClaimedDay();
            // A completed sequence (day 5) or no claim at all (day 0) is never treated as lost,
            // since the next day would be 1 anyway.
            return GetDaysSinceLastClaim() > 1 && ResetsSequenceOnMissedDay() && lastClaimedDay > 0 && lastClaimedDay < NUMBER_OF_REWARD_DAYS;
        }

        private bool WasClaimedToday()
        {
            return GetDaysSinceLastClaim() == 0;
        }

        private int GetLastClaimedDay()
        {
            return TPPlayerPrefs.Get(LAST_CLAIMED_DAY_KEY, 0);
        }

        private int GetDaysSinceLastClaim()
        {
            DateTime lastClaimDate;
            // -1 means there is no claim date that parses as yyyy-MM-dd; GetCurrentRewardDay maps
            // it to day 1.
            if (!TryGetLastClaimDate(out lastClaimDate))
            {
                return -1;
            }

            // Only dates are compared, so a claim at 23:59 counts as one day old at 00:00.
            // Negative gaps from the clock moving back are clamped to 0 and count as claimed
            // today.
            int days = (DateTime.Now.Date - lastClaimDate).Days;
            return Math.Max(days, 0);
        }

        private bool TryGetLastClaimDate(out DateTime lastClaimDate)
        {
            string storedDate = TPPlayerPrefs.Get(LAST_CLAIM_DATE_KEY, string.Empty);
            return DateTime.TryParseExact(storedDate, DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastClaimDate);
        }

        #endregion

        #region Rewards

        public DailyRewardResult DrawRewards()
        {
            DailyRewardResult result = new DailyRewardResult();
            result.missedRewardPacks = new List<RewardPack>(MISSED_REWARD_PACKS_AMOUNT);

            DailyRewardRemoteConfig config = GetConfig();
            // The gacha lists are chosen for the current day, so drawing after today's claim uses
            // the claimed day's lists.
            DailyRewardGachaConfig gachaConfig = GetGachaConfig(config, GetCurrentRewardDay());
            // Without a gacha config, all six packs are empty packs, so callers still get a full
            // result.
            if (gachaConfig == null)
            {
                FenleLix.LogError(LOG_TAG + "no gacha config to draw the rewards from");
                result.wonRewardPack = CreateEmptyRewardPack();
                for (int i = 0; i < MISSED_REWARD_PACKS_AMOUNT; i++)
                {
                    result.missedRewardPacks.Add(CreateEmptyRewardPack());
                }

                return result;
            }

            result.wonRewardPack = DrawRewardPack(config, gachaConfig.winList);

            List<GachaOption> missOptions = new List<GachaOption>();
            // Missed packs are drawn without repetition from a pool that is refilled from missList
            // whenever it runs out. Example: three miss options give three distinct packs, then
            // two more from a refilled pool. A null missList leaves the pool empty, so each slot
            // gets an empty pack.
            for (int i = 0; i < MISSED_REWARD_PACKS_AMOUNT; i++)
            {
                if (missOptions.Count == 0 && gachaConfig.missList != null)
                {
                    missOptions.AddRange(gachaConfig.missList);
                }

                GachaOption missOption = missOptions.Count > 0 ? GachaUtil.DrawItem(missOptions) : null;
                missOptions.Remove(missOption);
                result.missedRewardPacks.Add(GetUnlockedRewardPack(config, missOption));
            }

            return result;
        }

        public void ClaimReward(RewardPack rewardPack)
        {
            if (rewardPack == null)
            {
                FenleLix.LogError(LOG_TAG + "tried to claim a null reward pack");
                return;
            }

            // Only one claim per calendar day is accepted.
            if (WasClaimedToday())
            {
                FenleLix.LogWarning(LOG_TAG + "today's reward was already claimed");
                return;
            }

            // Day, gap and lost state are read before the prefs are written, because writing them
            // would change all three.
            int rewardDay = GetCurrentRewardDay();
            int daysSinceLastClaim = GetDaysSinceLastClaim();
            bool wasSequenceReset = HasLostSequence();

            // A failed grant is only logged; the day, the date and the analytics event still
            // advance.
            if (!RewardPackUtil.ClaimRewardPack(rewardPack, REWARD_SOURCE))
            {
                FenleLix.LogError(LOG_TAG + "could not claim the reward pack " + rewardPack.rewardPackId);
            }

            TPPlayerPrefs.Set(LAST_CLAIMED_DAY_KEY, rewardDay);
            TPPlayerPrefs.Set(LAST_CLAIM_DATE_KEY, DateTime.Now.Date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));

            DailyRewardCollectedEvent collectedEvent = new DailyRewardCollectedEvent();
            collectedEvent.rewardStep = rewardDay;
            collectedEvent.totalSteps = NUMBER_OF_REWARD_DAYS;
            collectedEvent.wasSequenceReset = wasSequenceReset;
            // Example: claiming day 4 one day after day 3 counts as continued, while day 1 never
            // does.
            collectedEvent.wasSequenceContinued = daysSinceLastClaim >= 1 && rewardDay > 1;
            if (rewardPack.itens != null)
            {
                foreach (RewardItem item in rewardPack.itens)
                {
                    collectedEvent.rewardPrizeList.Add(item.type.ToString());
                    collectedEvent.rewardPrizeAmountList.Add(item.amount);
                }
            }
            collectedEvent.Submit();
        }

        /// <summary>
        /// The first custom config whose rewardDay matches is used; otherwise the default config is
        /// returned, which may itself be null.
        /// </summary>
        private DailyRewardGachaConfig GetGachaConfig(DailyRewardRemoteConfig config, int rewardDay)
        {
            if (config == null)
            {
                return null;
            }

            if (config.customConfigs != null)
            {
                foreach (DailyRewardCustomGachaConfig customConfig in config.customConfigs)
                {
                    if (customConfig != null && customConfig.rewardDay == rewardDay)
                    {
                        return customConfig;
                    }
                }
            }

            return config.defaultConfig;
        }

        private RewardPack DrawRewardPack(DailyRewardRemoteConfig config, List<GachaOption> options)
        {
            if (options == null || options.Count == 0)
            {
                FenleLix.LogError(LOG_TAG + "empty gacha list");
                return CreateEmptyRewardPack();
            }

            return GetUnlockedRewardPack(config, GachaUtil.DrawItem(options));
        }

        /// <summary>
        /// Matches the drawn option against rewardPackId, converts that pack to its unlocked form
        /// and copies the id onto the result. No option, no pack list or no match gives an empty
        /// pack and an error.
        /// </summary>
        private RewardPack GetUnlockedRewardPack(DailyRewardRemoteConfig config, GachaOption option)
        {
            if (option == null || config.rewardPacks == null)
            {
                FenleLix.LogError(LOG_TAG + "no reward pack was drawn");
                return CreateEmptyRewardPack();
            }

            foreach (RewardPack rewardPack in config.rewardPacks)
            {
                if (rewardPack != null && rewardPack.rewardPackId == option.option)
                {
                    RewardPack unlockedRewardPack = RewardPackUtil.ConvertToUnlockedRewardPack(rewardPack);
                    unlockedRewardPack.rewardPackId = rewardPack.rewardPackId;
                    return unlockedRewardPack;
                }
            }

            FenleLix.LogError(LOG_TAG + "unknown reward pack " + option.option);
            return CreateEmptyRewardPack();
        }

        /// <summary>
        /// The id and item list are empty rather than null, so callers can iterate the items.
        /// </summary>
        private RewardPack CreateEmptyRewardPack()
        {
            RewardPack rewardPack = new RewardPack();
            rewardPack.rewardPackId = string.Empty;
            rewardPack.itens = new List<RewardItem>();
            return rewardPack;
        }

        #endregion

        #region Notifications

        public List<TPLocalNotification> GetDailyRewardLocalNotifications()
        {
            List<TPLocalNotification> notifications = new List<TPLocalNotification>();

            if (IsDailyRewardDisabled())
            {
                return notifications;
            }

            string message = LocalizationManager.GetTermTranslation(NOTIFICATION_TERM);
            if (string.IsNullOrEmpty(message))
            {
                FenleLix.LogWarning(LOG_TAG + "missing term " + NOTIFICATION_TERM);
                return notifications;
            }

            LocalNotificationsRemoteConfig notificationsConfig = GenericRemoteConfig<LocalNotificationsRemoteConfig>.GetConfig();
            // A missing config means hour 0, and positive hours wrap into one day, so 26 becomes
            // 2.
            int scheduleHour = notificationsConfig != null ? notificationsConfig.dayScheduleHour : 0;
            if (scheduleHour > 0)
            {
                scheduleHour = scheduleHour % 24;
            }

            DateTime now = DateTime.Now;
            DateTime scheduleDate = now.Date.AddHours(scheduleHour);
            // Example: at 20:00 with hour 10, today's 10:00 has already passed, so the
            // notification is set for 10:00 tomorrow, 50400 seconds away. A claim made today also
            // pushes it to tomorrow.
            if (WasClaimedToday() || scheduleDate <= now)
            {
                scheduleDate = scheduleDate.AddDays(1);
            }

            double totalSeconds = (scheduleDate - now).TotalSeconds;
            // The delay in seconds is truncated and passed both as an int and as a long.
            notifications.Add(new TPLocalNotification((int)totalSeconds, NOTIFICATION_TITLE, message, (long)totalSeconds, NOTIFICATION_TAG));

            return notifications;
        }

        #endregion
    }
}
