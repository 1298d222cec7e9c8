/*
 * Picks an item at random with a probability proportional to its integer weight. The generic class
 * keeps the positive-weight entries in dictionary enumeration order and walks them with a roll
 * below the total weight. The non-generic class converts an untyped dictionary's values to int and
 * delegates to WeightedRandom<object>.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FendaDex.GarroNor
{
    public class WeightedRandom<T>
    {
        private const int RANDOM_SEED = -1;

        private static readonly Random sharedRandom = new Random();

        private readonly List<KeyValuePair<T, int>> entries = new List<KeyValuePair<T, int>>();
        private readonly int totalWeight;

        public WeightedRandom(IDictionary<T, int> weights)
        {
            weights.ThrowIfNull("weights");

            foreach (var weight in weights)
            {
                if (weight.Value > 0)
                {
                    entries.Add(weight);
                    totalWeight += weight.Value;
                }
            }
        }

        /// <summary>
        /// Returns default(T) when there are no positive weights. With {A: 1, B: 3} the total is 4;
        /// roll 2 is not below 1, so it drops to 1 and lands on B, which means A wins one roll in
        /// four. Any seed other than -1 builds a fresh Random, so the same seed repeats the pick.
        /// </summary>
        public T GetItem(int seed = RANDOM_SEED)
        {
            if (totalWeight <= 0)
            {
                return default(T);
            }

            int roll = seed == RANDOM_SEED ? sharedRandom.Next(totalWeight) : new Random(seed).Next(totalWeight);
            foreach (var entry in entries)
            {
                if (roll < entry.Value)
                {
                    return entry.Key;
                }
                roll -= entry.Value;
            }
            return entries[entries.Count - 1].Key;
        }
    }

    public class WeightedRandom
    {
        private readonly WeightedRandom<object> weightedRandom;

        public WeightedRandom(IDictionary weights)
        {
            weights.ThrowIfNull("weights");

            Dictionary<object, int> objectWeights = new Dictionary<object, int>();
            foreach (DictionaryEntry entry in weights)
            {
                objectWeights[entry.Key] = Convert.ToInt32(entry.Value);
            }
            weightedRandom = new WeightedRandom<object>(objectWeights);
        }

        public object GetItem(int seed = -1)
        {
            return weightedRandom.GetItem(seed);
        }
    }
}
