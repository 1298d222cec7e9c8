/*
 * Holds the stage editor's goal inputs. Start creates one input per tileset entry, keyed by entry
 * id, and other code writes move counts and collect targets through the static instance. Awake
 * publishes the instance, and Start reads TileEditorManager.instance, so that manager must be
 * ready before this Start. Until Start runs collectTile is null, so SetCollectPiece fails while
 * ResetGoals does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;
using FendaDex;

namespace Match3.StageEditor
{
    [Serializable]
    public class GoalParametersManager : MonoBehaviour
    {
        public static GoalParametersManager instance;

        public ScrollRect goalsScroll;
        public Transform collectPanel;
        public InputField numberOfMoves;
        public Toggle hardLevelToggle;
        /// <summary>
        /// Backed directly by the toggle, so reads and writes go through the UI.
        /// </summary>
        public bool isHardLevel { get { return hardLevelToggle.isOn; } set { hardLevelToggle.isOn = value; } }
        public Dictionary<int, InputField> collectTile;
        public GameObject collectTileGoalPrefab;
        public List<int> objectRemovedId;

        public void SetStageMoves(int value)
        {
            numberOfMoves.text = value.ToString();
        }

        public void SetCollectPiece(int pieceId, int value)
        {
            // Throws KeyNotFoundException for an id that has no tile entry.
            collectTile[pieceId].text = value.ToString();
        }

        void Awake()
        {
            instance = this;
        }
        
        void Start()
        {
            collectTile = new Dictionary<int, InputField>();

            var pieceConfig = TileEditorManager.instance.tilesetConfig;
            foreach (var entry in pieceConfig.entries)
            {
                var go = TPApp.InstanceManager.Instantiate(collectTileGoalPrefab, Vector3.zero, Quaternion.identity, collectPanel);
                var inputField = go.GetComponentInChildren<InputField>();
                // Entries with a non-Default goal type still get an input, but it cannot be
                // edited.
                if (entry.goalType != PieceConfigEntry.PieceGoalType.Default)
                {
                    inputField.interactable = false;
                }
                collectTile.Add(entry.id, inputField);
                
                var termId = TPLocalizationUtils.GetLocaleKey(entry.name);
                var translation = LocalizationManager.GetTermTranslation(termId);
                Text text = go.GetComponentInChildren<Text>();
                // Falls back to the raw entry name when the localization term has no translation.
                text.text = !string.IsNullOrEmpty(translation) ? translation : entry.name;
            }
            
            Canvas.ForceUpdateCanvases();
            // Layout is forced first so the scrollbar sees the new content; 1 is the top of a
            // vertical scrollbar.
            goalsScroll.verticalScrollbar.value = 1;
            Canvas.ForceUpdateCanvases();
        }

        public void ResetGoals()
        {
            if(collectTile!=null)
            {
                foreach (InputField field in collectTile.Values)
                {
                    field.text = 0 + string.Empty;
                }
            }
        }
    }
}
