/*
 * Drives one pre-game booster toggle. The count comes from the player's stored pre-game booster
 * amounts, and the lock state decides which icons show and whether the toggles can be used. Start
 * reads remote config to choose between the new and legacy lock visuals before calling Init. Each
 * preGameBoosterChanged notification, subscribed in Awake and removed in OnDestroy, refreshes the
 * visuals.
 */
using Valroren;
using Valroren.RemoteConfig;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

namespace Match3 {
    
    [RequireComponent(typeof(Toggle))]
    public class PreGameBoosterButton : BoosterButton {
        
        public BoosterInfo.PreGameBoosters booster;

        public Image DisabledIcon;

        private bool enableNewBoosters;
        
        protected override int GetBoosterAmount() {
            return PlayerStatus.GetPreGameBoosterAmount(booster);
        }
        
        public override void OnToggle() {
            // Toggling does nothing while the player owns none of this booster.
            if (PlayerStatus.GetPreGameBoosterAmount(booster) > 0) {
                DefaultToggleAction();
            }
        }

        public void OnValueChange() {
            UpdateBoosterAmountAndVisibility(PlayerStatus.IsBoosterLocked(booster));
        }
        
        public override void Awake() {
            base.Awake();
            PlayerStatus.preGameBoosterChanged += OnValueChange;
        }
        
        protected override void UpdateBoosterAmountAndVisibility(bool isLocked) {
            // New boosters show DisabledIcon and lock the availability toggle, while legacy ones
            // show lockedIcon and lock the booster button. Both paths hide the layout icon and
            // lock this object's own Toggle.
            if (enableNewBoosters) {
                DisabledIcon.gameObject.SetActive(isLocked);
                availableStatus.GetComponent<Toggle>().interactable = !isLocked;
            } else {
                lockedIcon.SetActive(isLocked);
                _boosterUIButton.interactable = !isLocked;
            }

            layoutIcon.gameObject.SetActive(!isLocked);
            gameObject.GetComponent<Toggle>().interactable = !isLocked;
            
            UpdateBoosterAmount(isLocked);
          
        }

        private void Start() {
            // A missing config value becomes an empty string before it is parsed.
            var isNewBoosters = BoosterRemoteConfig.GetConfig().enableNewBoosters ?? string.Empty;
            enableNewBoosters = StringUtils.ToBool(isNewBoosters);
            
            Init(PlayerStatus.IsBoosterLocked(booster));
        }
        
        private void OnDestroy() {
            PlayerStatus.preGameBoosterChanged -= OnValueChange;
        }
    }
}
