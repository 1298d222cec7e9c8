/*
 * Keeps a HUD text in step with one currency by subscribing, while enabled, to that currency's
 * change event and redrawing on each notification. OnEnable picks the event for the selected
 * currency and draws the current value at once. OnDisable removes every handler it might have
 * added, so a disable and enable cycle leaves no duplicate subscriptions.
 */
using Match3;
using CityBuilding;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.CityBuilding
{
    /// <summary>
    /// A counter of the top bar: the player's coins or lives from PlayerStatus, or the shells of HUDShellsManager.
    /// </summary>
    public class HUDCurrencyCounter : MonoBehaviour
    {
        public enum Currency
        {
            Coins,
            Shells,
            Lives
        }

        public Currency currency;
        public Text counterText;

        private HUDShellsManager _shellsManager;

        public void UpdateCounter()
        {
            counterText.text = GetValue().ToString();
        }

        private int GetValue()
        {
            switch (currency)
            {
                case Currency.Shells:
                    // Shells come from the manager cached in OnEnable; before enable or after
                    // disable they fall back to PlayerStatus.
                    return _shellsManager != null ? _shellsManager.CurrentShells : PlayerStatus.GetCurrentShells();
                case Currency.Lives:
                    return PlayerStatus.GetCurrentLives();
                default:
                    return PlayerStatus.GetCurrentSC();
            }
        }

        /// <summary>
        /// Adapts the lives event's signature; the passed count is ignored and the value is read
        /// again through GetValue.
        /// </summary>
        private void OnLivesChanged(int lives)
        {
            UpdateCounter();
        }

        #region MonoBehaviour

        private void OnEnable()
        {
            switch (currency)
            {
                case Currency.Shells:
                    _shellsManager = HUDShellsManager.instance;
                    _shellsManager.OnUpdateShells += UpdateCounter;
                    break;
                case Currency.Lives:
                    PlayerStatus.currentLivesChanged += OnLivesChanged;
                    break;
                default:
                    PlayerStatus.SCChanged += UpdateCounter;
                    break;
            }

            UpdateCounter();
        }

        private void OnDisable()
        {
            if (_shellsManager != null)
            {
                _shellsManager.OnUpdateShells -= UpdateCounter;
                _shellsManager = null;
            }

            // Both PlayerStatus handlers are removed whatever the currency, because removing a
            // delegate that was never added does nothing.
            PlayerStatus.currentLivesChanged -= OnLivesChanged;
            PlayerStatus.SCChanged -= UpdateCounter;
        }

        #endregion
    }
}
