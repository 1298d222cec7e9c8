/*
 * Serializable balancing settings with value equality and CSV export. Equals compares four fields
 * and ignores MinimumDropProbability, while both CSV methods emit all five fields in the same
 * order.
 */
using System;

namespace Match3.Config
{
    [Serializable]
    public class DynamicBalancingConfig
    {
        public int MovesThreshold;
        public int DelayedMovesThreshold;
        public bool MissingFruitEnabled;
        public bool DoubleFruitEnabled;

        // Probability for fruit to drop without using dynamic balancing.
        public int MinimumDropProbability;

        /// <summary>
        /// Null, or any object that is not a DynamicBalancingConfig, compares unequal.
        /// </summary>
        public override bool Equals( object obj )
        {
            DynamicBalancingConfig otherConfig = obj as DynamicBalancingConfig;
            if (otherConfig == null)
            {
                return false;
            }
            return MovesThreshold == otherConfig.MovesThreshold &&
                   DelayedMovesThreshold == otherConfig.DelayedMovesThreshold &&
                   MissingFruitEnabled == otherConfig.MissingFruitEnabled &&
                   DoubleFruitEnabled == otherConfig.DoubleFruitEnabled;
        }

        /// <summary>
        /// The header order matches ValuesToCSV, so one header line followed by value lines forms a
        /// table.
        /// </summary>
        public static string FieldsToCSV()
        {
            return "MissingFruitEnabled, DoubleFruitEnabled, MovesThreshold, DelayedMovesThreshold, MinimumDropProbability";
        }

        public string ValuesToCSV()
        {
            return string.Format("{0}, {1}, {2}, {3}, {4}", MissingFruitEnabled, DoubleFruitEnabled, MovesThreshold, DelayedMovesThreshold, MinimumDropProbability);
        }
    }
}
