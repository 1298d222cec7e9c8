/*
 * QA panel for dialog and mission tablet screenshots. A chapter dropdown fills the day dropdown,
 * and a day dropdown fills the dialog dropdown. Each dropdown has "All" at index 0, so an index n
 * means item n-1. The selection is passed to the screenshot tool after the QA panel is hidden.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Fungus;
using Match3;
using CityBuilding;

namespace Valroren.CityBuilding.QA
{
    public class MissionsQATools : MonoBehaviour
    {
        const string ALL_TEXT = "All";
        
        [SerializeField] Match3.ScreenshotTool screenshotTool;

        [SerializeField] UnityEngine.UI.Dropdown chapterDropdown;
        [SerializeField] UnityEngine.UI.Dropdown dayDropdown;
        [SerializeField] Text dayLabel;
        [SerializeField] Text dialogLabel;
        [SerializeField] UnityEngine.UI.Dropdown dialogDropdown;
        [SerializeField] GameObject QAToolsRoot;

        StoryConfig storyConfig;
        /// <summary>
        /// Parallel to the dialog dropdown options after "All": entry i is the flowchart object for
        /// option i+1.
        /// </summary>
        List<GameObject> narratives;

        public void TakeNarrativeScreenshots()
        {
            QAToolsRoot.SetActive(false);

            int selectedChapter = GetSelectedChapter();
            int selectedDay = GetSelectedDay();

            // A single dialog is captured only when one is picked. Otherwise the whole selected
            // chapter and day are captured, with -1 meaning "All".
            if (HasSelectedDialogue())
            {
                GameObject dialog = GetSelectedDialog();
                screenshotTool.TriggerDialogScreenshot(dialog);
            }
            else
            {
                screenshotTool.TriggerDialogScreenshots(selectedChapter, selectedDay);
            }
        }

        public void TakeMissionTabletScreenshots()
        {
            QAToolsRoot.SetActive(false);

            int selectedChapter = GetSelectedChapter();
            int selectedDay = GetSelectedDay();

            screenshotTool.TriggerMissionScreenshots(selectedChapter, selectedDay);
        }

        private int GetSelectedDay()
        {
            // Dropdown value 0 ("All") maps to -1. For example, value 3 maps to day 2.
            return dayDropdown.value > 0 ? dayDropdown.value - 1 : -1;
        }

        private int GetSelectedChapter()
        {
            return chapterDropdown.value > 0 ? chapterDropdown.value - 1 : -1;
        }

        private void UpdateDayDropdown()
        {
            // This is the raw dropdown value, so 0 means "All" and chapter index = value - 1.
            int chapter = chapterDropdown.value;
            if (chapter == 0)
            {
                SetDayDropdownVisibility(false);
                return;
            }

            SetDayDropdownVisibility(true);

            int dayArrayPosition = chapter - 1;

            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            options.Add(new Dropdown.OptionData(ALL_TEXT));

            ChapterConfig selectedChapterConfig = storyConfig.chapters[dayArrayPosition];
            for (int i = 0; i < selectedChapterConfig.days.Count; i++)
            {
                options.Add(new Dropdown.OptionData(i.ToString()));
            }

            dayDropdown.options = options;
            // Resetting to "All" means a new chapter starts with no day selected.
            dayDropdown.value = 0;
        }

        private void SetDayDropdownVisibility(bool visible)
        {
            dayDropdown.gameObject.SetActive(visible);
            dayLabel.gameObject.SetActive(visible);
            if (!visible)
                dayDropdown.value = 0;
        }

        private void SetDialogDropdownVisibility(bool visible)
        {
            dialogDropdown.gameObject.SetActive(visible);
            dialogLabel.gameObject.SetActive(visible);
            if (!visible)
                dialogDropdown.value = 0;
        }

        private GameObject GetSelectedDialog()
        {
            // For example, value 4 returns narratives[3], or null if it is out of range.
            int selectedNarrative = dialogDropdown.value - 1;
            if (selectedNarrative < 0 || selectedNarrative >= narratives.Count)
                return null;

            return narratives[selectedNarrative];
        }

        private bool HasSelectedDialogue()
        {
            return dialogDropdown.value != 0;
        }

        private void UpdateDialogDropdown()
        {
            narratives.Clear();

            int chapter = GetSelectedChapter();
            int day = GetSelectedDay();

            // Dialogs are listed only when a specific chapter and a specific day are both chosen.
            if (chapter < 0 || day < 0)
            {
                SetDialogDropdownVisibility(false);
                return;
            }

            ChapterConfig chapterConfig = storyConfig.chapters[chapter];
            DayConfig dayConfig = chapterConfig.days[day];
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            
            options.Add(new Dropdown.OptionData(ALL_TEXT));

            // Mission steps come first, then the day's narratives, with the same order kept in
            // both lists. A multi-step mission gets one entry per step, labeled like "2/3 name".
            foreach (MissionConfig missionConfig in dayConfig.missions)
            {
                int numberOfSteps = missionConfig.steps.Count;
                for (int i = 0; i < numberOfSteps; i++)
                {
                    MissionStep step = missionConfig.steps[i];
                    string missionText = missionConfig.name;
                    if (numberOfSteps > 1)
                    {
                        missionText = string.Format("{0}/{1} {2}", i + 1, numberOfSteps, missionText);
                    }

                    Dropdown.OptionData data = new Dropdown.OptionData(missionText);

                    options.Add(data);
                    narratives.Add(step.fungusAction);
                }
            }

            foreach (NarrativeConfig config in dayConfig.narratives)
            {
                Dropdown.OptionData data = new Dropdown.OptionData(config.name);

                options.Add(data);
                narratives.Add(config.fungusAction);
            }

            dialogDropdown.options = options;
            dialogDropdown.value = 0;

            SetDialogDropdownVisibility(true);
        }

        System.Collections.IEnumerator Start()
        {
            // Waits for MissionManager to exist, because the story config comes from it.
            yield return new WaitUntil(() => MissionManager.Instance != null);
            storyConfig = MissionManager.Instance.StoryConfig;

            // Populate the chapters dropdown
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            options.Add(new Dropdown.OptionData(ALL_TEXT));

            for (int i = 0; i < storyConfig.chapters.Count; i++)
            {
                options.Add(new Dropdown.OptionData(i.ToString()));
            }

            chapterDropdown.options = options;
            // The value is set before the listeners are attached, so this reset does not trigger a
            // day refresh.
            chapterDropdown.value = 0;
            chapterDropdown.onValueChanged.AddListener((select) => UpdateDayDropdown());
            dayDropdown.onValueChanged.AddListener((select) => UpdateDialogDropdown());

            SetDayDropdownVisibility(false);
            SetDialogDropdownVisibility(false);

            // Created here after the listeners are attached. The dialog refresh clears this list,
            // so it needs to exist before a day can be picked.
            narratives = new List<GameObject>();
        }
    }
}
