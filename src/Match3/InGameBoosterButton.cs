/*
 * Toggle button for one in-game booster that reads the booster's count and lock state from
 * PlayerStatus. Toggling runs the base toggle action only when the player owns at least one, then
 * clears any tapped board piece and passes the toggle to BoosterController. The button refreshes
 * itself whenever PlayerStatus raises inGameBoosterChanged, which is subscribed in Awake and
 * removed in OnDestroy.
 */
namespace Match3
{
    using UnityEngine;
    using UnityEngine.UI;
    using FendaDex;
    using DG.Tweening;

    [RequireComponent(typeof(Toggle))]
    public class InGameBoosterButton : BoosterButton
    {
        public BoosterInfo.InGameBoosters booster;

        protected override int GetBoosterAmount()
        {
            return PlayerStatus.GetInGameBoosterAmount(booster);
        }

        public override void OnToggle()
        {
            if (PlayerStatus.GetInGameBoosterAmount(booster) > 0)
            {
                DefaultToggleAction();
            }

            VisualBoard.Instance.ResetTappedPiece();
            // BoosterController is told about the toggle whether or not any of the booster are
            // owned.
            BoosterController.Instance.SelectInGameBooster(_boosterUIButton);
        }

        public void Deselect()
        {
            // The toggle is switched off before the base action runs, so that action sees the
            // deselected state.
            _boosterUIButton.isOn = false;
            DefaultToggleAction();
        }

        private void Start()
        {
            Init(PlayerStatus.IsBoosterLocked(booster));
        }

        public void OnValueChange()
        {
            UpdateBoosterAmountAndVisibility(PlayerStatus.IsBoosterLocked(booster));
        }

        public override void Awake()
        {
            base.Awake();
            PlayerStatus.inGameBoosterChanged += OnValueChange;
        }
        private void OnDestroy()
        {
            //Deregister updates
            PlayerStatus.inGameBoosterChanged -= OnValueChange;
        }
    }
}
