/*
 * Debug control for one in-game booster chosen in the inspector. It steps the stored amount up or
 * down by one, toggles the booster's lock state and logs the amount after each step. OnEnable
 * syncs the lock label with the saved state.
 */
using FendaDex;
using UnityEngine;
using UnityEngine.UI;
using Match3;

namespace Valroren.QA
{
    public class QAInGameBoosterButton : MonoBehaviour
    {
        public BoosterInfo.InGameBoosters booster;
        public Text lockText;

        public void Increase()
        {
            PlayerStatus.UpdateInGameBooster(booster, 1, "QA");
            LogBoosterAmount();
        }

        public void Decrease()
        {
            PlayerStatus.UpdateInGameBooster(booster, -1, "QA");
            LogBoosterAmount();
        }

        public void ToggleLock()
        {
            if (PlayerStatus.IsBoosterLocked(booster))
            {
                PlayerStatus.UnlockBooster(booster);
                lockText.text = "unlocked";
            }
            else
            {
                PlayerStatus.LockBooster(booster);
                // Locking also sets the amount to zero, so a locked booster is left with none,
                // while unlocking leaves the amount as it was.
                PlayerStatus.SetInGameBoosterAmount(booster, 0, "QATools");
                lockText.text = "locked";
            }
        }

        public void LogBoosterAmount()
        {
            FenleLix.Log(booster + " = " + PlayerStatus.GetInGameBoosterAmount(booster));
        }

        void OnEnable()
        {
            lockText.text = PlayerStatus.IsBoosterLocked(booster) == false ? "unlocked" : "locked";
            LogBoosterAmount();
        }
    }
}
