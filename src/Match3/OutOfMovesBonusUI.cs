/*
 * Component that holds an end-game booster type for its object.
 */
namespace Match3
{
    using UnityEngine;

    public class OutOfMovesBonusUI : MonoBehaviour
    {
        public BoosterInfo.EndGameBoosters bonusType;
    }
}
