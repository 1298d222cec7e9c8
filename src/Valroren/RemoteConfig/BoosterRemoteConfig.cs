/*
 * Booster prices and unlock values read from remote config. GetConfig loads the key
 * BoosterRemoteConfigNew into this type, and BoosterRemoteConfigLegacy, which has the same fields,
 * hides GetConfig to load the key BoosterRemoteConfig instead.
 */
using System;

namespace Valroren.RemoteConfig
{
    [Serializable]
    public class BoosterRemoteConfig : GenericRemoteConfig<BoosterRemoteConfig>
    {
        public int pregameMoreMovesPrice;
        public int pregameLineAreaPrice;
        public int pregameRainbowPrice;
        public int pregameRainbowAreaPrice;

        public int preGameBoosterDoubleAreaPrice;
        public int preGameBoosterDoubleLinePrice;

        public int ingamePopsiclePrice;
        public int ingamePopsicleLinePrice;

        public int ingameRainbowPrice;

        public int unlockPreGameMoreMoves;
        public int unlockPreGameLineArea;
        public int unlockPreGameRainbow;
        public int unlockPreGameRainbowArea;
        public int unlockPreGameDoubleArea;
        public int unlockPreGameDoubleLine;
        
        public int unlockInGamePopsicle;
        public int unlockInGamePopsicleLine;
        public int unlockInGameRainbow;

        public int unlockEndGameBooster0;
        public int unlockEndGameBooster1;
        public int unlockEndGameBooster2;
        public int unlockEndGameBooster3;
        public int unlockEndGameBooster4;
        public int unlockEndGameBooster5;

        public int endGameBooster0Price;
        public int endGameBooster1Price;
        public int endGameBooster2Price;
        public int endGameBooster3Price;
        public int endGameBooster4Price;
        public int endGameBooster5Price;

        public string enableNewBoosters;

        public static BoosterRemoteConfig GetConfig()
        {
            // The one-argument overload deserializes into BoosterRemoteConfig, the type argument
            // given to GenericRemoteConfig.
            return GetConfig("BoosterRemoteConfigNew");
        }
    }

    public class BoosterRemoteConfigLegacy : BoosterRemoteConfig
    {
        public static new BoosterRemoteConfigLegacy GetConfig()
        {
            // Uses the generic overload because the one-argument form would still deserialize into
            // BoosterRemoteConfig. Since these methods are static, the type named at the call site
            // decides which GetConfig runs.
            return GetConfig<BoosterRemoteConfigLegacy>("BoosterRemoteConfig");
        }
    }
}
