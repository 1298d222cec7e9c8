/*
 * Debug control for one pre-game booster picked in the inspector. It raises or lowers the stored
 * amount by one and logs the result, and it flips the lock state. OnEnable brings the lock label
 * in line with what is saved.
 */
using FendaDex;
using UnityEngine;
using UnityEngine.UI;
using Match3;

namespace Valroren.QA
{
    public class QAPreGameBoosterButton : MonoBehaviour
    {
        public BoosterInfo.PreGameBoosters booster;
        public Text lockText;

        public void Increase()
        {
            PlayerStatus.UpdatePreGameBooster(booster, 1, "QA");
            LogBoosterAmount();
        }

        public void Decrease()
        {
            PlayerStatus.UpdatePreGameBooster(booster, -1, "QA");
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
                // Zeroing on lock means a booster locked here holds no stock, and unlocking does
                // not restore the old amount.
                PlayerStatus.SetPreGameBoosterAmount(booster, 0, "QA");
                lockText.text = "locked";
            }
        }

        public void LogBoosterAmount()
        {
            FenleLix.Log(booster + " = " + PlayerStatus.GetPreGameBoosterAmount(booster));
        }

        void OnEnable()
        {
            lockText.text = PlayerStatus.IsBoosterLocked(booster) == false ? "unlocked" : "locked";
            LogBoosterAmount();
        }
    }
}
