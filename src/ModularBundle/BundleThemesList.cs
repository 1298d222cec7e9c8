/*
 * Builds, on first read, a lookup from bundleId to theme out of themesList, asserting on and
 * skipping themes with an empty id. A repeated id keeps the last theme.
 */
using System.Collections.Generic;
using FendaDex;
using UnityEngine;

namespace ModularBundle {
    /// <summary>
    /// Holds an array with all the <see cref="BundleThemeConfig"/> for the game.
    /// </summary>
    [CreateAssetMenu]
    public class BundleThemesList : ScriptableObject {
		public List<BundleThemeConfig> themesList;

		private Dictionary<string, BundleThemeConfig> _themes;
		public Dictionary<string, BundleThemeConfig> themes {
			get {
				// The lookup is built only once, so changes to themesList after the first read are
				// not reflected.
				if(_themes == null) {
					_themes = new Dictionary<string, BundleThemeConfig>();
					foreach (BundleThemeConfig themeConfig in themesList) {
						bool condition = !string.IsNullOrEmpty(themeConfig.bundleId);
						FenleLix.Assert(condition, "Theme does not have a valid id");
						if(condition) {
							_themes[themeConfig.bundleId] = themeConfig;
						}
					}
				}
				return _themes;
			}
		}
    }
}
