/*
 * Represents one tile in the batch list, holding a stage and its run parameters; the manager's
 * controls read and edit them while the tile is selected. On Start it registers with
 * BatchAutomaticPlayerManager and wires its delete button, which unregisters the tile and destroys
 * the object. Colour and loading bar show selection and progress.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Match3.StageEditor {
    public class BatchSelectedStage : MonoBehaviour {
        public const string DEFAULT_PLAYER_PROFILE = "Generalist";
        public Button DeleteButton;
        public Image TileStageImage;
        public Image LoadingBar;

        public int NumberOfMoves;
        public string PlayerProfile = DEFAULT_PLAYER_PROFILE;
        public float IntelligenceSliderValue;
        public float MaxIntelligenceSlideValue = 1f;
        public bool MissingFruit;
        public bool DoubleFruit;
        public int DelayMoves;
        public int ThresholdMoves;
        public int NumberofAttempts = 1;
        public bool TenMoreMoves;
        public int MinimumProbability;
        public StageConfig StageConfig;

        public void DeleteStageSelected() {
            BatchAutomaticPlayerManager.instance.RemoveStage(this);
            Destroy(gameObject);
        }

        /* 
        * Negative status values are errors.
        */
        public void UpdateStatus(int status) {
            
            // Status counts finished attempts. With 4 attempts, 1 fills the bar to 0.25, and 4
            // empties it and turns the tile green. With NumberofAttempts at 0, any non-negative
            // status goes straight to green.
            if (status < 0) {
                LoadingBar.fillAmount = 0;
                TileStageImage.color = Color.red;
            }
            else if (status < NumberofAttempts) {
                LoadingBar.fillAmount = (float) status / (float) NumberofAttempts;
            }
            else {
                LoadingBar.fillAmount = 0;
                TileStageImage.color = Color.green;
            }
        }

        public void ResetState() {
            LoadingBar.fillAmount = 0;
            TileStageImage.color = Color.white;
        }

        public void SetSelected() {
            TileStageImage.color = new Color(201f / 255f, 200f / 255f, 58f / 255f);
        }

        /// <summary>
        /// True makes the delete button clickable; false locks it.
        /// </summary>
        public void SetInteractable(bool shouldLock) {
            DeleteButton.interactable = shouldLock;
        }

        /// <summary>
        /// Makes this tile the selection, so its values load into the manager's controls.
        /// </summary>
        public void LoadConfigs() {
            BatchAutomaticPlayerManager.instance.SelectedStage = this;
        }

        private void Start() {
            DeleteButton.onClick.AddListener(() => {
                DeleteStageSelected();
            });

            BatchAutomaticPlayerManager.instance.AddStage(this);
        }
    }
}
