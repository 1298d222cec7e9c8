/*
 * Holds the editable settings of one piece type: its ids, visuals, board layer, behaviour flags,
 * destroy method and goal type, which PieceConfig reads to index and select pieces.
 */
using UnityEngine;

namespace Match3 {
    [CreateAssetMenu()]
    public class PieceConfigEntry : ScriptableObject {

        public enum PieceGoalType {
            Default,
            Automatic,
            NotCollectable
        }

        /// <summary>
        /// Because this field is declared here, it hides the inherited object name, so
        /// PieceConfig's name checks read this string.
        /// </summary>
        public string name;
        public string goalAnalyticsName;

        [Tooltip("Should be unique")]
        public int id = -1;

        [Tooltip("id from the piece that will replace this piece when it is destroyed")]
        public int replaceOnDestroy = -1;
        
        [Tooltip("id for match checking, \r\ne.g. a bomb piece should use the same matchable id " +
            "from the normal one with the same color ")]
        public int matchableId = -1;
        
        public Sprite hudIcon;
        public GameObject prefab;

        public int layer;
    
        public bool swappable;
        public bool matchable;
        public bool gravity;
        public bool destructible;
        public bool adjacentDestructible;
        public bool isBubble;
        public bool vanish;
        public bool shufflable;
        public bool special;
        public bool isBasic;

        public bool canDestroyAdjacencies = true;
	
        public DestroyMethod destroyMethod = DestroyMethod.Default;
        public PieceGoalType goalType = PieceGoalType.Default;

        /// <summary>
        /// Hashing by id makes entries with the same id hash alike; Equals is not overridden, so
        /// equality stays by reference.
        /// </summary>
        public override int GetHashCode() {
            return id;
        }
        
    }

}
