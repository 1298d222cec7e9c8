/*
 * Picks a piece id at random, weighted by a per-id weight table. The table can be temporarily
 * re-weighted so that one missing piece drops with a minimum percentage chance and one doubled
 * piece drops half the time. GetItem is the entry point. It calls UpdateItemsProbability, which
 * overwrites the dynamic weights in the shared table. It then rolls with WeightRandomize and
 * restores the original weights before returning. Because the dictionary passed in is stored and
 * edited in place, the caller's table is changed while a roll is in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    public class DynamicWeightedRandomPiece
    {
        private readonly Dictionary<int, int> defaultItems;
        private List<int> defaultItemsKeys;
        /// <summary>
        /// Sum of all weights as given at construction; this is the roll range used when no dynamic
        /// piece is requested.
        /// </summary>
        private readonly int defaultWeightSum;
        private int minDropProbability;

        private const float DOUBLE_FRUIT_PROBABILITY = 0.5f;

        public DynamicWeightedRandomPiece(Dictionary<int, int> defaultItems, int minDropProbability = 0)
        {
            this.defaultItems = defaultItems;
            this.minDropProbability = minDropProbability;

            foreach (int v in this.defaultItems.Values)
            {
                defaultWeightSum += v;
            }

            defaultItemsKeys = new List<int>();
            foreach (int k in defaultItems.Keys)
            {
                defaultItemsKeys.Add(k);
            }
        }

        private int GetDefaultRandomPieceId(int seed = -1)
        {
            return WeightRandomize(defaultItems, defaultWeightSum, seed);
        }

        /// <summary>
        /// Rolls a number in [0, weightSum) and walks the keys, subtracting each weight until the
        /// roll falls inside one. For example, weights {1:10, 2:30} with a roll of 25 skip key 1
        /// (25 becomes 15) and return key 2.
        /// </summary>
        private static int WeightRandomize(IDictionary<int, int> items, int weightSum, int seed = -1)
        {
            if (seed != -1)
            {
                // A seed other than -1 reseeds Unity's global random state, which also changes
                // every later UnityEngine.Random call elsewhere.
                UnityEngine.Random.InitState(seed);
            }
            
            int random = UnityEngine.Random.Range(0, weightSum);

            foreach (int key in items.Keys)
            {
                if (random < items[key])
                {
                    return key;
                }
                random -= items[key];
            }

            // Reached only when the roll is not covered by the weights in items, which happens
            // when weightSum exceeds their total.
            return 0;
        }

        //Missing Weight = final probability/(1-final probability) * default weight sum (without dynamic items)
        public void UpdateItemsProbability(int missingPieceId, int doubledPieceId, out int originalMissingWeight, out int originalDoubleWeight, out int dynamicWeightSum)
        {
            // This local sum shadows the field and covers only the pieces that are neither missing
            // nor doubled.
            int defaultWeightSum = 0;
            float finalMissingProb = minDropProbability / 100.0f;
            int doubleFruitsWeight = 0;
            int missingFruitWeight = 0;

            // -1 signals that the id was not found among the keys, which tells GetItem that there
            // is nothing to restore.
            originalMissingWeight = -1;
            originalDoubleWeight = -1;
            foreach (int pieceId in defaultItemsKeys)
            {
                if (missingPieceId == pieceId)
                {
                    originalMissingWeight = defaultItems[pieceId];
                    continue;
                }
                else if (doubledPieceId == pieceId)
                {
                    originalDoubleWeight = defaultItems[pieceId];
                    continue;
                }

                defaultWeightSum += defaultItems[pieceId];
            }

            if (doubledPieceId != -1 && missingPieceId != -1)
            {
                // With minDropProbability 20 and 300 weight of other pieces, p is 0.2: the
                // numerator is 0.5 × (75 + 300) = 187.5 and the denominator is 0.5 − 0.125 =
                // 0.375. That gives a doubled weight of 500 and a missing weight of 0.2 × 800 /
                // 0.8 = 200. Of the total 1000, the doubled piece then gets 50% and the missing
                // piece 20%.
                doubleFruitsWeight = Mathf.RoundToInt((
                    (DOUBLE_FRUIT_PROBABILITY * (((finalMissingProb * defaultWeightSum) / (1 - finalMissingProb)) + defaultWeightSum)) /
                    (DOUBLE_FRUIT_PROBABILITY - ((finalMissingProb * DOUBLE_FRUIT_PROBABILITY) / (1 - finalMissingProb)))
                    ));
                missingFruitWeight = Mathf.RoundToInt((finalMissingProb * (doubleFruitsWeight + defaultWeightSum)) / (1 - finalMissingProb));
            }
            else if (missingPieceId != -1) //Just update missing piece
            {
                // With 300 weight of other pieces and 20%, the missing weight is 300 × 0.2 / 0.8 =
                // 75, which is 75 of 375, or 20%.
                missingFruitWeight = Mathf.RoundToInt((defaultWeightSum * finalMissingProb) / (1 - finalMissingProb));
            }
            else if (doubledPieceId != -1) //Just update double fruit piece
            {
                // Halving and doubling cancel, so the doubled piece gets a weight equal to the
                // other pieces' sum, which is a 50% share.
                doubleFruitsWeight = Mathf.RoundToInt((defaultWeightSum * DOUBLE_FRUIT_PROBABILITY) / DOUBLE_FRUIT_PROBABILITY);
            }

            // This sum is the roll range for GetItem, so it must match the weights now stored in
            // the table.
            dynamicWeightSum = defaultWeightSum + doubleFruitsWeight + missingFruitWeight;
            
            //Overwrite the weight of the dynamic pieces
            if (doubledPieceId != -1 && defaultItemsKeys.Contains(doubledPieceId))
            {
                defaultItems[doubledPieceId] = doubleFruitsWeight;
            }
            if (missingPieceId != -1 && defaultItemsKeys.Contains(missingPieceId))
            {
                defaultItems[missingPieceId] = missingFruitWeight;
            }
        }

        /// <summary>
        /// With both ids at -1, the roll uses the untouched table; otherwise the table is
        /// re-weighted, rolled and then restored, so each call is independent.
        /// </summary>
        public int GetItem(int missingPieceId = -1, int doubledPieceId = -1, int seed = -1)
        {
            if (missingPieceId == -1 && doubledPieceId == -1)
            {
                return GetDefaultRandomPieceId(seed);
            }
            else
            {
                int originalMissingWeight = -1;
                int originalDoubleWeight = -1;
                int weightSum;

                UpdateItemsProbability(missingPieceId, doubledPieceId, out originalMissingWeight, out originalDoubleWeight, out weightSum);
                int newPiece = WeightRandomize(defaultItems, weightSum, seed);

                //Set the default items back
                if (originalMissingWeight > -1)
                {
                    defaultItems[missingPieceId] = originalMissingWeight;
                }

                if (originalDoubleWeight > -1)
                {
                    defaultItems[doubledPieceId] = originalDoubleWeight;
                }

                return newPiece;
            }
        }
    }
}
