/*
 * Button that returns from the parallel progression event to the map; Start adds the click
 * listener.
 */
using CityBuilding.ScreenFlow;
using Valroren.Localization;
using Valroren.SpecialEvents;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.SpecialEvents
{
    [RequireComponent(typeof(Button))]
    public class HUDExitEventButton : MonoBehaviour
    {
        void Start()
        {
            Button button = gameObject.GetComponent<Button>();
            button.onClick.AddListener(delegate
            {
                ParallelProgressionScreenFlow.instance.ReturnToMap();
            });
        }
    }
}
