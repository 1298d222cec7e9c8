/*
 * Defines one treasure type: its id, grid dimension, prefab and HUD icon.
 */
using UnityEngine;

namespace Match3 {
    [CreateAssetMenu()]
	public class TreasureConfig : ScriptableObject {

		public int id;
		public GridPositionF dimension;
        public GameObject prefab;
		public Sprite hudIcon;


	}

}
