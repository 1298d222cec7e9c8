/*
 * Tracks how far drink goal pieces are from the nearest vanish point, for analytics. Init stores
 * the board graph, sets the not-yet-spawned count, estimates a per-drink distance for those and
 * registers drinks already on the board; move and collect calls then keep spawnedDrinks keyed by
 * each drink's current cell and move collected ones to collectedDrinks. The two sum methods give
 * the current and the initial total distance, each counting not-spawned drinks at the same
 * estimate. The update methods do nothing while disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3;
using Match3.StageEditor;
using FendaDex;
using UnityEngine;

namespace Valroren.Analytics {
    public class DrinkGoalProgress {
        /// <summary>
        /// Drinks on the board, keyed by the cell each currently occupies; an entry moves to a new
        /// key when its drink moves.
        /// </summary>
        private readonly Dictionary<GridPosition, DrinkProgressEntry> spawnedDrinks;
        public int NotSpawnedDrinks { get => notSpawnedDrinks; }
        /// <summary>
        /// Drinks still to appear: starts at the goal total, drops by one per registered drink and
        /// is clamped at zero.
        /// </summary>
        private int notSpawnedDrinks;
        public double NotSpawnedDrinkDistance { get => notSpawnedDrinkDistance; }
        /// <summary>
        /// Estimated distance for one not-yet-spawned drink, computed once in Init.
        /// </summary>
        private double notSpawnedDrinkDistance;
        public Dictionary<GridPosition, DrinkProgressEntry> SpawnedDrinks { get => spawnedDrinks; }

        /// <summary>
        /// Collected entries keep their InitialDistance, so they still count in the initial sum.
        /// </summary>
        private readonly List<DrinkProgressEntry> collectedDrinks;
        private bool enabled = true;
        /// <summary>
        /// Set only by Init; every distance lookup goes through it, so Init must run before any
        /// distance is requested.
        /// </summary>
        private Match3BoardGraph boardToGraph;
        public List<DrinkProgressEntry> CollectedDrinks { get => collectedDrinks; }

        public DrinkGoalProgress() {
            spawnedDrinks = new Dictionary<GridPosition, DrinkProgressEntry>();
            collectedDrinks = new List<DrinkProgressEntry>();
        }

        /// <summary>
        /// Order matters: boardToGraph must be stored before the distance calls, and drinks already
        /// on the board are registered before their distances are filled in. E.g. totalDrinkGoals 5
        /// with 2 drinks on board leaves notSpawnedDrinks at 3.
        /// </summary>
        public void Init(int totalDrinkGoals, Match3BoardGraph boardGraph) {
            boardToGraph = boardGraph;
            notSpawnedDrinks = totalDrinkGoals;
            notSpawnedDrinkDistance = GetNotSpawnedDrinkDistanceToVanisher();
            UpdateDrinksOnBoard();

            // Entries created by UpdateDrinksOnBoard start at zero distance; this loop sets both
            // distances from each drink's starting cell.
            foreach (GridPosition spawnedDrinkPosition in spawnedDrinks.Keys) {
                DrinkProgressEntry entry = spawnedDrinks[spawnedDrinkPosition];
                entry.InitialDistance = GetShortestDistanceToVanisher(spawnedDrinkPosition);
                entry.CurrentDistance = entry.InitialDistance;
            }
        }
        
        /// <summary>
        /// Registers a drink appearing at startPosition with zero distances and counts it as
        /// spawned; a position already tracked is logged and ignored.
        /// </summary>
        public void UpdateDrinkPosition(GridPosition startPosition) {
            if (!enabled) {
                return;
            }

            if (spawnedDrinks.ContainsKey(startPosition)) {
                FenleLix.LogError(string.Format("DrinkGoalProgress: adding new drink to the board ({0}), but it's already there!", startPosition));
                return;
            }

            DrinkProgressEntry entry = new DrinkProgressEntry();
            spawnedDrinks.Add(startPosition, entry);
            DecreaseNotSpawnedDrinksCounter();
        }

        /// <summary>
        /// Handles a drink moving from oldPos to newPos. A tracked drink keeps its entry under the
        /// new key; an untracked oldPos means the drink just entered the board, so a new entry is
        /// created and counted as spawned.
        /// </summary>
        public void UpdateDrinkPosition(GridPosition newPos, GridPosition oldPos) {
            if (!enabled) {
                return;
            }

            if (spawnedDrinks.ContainsKey(oldPos)) {
                if (newPos == oldPos) {
                    return;
                }

                DrinkProgressEntry originalEntry = spawnedDrinks[oldPos];
                spawnedDrinks.Remove(oldPos);
                // An existing entry at newPos is logged and then replaced by the moving drink's
                // entry.
                if (spawnedDrinks.ContainsKey(newPos)) {
                    FenleLix.LogError(string.Format(
                        "DrinkGoalProgress: spawnedDrinks already contains key at old polition {0} and new position {1}",
                        oldPos, newPos));
                }
                spawnedDrinks[newPos] = originalEntry;
            } else {
                // When the cell at y + 1 is a spawner, the distance is measured from that spawner
                // cell, e.g. oldPos (3, 4) becomes (3, 5).
                bool newDrinkSpawned = LogicalBoard.Instance.IsSpawner(oldPos.x, oldPos.y + 1);
                if (newDrinkSpawned) {
                    oldPos.y += 1;
                }
                DrinkProgressEntry newEntry;
                // Without a board graph, meaning Init has not run, the entry keeps zero distances.
                if (boardToGraph != null) {
                    newEntry = new DrinkProgressEntry {
                        InitialDistance = GetShortestDistanceToVanisher(oldPos),
                    };
                    newEntry.CurrentDistance = newEntry.InitialDistance;
                } else {
                    newEntry = new DrinkProgressEntry();
                }

                spawnedDrinks.Add(newPos, newEntry);
                DecreaseNotSpawnedDrinksCounter();
            }
        }

        /// <summary>
        /// Zeroes the drink's current distance and moves its entry from spawnedDrinks to
        /// collectedDrinks; an unknown position is only logged.
        /// </summary>
        public void CollectDrink(GridPosition finalPos) {
            if (!enabled) {
                return;
            }

            if (spawnedDrinks.TryGetValue(finalPos, out DrinkProgressEntry entry)) {
                entry.CurrentDistance = 0;
                collectedDrinks.Add(entry);
                spawnedDrinks.Remove(finalPos);
            } else {
                FenleLix.LogError("DrinkGoalProgress: tried to collect a drink that is not spawned!? (drink position: " + finalPos + ")");
            }
        }

        public void DebugStatus() {
            System.Text.StringBuilder toPrint = new System.Text.StringBuilder("Spawned drinks:\n");
            foreach (KeyValuePair<GridPosition,DrinkProgressEntry> entry in spawnedDrinks) {
                toPrint.Append(string.Format("Current Position: {0}, Initial Distance: {1}, Current Distance: {2}\n",
                    entry.Key, entry.Value.InitialDistance, entry.Value.CurrentDistance));
            }
            toPrint.Append("Collected drinks:\n");
            foreach (DrinkProgressEntry entry in collectedDrinks) {
                toPrint.Append(string.Format("Initial Distance: {0}, Current Distance: {1}\n",
                    entry.InitialDistance, entry.CurrentDistance));
            }
            Debug.Log(toPrint);

            toPrint = new System.Text.StringBuilder(string.Format("Not spawned: {0}. Distance per drink: {1}", notSpawnedDrinks, notSpawnedDrinkDistance));
            Debug.Log(toPrint);
        }

        /// <summary>
        /// Recomputes and stores CurrentDistance for each spawned drink, so the call updates the
        /// entries; collected drinks add nothing, and the assert does not stop the computation
        /// while disabled. Example: spawned drinks at 3 and 5 plus 2 not spawned at 1.6 each give 3
        /// + 5 + 3.2 = 11.2.
        /// </summary>
        public double GetSumMinClosestDistanceToVanisher() {
            FenleLix.Assert(enabled, "DrinkGoalProgress: drink updates are disabled!");

            double result = 0;
            foreach (GridPosition spawnedDrink in spawnedDrinks.Keys) {
                DrinkProgressEntry entry = spawnedDrinks[spawnedDrink];
                entry.CurrentDistance = GetShortestDistanceToVanisher(spawnedDrink);
                result += entry.CurrentDistance;
            }

            result += notSpawnedDrinks != 0 ? notSpawnedDrinks * notSpawnedDrinkDistance : 0;
            return result;
        }
        
        /// <summary>
        /// Sums the stored starting distances of spawned and collected drinks plus the not-spawned
        /// estimate, without recomputing any distance.
        /// </summary>
        public double GetSumInitialMinDistanceToVanisher() {
            FenleLix.Assert(enabled, "DrinkGoalProgress: drink updates are disabled!");

            double result = 0;
            foreach (DrinkProgressEntry entry in spawnedDrinks.Values) {
                result += entry.InitialDistance;
            }
            foreach (DrinkProgressEntry entry in collectedDrinks) {
                result += entry.InitialDistance;
            }
            result += notSpawnedDrinks != 0 ? notSpawnedDrinks * notSpawnedDrinkDistance : 0;

            return result;
        }

        public void Disable() {
            enabled = false;
        }

        public void Enable() {
            enabled = true;
        }

        /// <summary>
        /// Averages probability-weighted distances over spawners that can spawn drinks. Example:
        /// chances 0.5 and 0.2 at distances 4 and 6 give (0.5 * 4 + 0.2 * 6) / 2 = 1.6. Returns -1
        /// with no spawners and 0 when no spawner has a positive chance.
        /// </summary>
        public double GetNotSpawnedDrinkDistanceToVanisher() {
            double result = 0;
            List<GridPosition> spawners = LogicalBoard.Instance.spawnerPoints;
            
            if (spawners.Count == 0) {
                FenleLix.LogError("DrinkGoalProgress - there should be at least 1 spawner point!");
                return -1;
            }
            
            List<double> distanceOver100Result = new List<double>(spawners.Count);
            foreach (GridPosition spawner in spawners) {
                float drinkProbability = GetDrinkProbability(spawner);
                if (drinkProbability > 0) {
                    double distance = GetShortestDistanceToVanisher(spawner);
                    distanceOver100Result.Add(distance);
                    result += drinkProbability * distance;
                }
            }

            if (distanceOver100Result.Count > 0) {
                result /= distanceOver100Result.Count;
            }

            return result;
        }

        /// <summary>
        /// Takes the minimum graph distance from drinkPosition to any vanish point; with no vanish
        /// points it returns positive infinity.
        /// </summary>
        public double GetShortestDistanceToVanisher(GridPosition drinkPosition) {
            double shortestDistance = Double.PositiveInfinity;
            double distance = 0;
            foreach (GridPosition vanisherPoint in LogicalBoard.Instance.vanishPoints) {
                distance = boardToGraph.GetDistanceBetweenTiles(drinkPosition.x, drinkPosition.y, vanisherPoint.x, vanisherPoint.y);
                if (distance <= shortestDistance) {
                    shortestDistance = distance;
                }
            }

            return shortestDistance;
        }

        /// <summary>
        /// Clamps at zero after logging, so registering more drinks than the goal total never makes
        /// the count negative.
        /// </summary>
        private void DecreaseNotSpawnedDrinksCounter() {
            notSpawnedDrinks--;
            if (notSpawnedDrinks < 0) {
                FenleLix.LogError("DrinkGoalProgress: notSpawnedDrinks can not be lesser than zero");
                notSpawnedDrinks = 0;
            }
        }

        /// <summary>
        /// Turns the configured juice probability, a whole percentage, into a fraction: 40 becomes
        /// 0.4. It is 0 when the stage has no juice entry or the spawner tile is marked as a
        /// no-drink spawner.
        /// </summary>
        private float GetDrinkProbability(GridPosition spawner) {
            LogicalBoard board = LogicalBoard.Instance;
            StageConfig stageConfig = board.stageConfig;
            TileEntry tileEntryNeighbor = stageConfig.GetGridTile(spawner.x, spawner.y);
            PieceProbabilityEntry probabilityConfigEntry = stageConfig.piecesProbability.FirstOrDefault(x => x.pieceId == board.piecesConfig.JuiceId);
            int probability = probabilityConfigEntry == null ? 0 : probabilityConfigEntry.probability;
            float result = (tileEntryNeighbor.isNoDrinkSpawner ? 0 : probability) / 100f;
            return result;
        }

        /// <summary>
        /// Goes through the single-position UpdateDrinkPosition, which also lowers the not-spawned
        /// count for each drink found.
        /// </summary>
        private void UpdateDrinksOnBoard() {
            LogicalBoard board = LogicalBoard.Instance;
            List<GridPosition> drinks = board.FetchOnBoardDrinksPositions();
            foreach (GridPosition drink in drinks) {
                UpdateDrinkPosition(drink);
            }
        }
    }
}
