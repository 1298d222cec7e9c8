/*
 * Fills a dropdown with "new", then the stage assets under the Resources stage path, then every
 * .json file under the persistent-data Stages folder. It then reselects the stage saved in
 * PlayerPrefs under "currentStage".
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Match3.StageEditor
{
    public class StageMenu : MonoBehaviour
    {
        public Dropdown dropdownMenu;
        public Text selected;

        void Awake()
        {
            // Replaces any inspector value with the Dropdown on this same GameObject.
            dropdownMenu = GetComponent<Dropdown>();
            UpdateFiles();
        }

        public void UpdateFiles()
        {
            dropdownMenu.ClearOptions();
            // STAGE_LOAD_PATH is relative to a Resources folder, as Resources.LoadAll expects.
            var stagesJson = Resources.LoadAll(TileEditorManager.STAGE_LOAD_PATH);
            var options = new List<string>();
            options.Add("new");

            // Creates the folder when it is missing, so GetFiles does not throw on a first run; an
            // existing folder is left as it is.
            Directory.CreateDirectory(Application.persistentDataPath + "/Stages/");
            // Names are cut at the first dot, so "level.v2.json" becomes "level". Subfolders are
            // searched too, so the same name can appear more than once.
            var stageJsonFiles = Directory.GetFiles(Application.persistentDataPath + "/Stages/", "*.json", SearchOption.AllDirectories).Select(f => Path.GetFileName(f).Split('.')[0]).ToArray();

            foreach (var x in stagesJson)
            {
                options.Add(x.name);
            }
            options.AddRange(stageJsonFiles);
            dropdownMenu.AddOptions(options);

            // Falls back to "new" when no stage is stored.
            SelectStage(PlayerPrefs.GetString("currentStage", "new"));
        }

        public void SelectStage(string stage)
        {
            // The first option whose text matches exactly is selected and stored. If none matches,
            // the dropdown and the stored preference stay unchanged.
            for (int i = 0; i < dropdownMenu.options.Count; ++i)
            {
                if (dropdownMenu.options[i].text.Equals(stage))
                {
                    dropdownMenu.value = i;
                    PlayerPrefs.SetString("currentStage", stage);
                    dropdownMenu.Select();
                    dropdownMenu.RefreshShownValue();
                    Canvas.ForceUpdateCanvases();
                    break;
                }
            }
        }
    }
}
