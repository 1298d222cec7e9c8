/*
 * Per-reward-type contract: unlock check, coin conversion, and claiming an amount.
 */
namespace Valroren.Utils
{
    public interface IRewardTypeResolver
    {
        bool IsUnlocked();

        int ConvertToCoins(double amount);

        bool Claim(double amount, string rewardSource);
    }
}
