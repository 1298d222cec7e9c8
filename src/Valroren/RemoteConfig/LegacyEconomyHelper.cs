/*
 * EconomyState has no member for 1; default(EconomyState) is Unselected.
 */
namespace Valroren.RemoteConfig
{
    public static class LegacyEconomyHelper
    {
        public enum EconomyState
        {
            Unselected = 0,
            Enabled = 2
        }
    }
}
