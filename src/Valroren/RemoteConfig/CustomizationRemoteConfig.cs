/*
 * Customization settings with no GetConfig of their own, so GenericRemoteConfig loads them under
 * the type name, CustomizationRemoteConfig.
 */
using System;

namespace Valroren.RemoteConfig
{
    [Serializable]
    public class CustomizationRemoteConfig : GenericRemoteConfig<CustomizationRemoteConfig>
    {
        public int CustomizationPrice;
        public int ThresholdToShowMapTutorial;
        public string IsMapTutorialActive;
        public string TutorialBuildingTarget;
    }
}
