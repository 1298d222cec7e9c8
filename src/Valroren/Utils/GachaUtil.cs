/*
 * Picks one option by weight. Options with zero or negative weight are dropped, and the rest go to
 * a weighted picker seeded from one shared System.Random. The result is null when no option is
 * eligible or the picker returns nothing.
 */
using System;
using System.Collections.Generic;
using FendaDex;
using UnityEngine;

namespace Valroren.Utils
{
    public class GachaUtil
    {
        private static readonly System.Random seedSource = new System.Random();

        public static GachaOption DrawItem(List<GachaOption> gachaOptions)
        {
            // Options are keyed by instance, so adding the same GachaOption object twice makes Add
            // throw.
            var weightedItems = new Dictionary<GachaOption, int>();
            foreach(GachaOption option in gachaOptions)
            {
                if (option.weight > 0)
                {
                    weightedItems.Add(option, option.weight);
                }
            }

            if (weightedItems.Count == 0)
            {
                return null;
            }

            FendaDex.GarroNor.WeightedRandom random = new FendaDex.GarroNor.WeightedRandom(weightedItems);

            // A new seed is drawn on each call, so repeated draws differ.
            var seed = seedSource.Next();
            var result = random.GetItem(seed);

            if (result == null)
            {
                return null;
            }

            return (GachaOption) result;
        }
    }
}
