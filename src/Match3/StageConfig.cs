/*
 * Describes one level: a sparse list of tiles, piece probabilities, goals, treasures, teleports
 * and dynamic balancing values. The sparse tiles are expanded on demand into a full column-major
 * board. The level's JSON form and the id hashed from it are cached in serialized fields, so they
 * persist with the asset until regenerated. Setters for the balancing values write straight
 * through to DynamicBalancing, and the CSV methods export the id, name, moves and balancing values
 * as one row.
 */
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using JsonFx.Serialization;
using Match3.Config;

namespace Match3
{
    [CreateAssetMenu]
    public class StageConfig : ScriptableObject
    {
        public int id;
        public List<TileEntry> gridTiles;
        public List<PieceProbabilityEntry> piecesProbability;
        public int goalPontuation;
        public int numberOfMoves;
        public List<GoalCollectPieceEntry> collectGoals;
        public List<TreasureEntry> collectTreasures;
        public List<TeleportEntry> teleportEntries;
        public DynamicBalancingConfig DynamicBalancing;
        
        [SerializeField]
        bool _isHardLevel = false;

        [SerializeField]
        string _stageJson;

        [SerializeField]
        string _uniqueId;

        public bool isHardLevel { get { return _isHardLevel; } set { _isHardLevel = value; } }
        public string uniqueId { get { return _uniqueId; } set { _uniqueId = value; } }

        List<TileEntry> _fullGridTiles;
        /// <summary>
        /// Built on first read and not rebuilt when gridTiles changes, so call RebuildTiles after
        /// editing tiles.
        /// </summary>
        public List<TileEntry> fullGridTiles
        {
            get
            {
                if (_fullGridTiles == null)
                {
                    RebuildTiles();
                }
                return _fullGridTiles;
            }
        }

        public bool IsHardLevel()
        {
            return _isHardLevel;
        }

        public void SetHardLevel(bool value)
        {
            _isHardLevel = value;
        }
        
        public string GetStageHash()
        {
            return GetGameLevelConfigId();
        }
        
        public bool HasDoubleFruit()
        {
            return DynamicBalancing.DoubleFruitEnabled;
        }

        public void SetDoubleFruit(bool value)
        {
            DynamicBalancing.DoubleFruitEnabled = value;
        }

        public void SetMovesThreshold(int value)
        {
            DynamicBalancing.MovesThreshold = value;
        }

        public void SetDelayedMovesThreshold(int value)
        {
            DynamicBalancing.DelayedMovesThreshold = value;
        }

        public void SetMinimumDropProbability(int value)
        {
            DynamicBalancing.MinimumDropProbability = value;
        }

        public bool HasMissingFruit()
        {
            return DynamicBalancing.MissingFruitEnabled;
        }

        public void SetMissingFruit(bool value)
        {
            DynamicBalancing.MissingFruitEnabled = value;
        }

        /// <summary>
        /// Column-major: if BOARD_HEIGHT were 9, (2, 3) would map to 2 * 9 + 3 = 21, which matches
        /// the order in which RebuildTiles adds tiles.
        /// </summary>
        public int GetGridTileIndex(int x, int y)
        {
            return x * Match3Constants.BOARD_HEIGHT + y;
        }

        public TileEntry GetGridTile(int x, int y) {
            int index = GetGridTileIndex(x, y);
            return fullGridTiles[index];
        }
        
        /// <summary>
        /// Returns the cached JSON unless it is null or empty or regeneration is forced;
        /// StageConfigJsonResolver decides what gets written.
        /// </summary>
        public string GetMinimumJson(bool forceRegenerate = false)
        {
            if(_stageJson == null || _stageJson == string.Empty || forceRegenerate)
            {
                DataWriterSettings settings = new DataWriterSettings(new StageConfigJsonResolver());
                JsonWriter writer = new JsonWriter(settings);
                _stageJson = writer.Write(this);
            }

            return _stageJson;
        }
        
        /// <summary>
        /// The id is the first 8 characters of the MD5 hash of the stage JSON. forceRegenerate is
        /// passed on so the JSON is rebuilt too; without it, a cached JSON made before edits would
        /// give the old id.
        /// </summary>
        public string GetGameLevelConfigId(bool forceRegenerate = false)
        {
            if (_uniqueId == null || _uniqueId == string.Empty || forceRegenerate)
            {
                var minimumJson = GetMinimumJson(forceRegenerate);
                _uniqueId = HashUtils.GetMD5Hash(minimumJson).Substring(0, 8);
            }

            return _uniqueId;
        }

        /// <summary>
        /// Positions are keyed with HashUtils.HashPosition, and a later tile at the same position
        /// replaces an earlier one. Tiles outside the board are left out, and each missing position
        /// gets a new TileEntry with four empty layers.
        /// </summary>
        public void RebuildTiles() {
            var predefinedPositions = new Dictionary<int, TileEntry>();
            _fullGridTiles = new List<TileEntry>();

            foreach (var tile in gridTiles)
            {
                var key = HashUtils.HashPosition(tile.x, tile.y);
                predefinedPositions[key] = tile;
            }

            for (int x = 0; x < Match3Constants.BOARD_WIDTH; x++)
            {
                for (int y = 0; y < Match3Constants.BOARD_HEIGHT; y++)
                {
                    var key = HashUtils.HashPosition(x, y);
                    TileEntry tile = null;

                    if (!predefinedPositions.ContainsKey(key))
                    {
                        tile = new TileEntry(x, y);
                    }
                    else
                    {
                        tile = predefinedPositions[key];
                    }

                    _fullGridTiles.Add(tile);
                }
            }
        }

        public static string FieldsToCSV()
        {
            return string.Format("gameLevelConfigId, stageName, numberOfMoves, hardLevel, {0}",
                DynamicBalancingConfig.FieldsToCSV());
        }

        /// <summary>
        /// Columns follow FieldsToCSV. _uniqueId is written as stored, without being computed, and
        /// name here is the asset's object name.
        /// </summary>
        public string ValuesToCSV()
        {
            return string.Format("{0}, {1}, {2}, {3}, {4}",
                _uniqueId,
                name,
                numberOfMoves,
                _isHardLevel,
                DynamicBalancing.ValuesToCSV());
        }
    }
}
