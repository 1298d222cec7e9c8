/*
 * Makes the object's Button open the parallel progression info screen when pressed. Awake adds the
 * click listener, and OnDestroy removes every listener added to that button through AddListener,
 * not only this one.
 */
using UnityEngine;
using UnityEngine.UI;
using FendaDex;
using FendaDex.GUI;
using CityBuilding.ScreenFlow;
using Match3;
using Valroren;
using Valroren.Analytics;
using Valroren.Localization;
using Valroren.SpecialEvents;

namespace Valroren.SpecialEvents
{
    [RequireComponent(typeof(CanvasGroup))]
    public class HUDBottomTimer : MonoBehaviour
    {
        Button timerButton;

        void OnPress()
        {
            ParallelProgressionScreenFlow.instance.ShowInfo();
        }

        void Awake()
        {
            timerButton = GetComponent<Button>();
            timerButton.onClick.AddListener(OnPress);
        }

        void OnDestroy()
        {
            timerButton.onClick.RemoveAllListeners();
        }
    }
}
