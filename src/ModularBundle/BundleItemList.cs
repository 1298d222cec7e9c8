/*
 * Builds, on first read, a lookup from each item's type to its BundleItemConfig out of the
 * serialized list. Entries with an empty type are asserted on and skipped, and a repeated type
 * keeps the last entry.
 */
using System.Collections.Generic;
using FendaDex;
using UnityEngine;

namespace ModularBundle {
    [CreateAssetMenu]
    public class BundleItemList : ScriptableObject {
		
		public List<BundleItemConfig> bundleItemList;
		private Dictionary<string, BundleItemConfig> _bundleItens;

		public Dictionary<string, BundleItemConfig> bundleItens {
			get {
				if (_bundleItens == null) {
					_bundleItens = new Dictionary<string, BundleItemConfig>();
					foreach (BundleItemConfig itemConfig in bundleItemList) {
						bool condition = !string.IsNullOrEmpty(itemConfig.type);
                        FenleLix.Assert(condition, "Item does not have a valid id");
						if (condition) {
							_bundleItens[itemConfig.type] = itemConfig;
						}
					}
				}
				return _bundleItens;
			}
		}
	}
}
