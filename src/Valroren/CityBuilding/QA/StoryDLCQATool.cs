/*
 * QA button handler that shows the close-app message and asks StoryDLCManager to set the last
 * downloaded DLC to the last available one.
 */
using Valroren.CityBuilding;
using Valroren.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.CityBuilding.QA
{ 
    public class StoryDLCQATool : MonoBehaviour
    {
        public Text CloseAppMsg;

        public void GetAllDLCs()
        {
            CloseAppMsg.gameObject.SetActive(true);
            StoryDLCManager.Instance.SetLastDownloadedToLastAvailableDLC();
        }
    }
}
