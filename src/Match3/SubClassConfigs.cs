/*
 * Serializable data types used inside stage configs: float grid positions, tile contents with
 * layer ids and spotlight bitmasks, collect goals, piece probabilities, treasure placements and
 * teleport pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3 {

    [Serializable]
    public class GridPositionF {

        public float x;
        public float y;

        public GridPositionF() {
        }

        public GridPositionF(float x, float y) {
            this.x = x;
            this.y = y;
        }
        
        /// <summary>
        /// The int casts truncate toward zero, so (2.7, -0.5) becomes (2, 0).
        /// </summary>
        public GridPosition ToGridPosition() {
            return new GridPosition((int)x, (int)y);
        }

        /// <summary>
        /// Built from the truncated coordinates, so 1.2 and 1.8 share a hash, while positions that
        /// are equal under Equals also hash alike.
        /// </summary>
        public override int GetHashCode() {
            return (int)x * 31 + (int)y;
        }

        /// <summary>
        /// Expects a GridPositionF: another type throws InvalidCastException, and null throws
        /// NullReferenceException on reading gp.x.
        /// </summary>
        public override bool Equals(object obj) {
            var gp = (GridPositionF)obj;
            return x.Equals(gp.x) && y.Equals(gp.y);
        }

    }

    [Serializable]
    public class TileEntry {

        public List<int> piecesId;

        public bool isSpawner;
        public bool isNoDrinkSpawner;
        public bool isVanish;
        public bool isEmpty;

        public bool isBubbleSpawner;
        public bool isBubbleVanish;

        public int isSpotlightVisual;
        public int isSpotlightInput;

        public int x, y;

        public TileEntry() {
        }

        public TileEntry(int x, int y) {
            this.x = x;
            this.y = y;

            // Four layers, each set to -1, meaning no piece.
            piecesId = new List<int>(4);

            for (int k = 0; k < 4; k++) {
                piecesId.Add(-1);
            }
        }

        public bool AllLayersEmpty() {
            bool allLayersEmpty = true;

            int pCount = piecesId.Count;
            for (int k = 0; k < pCount; k++)
            {
                // A tile with no layers counts as empty.
                allLayersEmpty &= piecesId[k] == -1;
            }
            return allLayersEmpty;
        }

        /// <summary>
        /// True when the tile differs from an empty default in any flag, spotlight mask or layer.
        /// </summary>
        public bool ShouldSerialize() {
            return isSpawner || isNoDrinkSpawner || isVanish || isEmpty || isBubbleSpawner || isBubbleVanish || isSpotlightVisual > 0 || isSpotlightInput > 0 || !AllLayersEmpty();
        }

        /// <summary>
        /// Each step is one bit: an isSpotlightVisual of 5 (binary 101) is on for steps 0 and 2 and
        /// off for step 1.
        /// </summary>
        public bool IsSpotlightVisual(int step) {
            int mask = 1 << step;
            return (isSpotlightVisual & mask) == mask;
        }

        public bool IsSpotlightInput(int step) {
            int mask = 1 << step;
            return (isSpotlightInput & mask) == mask;
        }


    }

	[Serializable]
    public class GoalCollectPieceEntry {

        public int pieceId;
        public int amount;

    }

	[Serializable]
    public class PieceProbabilityEntry {

        public int pieceId;
        public int probability;
        public int limitOnBoard;
        public int randomMultiplier;
    }

    [Serializable]
    public class TreasureEntry {

        public int treasureConfigId;
		public GridPositionF center;
		
		public List<GridPositionF> positions;

		public int rotation;
		public bool flip;

		public GridPositionF dimension;
    }

    [Serializable]
	public class TeleportEntry {
		public GridPositionF teleportIn;
		public GridPositionF teleportOut;
	}

}
