/*
 * Opens the settings popup through the screen manager, hosting its own singleton on a GameObject
 * created on first access. ShowSettings does nothing when the settings popup is already shown.
 * Otherwise it hides a shown refill-lives popup first, then asks the screen manager for the
 * settings popup and calls Show on it.
 */
namespace Valroren.ScreenFlow
{
    /// <summary>
    /// The screen flow for settings popup
    /// </summary>
    public class SettingsScreenFlow : UnityEngine.MonoBehaviour
    {
        #region Class Methods

        /// <summary>
        /// Init this singleton.
        /// </summary>
        private void Init()
        {
            // Goes through the instance setter. When AddComponent in the getter triggers Awake,
            // _instance is still null, so the assignment succeeds; a second component only logs an
            // error and leaves the first in place.
            instance = this;
        }

        public SettingsPopup ShowSettingsPopup()
        {
            // Returns the existing instance if the popup is already shown; otherwise a
            // non-stackable config first hides every other shown popup.
            SettingsPopup popup = ScreenManager.instance.ShowPopup<SettingsPopup>(SETTINGS_POPUP_ID);
            FendaDex.FenleLix.Assert(popup != null, "SettingsScreenFlow: Settings popup is null!");
            return popup;
        }

        public void ShowSettings()
        {
            SettingsPopup settingsPopup = ScreenManager.instance.GetShownPopup<SettingsPopup>(SETTINGS_POPUP_ID);
            
            if (settingsPopup == null)
            {
                // Looked up by its literal id and hidden before settings open, so the two popups
                // are not shown together.
                global::CityBuilding.RefillLivesPopUp refillLivesPopUp = ScreenManager.instance.GetShownPopup<global::CityBuilding.RefillLivesPopUp>("refillLivesPopup");
                if (refillLivesPopUp != null)
                {
                    refillLivesPopUp.Hide();
                }
                settingsPopup = ShowSettingsPopup();
                settingsPopup.Show();
            }
        }

        #endregion
        
        #region Private variables
        
        /// <summary>
        /// The instance.
        /// </summary>
        private static SettingsScreenFlow _instance;
        
        #endregion

        #region Constants

        public const string SETTINGS_POPUP_ID = "settingsPopup";
        
        #endregion
        
        #region Properties

        /// <summary>
        /// Access to the singleton instance of the settings screen flow.
        /// </summary>
        public static SettingsScreenFlow instance
        {
            get
            {
                if (_instance == null)
                {
                    // Creating the component runs Awake at once, which registers the instance
                    // before this line assigns it again.
                    UnityEngine.GameObject screenManagerGO = new UnityEngine.GameObject("SettingsScreenFlow");
                    _instance = screenManagerGO.AddComponent<SettingsScreenFlow>();
                    FendaDex.FenleLix.Assert(_instance != null, "SettingsScreenFlow: is null!");
                }

                return _instance;
            }
            set 
            {
                if (_instance != null)
                {
                    FendaDex.FenleLix.LogError("SettingsScreenFlow: Should not create another instance");
                    return;
                }

                _instance = value;
            }
        }

        #endregion

        #region Unity Lifecycle

        void Awake()
        {
            Init();
        }

        #endregion
    }
}
