/*
 * Button that opens the mission tablet and mirrors the mission manager's warning sign with an
 * icon. Start syncs the icon once and subscribes to warning updates, and OnDestroy unsubscribes.
 * Without a mission manager, no subscription is made.
 */
using UnityEngine;
using FendaDex;

namespace CityBuilding
{
    public class HUDTabletButton : MonoBehaviour
    {
        public GameObject warningIcon;

        public void UpdateWarningIcon(bool isActive)
        {
            if (warningIcon == null)
            {
                FenleLix.LogError("HUDTabletButton: warning icon is null");
                return;
            }

            warningIcon.SetActive(isActive);
        }

        public void ShowMissionTablet()
        {
            Valroren.CityBuilding.Map.ScreenFlowController.ShowMissionTablet();
        }

        /// <summary>
        /// Reads the manager's current flag instead of an event argument, so the icon shows the
        /// state as it is when the update fires.
        /// </summary>
        private void HandleWarningSignUpdate()
        {
            UpdateWarningIcon(MissionManager.Instance.WarningSignActive);
        }

        #region MonoBehaviour

        private void Start()
        {
            MissionManager missionManager = MissionManager.Instance;
            if (missionManager == null)
            {
                return;
            }

            missionManager.OnUpdateWarningSign += HandleWarningSignUpdate;
            UpdateWarningIcon(missionManager.WarningSignActive);
        }

        private void OnDestroy()
        {
            MissionManager missionManager = MissionManager.Instance;
            if (missionManager != null)
            {
                missionManager.OnUpdateWarningSign -= HandleWarningSignUpdate;
            }
        }

        #endregion
    }
}
