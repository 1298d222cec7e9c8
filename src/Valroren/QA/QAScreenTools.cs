/*
 * Debug screen picker. Start fills the dropdown with the name of every screen config from
 * ScreenManager, and the show and schedule buttons map the selected name back to its config id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Valroren.ScreenFlow;

namespace Valroren.QA
{
    public class QAScreenTools : MonoBehaviour
    {
        public Dropdown AvailableScreens;

        private List<ScreenConfig> screenConfigs;

        public void ShowPopup()
        {
            ScreenManager.instance.ShowPopup(GetPopupId());
        }

        public void SchedulePopup()
        {
            ScreenManager.instance.SchedulePopup(GetPopupId());
        }

        private string GetPopupId()
        {
            string screenNameToShow = AvailableScreens.options[AvailableScreens.value].text;
            // First throws InvalidOperationException when no config has that name and picks the
            // earliest one when names repeat. screenConfigs is only set in Start, so earlier calls
            // fail.
            string id = screenConfigs.First(config => config.name.Equals(screenNameToShow)).id;
            return id;
        }

        void Start()
        {
            screenConfigs = ScreenManager.instance.GetAllScreenConfigs();

            List<string> screensNames = new List<string>();

            foreach (var screenConfig in screenConfigs)
            {
                screensNames.Add(screenConfig.name);
            }

            // Clears options set in the editor so that dropdown indexes line up with the names
            // list.
            AvailableScreens.options.Clear();
            AvailableScreens.AddOptions(screensNames);
        }
    }
}
