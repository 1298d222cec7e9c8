/*
 * Maps screens to ad placement ids for one ad type. The constructor reads that type's JSON string
 * from the networks config and deserializes it once; GetPlacementId then looks screens up in the
 * resulting dictionary.
 */
using System;
using System.Collections.Generic;

namespace FendaDex.Ads.Networks {
	class ScreenPlacementIdMap {
		private readonly Dictionary<string, string> adTypeConfig;

		public ScreenPlacementIdMap (Dictionary<string, string> networksConfig, string adTypeConfigKey, ITPObjectSerializer jsonDeserializer) {
			networksConfig.ThrowIfNull (nameof (networksConfig));
			adTypeConfigKey.ThrowIfNull (nameof (adTypeConfigKey));
			jsonDeserializer.ThrowIfNull (nameof (jsonDeserializer));

			string stringMap;
			// A missing key and an empty string are both rejected before deserialization.
			if (!networksConfig.TryGetValue (adTypeConfigKey, out stringMap) || string.IsNullOrEmpty(stringMap)) {
				var errorMsg = "There is no configuration defined for {0} ad type.".FormatInvariant (adTypeConfigKey);
				throw new ArgumentException (errorMsg);
			}
			adTypeConfig = jsonDeserializer.DeserializeFromJson<Dictionary<string, string>> (stringMap);
		}

		public string GetPlacementId (string screen) {
			screen.ThrowIfNull (nameof (screen));

			string placementId;
			// Screens mapped to an empty placement id throw like unknown screens.
			if (!adTypeConfig.TryGetValue (screen, out placementId) || string.IsNullOrEmpty (placementId)) {
				var errorMsg = "Screen: {0} does not exist in the current configuration".FormatInvariant (screen);
				throw new ArgumentException (errorMsg);
			}
			return placementId;
        }
	}
}
