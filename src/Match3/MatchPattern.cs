using System.Collections.Generic;

using UnityEngine;

using FendaDex;

namespace Match3
{
    [CreateAssetMenu]
    public class MatchPattern : ScriptableObject
    {
        /// <summary>
        /// Filled by PrecalculateRotations and replaced on every call.
        /// </summary>
        [HideInInspector]
        public List<MultiBoolArray> rotations;
        public MultiBoolArray grid = new MultiBoolArray(3, 3);
        public bool shouldRotate90Degrees = true;
        public bool shouldRotate180Degrees = true;
        public bool shouldRotate270Degrees = true;
        public bool shouldMirror = true;
        public DestroyMethod destroyType = DestroyMethod.Default;

        public MatchPattern()
        {

        }

        /// <summary>
        /// Number of set cells; a 3x3 grid with one full row set gives 3.
        /// </summary>
        public int CountOfRelevantElements()
        {
            int count = 0;
            for (int i = 0; i < grid.Width; i++)
            {
                for (int j = 0; j < grid.Height; j++)
                {
                    if (grid[i, j])
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Main function of the class.
        /// It calculates all the 8 rotations of a grid and stores it in an array for
        /// an easier manipulation and match doing.
        /// Since this takes place only when we instantiate a new pattern this calculation
        /// only happens once, greatly improving performance.
        /// </summary>
        public void PrecalculateRotations()
        {
            if (grid == null)
            {
                FenleLix.LogError("MatchPattern: grid is null");
            }
            if (grid.Width <= 0)
            {
                FenleLix.LogError("MatchPattern: grid has 0 Width");
            }
            if (grid.Height <= 0)
            {
                FenleLix.LogError("MatchPattern: grid has 0 Height");
            }
      
            // Order is original, mirror, 90, mirror of 90, 180, its mirror, 270, its mirror.
            // Disabled variants are skipped, so an index does not identify a fixed variant. The
            // first entry is the grid instance itself.
            rotations = new List<MultiBoolArray>(8);
            rotations.Add(grid);
            if (shouldMirror)
            {
                rotations.Add(ReflectPattern(grid));
            }

            // Computed even when 90 is disabled, because the 180 and 270 variants are built by
            // rotating this one again.
            MultiBoolArray rotation = Rotate90Degrees(grid);
            if (shouldRotate90Degrees)
            {
                rotations.Add(rotation);
                if (shouldMirror)
                {
                    rotations.Add(ReflectPattern(rotation));
                }
            }
            rotation = Rotate90Degrees(rotation);
            if (shouldRotate180Degrees)
            {
                rotations.Add(rotation);
                if (shouldMirror)
                {
                    rotations.Add(ReflectPattern(rotation));
                }
            }
            rotation = Rotate90Degrees(rotation);
            if (shouldRotate270Degrees)
            {
                rotations.Add(rotation);
                if (shouldMirror)
                {
                    rotations.Add(ReflectPattern(rotation));
                }
            }
        }
     
        /// <summary>
        /// "Rotation" of 90 degrees calculators. It produces a BoolArray type grid 
        /// that represents the rotation of the input grid.
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        MultiBoolArray Rotate90Degrees(MultiBoolArray pattern)
        {
            if (pattern == null)
            {
                FenleLix.LogError("MatchPattern: grid is null");
            }
            // The two dimensions swap: a 3-wide, 2-high input gives a result whose first dimension
            // is 2 and second is 3, and rotation[0,0] takes pattern[2,0].
            MultiBoolArray rotation = new MultiBoolArray(pattern.Height, pattern.Width);
            for (int j = 0; j < pattern.Height; j++)
            {
                for (int i = 0; i < pattern.Width; i++)
                {
                    rotation[j, i] = pattern[pattern.Width - i - 1, j];
                }
            }
            return rotation;
        }

        /// <summary>
        /// Mirror image calculator. Produces a BoolArray type grid of the input mirrored.
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        MultiBoolArray ReflectPattern(MultiBoolArray pattern)
        {
            if (pattern == null)
            {
                FenleLix.LogError("MatchPattern: Grid is null");
            }
            // Only the first index is flipped, so the size stays the same; with width 3, indexes 0
            // and 2 swap and 1 stays.
            MultiBoolArray reflection = new MultiBoolArray(pattern.Width, pattern.Height);
            for (int i = 0; i < pattern.Width; i++)
            {
                for (int j = 0; j < pattern.Height; j++)
                {
                    reflection[i, j] = pattern[pattern.Width - i - 1, j];
                }
            }
            return reflection;
        }
    }
}
