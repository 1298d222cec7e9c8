/*
 * Indexes the treasure configs by id, building the map on first access. Each id is checked against
 * -1 with an assertion, and a later treasure with a repeated id replaces the earlier one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Match3 {
    [CreateAssetMenu()]
	public class TreasureConfigList : ScriptableObject {

		public List<TreasureConfig> treasures;

        Dictionary<int, TreasureConfig> _knownTreasures;

		public Dictionary<int, TreasureConfig> knownTreasures {
			get {
                if (_knownTreasures == null) {
                    _knownTreasures = new Dictionary<int, TreasureConfig>();
                    foreach (var e in treasures) {
                        FendaDex.FenleLix.Assert(e.id != -1, "treasure id is not defined");
                        _knownTreasures[e.id] = e;
                    }
                }
                return _knownTreasures;
			}
		}

	}

}
