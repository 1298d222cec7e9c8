/*
 * Process-wide static flags for the player's state before a level: whether it is a retry and which
 * purchases were made.
 */
namespace Valroren.Analytics
{
    public static class PlayerPreGameParameters
    {
        public static bool IsRetry;
        public static bool FruitAndJamPurchased;
        public static bool ExtraMovesPurchased;
        public static bool RainbowPurchased;
        public static bool DoubleLinePurchased;
        public static bool DoubleAreaPurchased;
        public static bool RainbowAreaPurchased;
    }
}
