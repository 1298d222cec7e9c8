using UnityEngine;

namespace ModularBundle {

    /// <summary>
    /// bundleId defaults to "defaultBundle", so unedited themes all share one key in
    /// BundleThemesList, where the last one wins.
    /// </summary>
    [CreateAssetMenu]
    public class BundleThemeConfig : ScriptableObject {
        //Bundle ID for the defaultBundle
        public const string DEFAULT_BUNDLE_ID = "defaultBundle";

        /// <summary>
        /// Icon to present in the <see cref="BundleButton"/> when this theme is chosen.
        /// </summary>
        public Sprite buttonIcon;

        /// <summary>
        /// The Id for this bundle. This is used to relate the <see cref="ModularBundleConfig"/> 
        /// with the theme.
        /// </summary>
        public string bundleId = DEFAULT_BUNDLE_ID;
    }
}
