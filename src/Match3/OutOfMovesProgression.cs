/*
 * Serializable settings: a more-moves amount (default 5), an unlock level and a list of bonus UI
 * entries.
 */
namespace Match3
{
    using System.Collections.Generic;
    using UnityEngine;

    [System.Serializable]
    public class OutOfMovesProgression
    {
        public int moreMovesAmount = 5;
        public int levelOfUnlock;
        public List<OutOfMovesBonusUI> bonus;
    }
}
