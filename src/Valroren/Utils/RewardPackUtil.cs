using System.Collections.Generic;
using Match3;

namespace Valroren.Utils
{
    public class RewardPackUtil
    {
        /// <summary>
        /// Filled lazily by Init; GetRewardTypeResolver calls Init itself, so lookups work even
        /// when no public method has called it first.
        /// </summary>
        private static bool _isInitialized;
        private static Dictionary<RewardType, IRewardTypeResolver> rewardTypeResolvers;

        /// <summary>
        /// Check if the current reward pack is unlocked.
        /// </summary>
        /// <param name="rewardPack">The reward pack that will be checked.</param>
        /// <returns>True if unlocked, false otherwise.</returns>
        public static bool IsRewardPackUnlocked(RewardPack rewardPack)
        {
            // A null pack counts as locked, while a pack with no items counts as unlocked because
            // the loop never runs.
            if (rewardPack == null)
                return false;

            Dictionary<RewardType, RewardItem> itensDict = rewardPack.GetItensDictionary();
            foreach (RewardType type in itensDict.Keys)
            {
                if (!IsRewardTypeUnlocked(type))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Check if the reward item is unlocked.
        /// </summary>
        /// <param name="rewardItem">The item that will be checked.</param>
        /// <returns>True if unlocked, false otherwise.</returns>
        public static bool IsRewardItemUnlocked(RewardItem rewardItem)
        {
            return IsRewardTypeUnlocked(rewardItem.type);
        }

        /// <summary>
        /// Check if the reward type is unlocked.
        /// </summary>
        /// <param name="rewardType">The item type that will be checked.</param>
        /// <returns>True if unlocked, false otherwise.</returns>
        public static bool IsRewardTypeUnlocked(RewardType rewardType)
        {
            IRewardTypeResolver resolver = GetRewardTypeResolver(rewardType);
            // A type with no registered resolver is treated as locked, and the lookup logs an
            // error for it.
            if (resolver == null)
                return false;
            
            return resolver.IsUnlocked();
        }

        /// <summary>
        /// Convert the current reward pack to a reward pack that only has unlocked items.
        /// The money related to all the locked items are going to be added to the coin stack.
        /// </summary>
        /// <param name="rewardPack">The current reward pack that will be converted</param>
        /// <returns>The new converted reward pack.</returns>
        public static RewardPack ConvertToUnlockedRewardPack(RewardPack rewardPack)
        {
            Init();
            RewardPack newRewardPack = new RewardPack();
            newRewardPack.itens = new List<RewardItem>();

            // This will be used to save the total money to add to the coin pack
            int moneyToAdd = 0;
            RewardItem coinRewardItem = null;
            
            Dictionary<RewardType, RewardItem> itensDict = rewardPack.GetItensDictionary();
            foreach (RewardType type in itensDict.Keys)
            {
                IRewardTypeResolver resolver = GetRewardTypeResolver(type);
                // Types without a resolver are dropped outright rather than converted to coins.
                if (resolver == null) continue;
                
                if (!resolver.IsUnlocked())
                {
                    // With the resolvers registered in Init, coin types are always unlocked and
                    // every other type converts to 0, so locked lives and boosters vanish for no
                    // coins.
                    moneyToAdd += resolver.ConvertToCoins(itensDict[type].amount);
                }
                else
                {
                    // Create a copy of the current reward item but in the new reward pack
                    RewardItem originalRewardItem = itensDict[type];
                    // A fresh item is built so that adding money to it later never alters the
                    // input pack.
                    RewardItem newRewardItem = new RewardItem();
                    newRewardItem.type = originalRewardItem.type;
                    newRewardItem.amount = originalRewardItem.amount;
                    
                    newRewardPack.itens.Add(newRewardItem);

                    // Save a cache for the coin reward to add the money
                    if (type == RewardType.COIN_SMALL)
                        coinRewardItem = newRewardItem;
                }
            }
            
            // Add money to the coin reward if it exists
            if (coinRewardItem != null)
            {
                // Example: an unlocked COIN_SMALL of 50 plus a locked type worth 30 coins gives a
                // single COIN_SMALL item of 80.
                coinRewardItem.amount += moneyToAdd;
            }
            else
            {
                // If it doesn't exist, create a new one
                coinRewardItem = new RewardItem();
                coinRewardItem.type = RewardType.COIN_SMALL;
                coinRewardItem.amount = moneyToAdd;

                newRewardPack.itens.Add(coinRewardItem);
            }
            
            return newRewardPack;
        }

        /// <summary>
        /// Get the reward specified in the reward pack.
        /// 
        /// If any of the items is not unlocked, this method will not get all the items.
        /// </summary>
        /// <param name="rewardPack">The reward pack with the items to get.</param>
        public static bool ClaimRewardPack(RewardPack rewardPack, string rewardSource)
        {
            Init();
            // All or nothing: if any type in the pack is locked, nothing is claimed and false is
            // returned.
            if (rewardPack == null || !IsRewardPackUnlocked(rewardPack))
                return false;

            Dictionary<RewardType, RewardItem> itensDict = rewardPack.GetItensDictionary();
            foreach (RewardType type in itensDict.Keys)
            {
                IRewardTypeResolver resolver = GetRewardTypeResolver(type);
                if (resolver == null) continue;

                RewardItem originalRewardItem = itensDict[type];
                // The bool returned by Claim is not checked; the method returns true once the
                // unlock check has passed.
                resolver.Claim(originalRewardItem.amount, rewardSource);
            }

            return true;
        }

        #region Init
        /// <summary>
        /// Registers one resolver per reward type. Dictionary.Add throws on a repeated key, so each
        /// type may appear only once, and a type left out is treated as locked. The flag is set
        /// last, so an exception partway through leaves it false and the next call rebuilds the
        /// dictionary.
        /// </summary>
        private static void Init()
        {
            if (!_isInitialized)
            {
                rewardTypeResolvers = new Dictionary<RewardType, IRewardTypeResolver>();
                
                // COIN TYPES
                CoinRewardTypeResolver coinResolver = new CoinRewardTypeResolver();
                // The three coin sizes share one resolver instance, which holds no state.
                rewardTypeResolvers.Add(RewardType.COIN_SMALL, coinResolver);
                rewardTypeResolvers.Add(RewardType.COIN_MEDIUM, coinResolver);
                rewardTypeResolvers.Add(RewardType.COIN_BIG, coinResolver);
                
                // LIFE TYPES
                rewardTypeResolvers.Add(RewardType.LIFE, new LifeRewardTypeResolver());
                rewardTypeResolvers.Add(RewardType.INFINITE_LIVES_TIME, new InfiniteLivesRewardTypeResolver());
                
                // PRE-GAME BOOSTERS
                rewardTypeResolvers.Add(RewardType.PREGAME_MORE_MOVES, new PreGameBoosterRewardTypeResolver(BoosterInfo.PreGameBoosters.MORE_MOVES));
                rewardTypeResolvers.Add(RewardType.PREGAME_RAINBOW, new PreGameBoosterRewardTypeResolver(BoosterInfo.PreGameBoosters.RAINBOW));
                rewardTypeResolvers.Add(RewardType.PREGAME_STRIPES_AND_BOMB, new PreGameBoosterRewardTypeResolver(BoosterInfo.PreGameBoosters.LINE_AREA));
                
                // IN-GAME BOOSTERS
                rewardTypeResolvers.Add(RewardType.INGAME_POPSICLE, new InGameBoosterRewardTypeResolver(BoosterInfo.InGameBoosters.POPSICLE));
                rewardTypeResolvers.Add(RewardType.INGAME_STRIPED_POPSICLE, new InGameBoosterRewardTypeResolver(BoosterInfo.InGameBoosters.POPSICLE_LINE));
                rewardTypeResolvers.Add(RewardType.INGAME_RAINBOW, new InGameBoosterRewardTypeResolver(BoosterInfo.InGameBoosters.RAINBOW));
                
                // PRE-GAME BOOSTERS V2
                rewardTypeResolvers.Add(RewardType.PREGAME_DOUBLE_LINE, new PreGameBoosterRewardTypeResolver(BoosterInfo.PreGameBoosters.DOUBLE_LINE));
                rewardTypeResolvers.Add(RewardType.PREGAME_DOUBLE_AREA, new PreGameBoosterRewardTypeResolver(BoosterInfo.PreGameBoosters.DOUBLE_AREA));
                rewardTypeResolvers.Add(RewardType.PREGAME_RAINBOW_AREA, new PreGameBoosterRewardTypeResolver(BoosterInfo.PreGameBoosters.RAINBOW_AREA));

                _isInitialized = true;
            }
        }

        /// <summary>
        /// This method will return the resolver for the reward type specified.
        /// </summary>
        /// <param name="rewardType">A reward type to a get a resolver</param>
        /// <returns>Returns the resolver class for the reward type.</returns>
        private static IRewardTypeResolver GetRewardTypeResolver(RewardType rewardType)
        {
            Init();
            if (!rewardTypeResolvers.ContainsKey(rewardType))
            {
                LogMissingRewardTypeResolver(rewardType);
                
                return null;
            }

            return rewardTypeResolvers[rewardType];
        }

        private static void LogMissingRewardTypeResolver(RewardType rewardType)
        {
            Init();
            FendaDex.FenleLix.LogError($"RewardUtil: missing RewardTypeResolver for reward type {rewardType.ToString()}");
        }
        #endregion
    }

    #region Reward Type Resolvers
    // Coin Resolver --------------------------------------------------
    public class CoinRewardTypeResolver : IRewardTypeResolver
    {
        /// <summary>
        /// Check if the current coin type is unlocked.
        /// </summary>
        /// <returns>True if unlocked, false otherwise.</returns>
        public bool IsUnlocked()
        {
            return true;
        }

        /// <summary>
        /// Convert coins to coins (ignores this method).
        /// </summary>
        public int ConvertToCoins(double amount)
        {
            // The cast truncates toward zero, so 2.9 becomes 2; Claim truncates the same way.
            return (int) amount;
        }

        /// <summary>
        /// Add coin amount to the coin stack.
        /// </summary>
        public bool Claim(double amount, string rewardSource)
        {
            PlayerStatus.IncrementSC((int) amount, rewardSource);
            return true;
        }
    }
    
    // Life Resolver --------------------------------------------------
    public class LifeRewardTypeResolver : IRewardTypeResolver
    {
        /// <summary>
        /// For now, the reward will always be locked.
        /// </summary>
        public bool IsUnlocked()
        {
            // Always locked, so any pack holding LIFE fails ClaimRewardPack, and conversion drops
            // it for 0 coins.
            return false;
        }

        /// <summary>
        /// Life types have no conversion to cois.
        /// </summary>
        public int ConvertToCoins(double amount)
        {
            return 0;
        }

        public bool Claim(double amount, string rewardSource)
        {
            LivesManager.instance.IncreaseLives((int) amount, rewardSource);
            return true;
        }
    }
    
    // Infinite Lives Resolver ----------------------------------------
    public class InfiniteLivesRewardTypeResolver : IRewardTypeResolver
    {
        /// <summary>
        /// For now, the reward will always be locked.
        /// </summary>
        public bool IsUnlocked()
        {
            return false;
        }

        /// <summary>
        /// Life types have no conversion to cois.
        /// </summary>
        public int ConvertToCoins(double amount)
        {
            return 0;
        }

        public bool Claim(double amount, string rewardSource)
        {
            return true;
        }
    }
    
    // Pre-Game Booster Type Resolver ---------------------------------
    public class PreGameBoosterRewardTypeResolver : IRewardTypeResolver
    {
        public BoosterInfo.PreGameBoosters preGameBoosters;

        public PreGameBoosterRewardTypeResolver(BoosterInfo.PreGameBoosters preGameBoosters)
        {
            this.preGameBoosters = preGameBoosters;
        }

        public bool IsUnlocked()
        {
            // Unlock state follows the player's booster lock, so the same pack can convert
            // differently as the player progresses.
            return !PlayerStatus.IsBoosterLocked(preGameBoosters);
        }

        public int ConvertToCoins(double amount)
        {
            // A locked booster converts to no coins, so conversion removes it without
            // compensation.
            return 0;
        }

        public bool Claim(double amount, string rewardSource)
        {
            PlayerStatus.UpdatePreGameBooster(preGameBoosters, (int) amount, rewardSource);
            return true;
        }
    }
    
    // In-Game Booster Type Resolver ----------------------------------
    public class InGameBoosterRewardTypeResolver : IRewardTypeResolver
    {
        public BoosterInfo.InGameBoosters inGameBoosters;

        public InGameBoosterRewardTypeResolver(BoosterInfo.InGameBoosters inGameBoosters)
        {
            this.inGameBoosters = inGameBoosters;
        }

        public bool IsUnlocked()
        {
            return !PlayerStatus.IsBoosterLocked(inGameBoosters);
        }

        public int ConvertToCoins(double amount)
        {
            return 0;
        }

        public bool Claim(double amount, string rewardSource)
        {
            PlayerStatus.UpdateInGameBooster(inGameBoosters, (int)amount, rewardSource);
            return true;
        }
    }
    #endregion
}
