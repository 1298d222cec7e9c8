/*
 * Sets a map stage marker's sprite from its state and handles presses on it. On Awake the marker
 * compares its stageOrder with the player's current stage index and the won-stage flag to pick
 * LOCKED, ACTIVE or DONE, shows its order number and starts listening for presses. Only an ACTIVE
 * marker reacts to a press, opening the pregame popup or returning to the map when the event has
 * ended.
 */
namespace Valroren.SpecialEvents
{
    using UnityEngine;
    using TouchScript.Gestures;
    using System;
    using TMPro;
    using FendaDex;
    using UnityEngine.UI;
    using UI;

    public enum StageState
    {
        LOCKED,
        ACTIVE,
        DONE
    };

    /// <summary>
    /// Reponsible for setting the state of a stage marker and keeping track of its state.
    /// </summary>
    [RequireComponent(typeof(PressGesture))]
    [ExecuteInEditMode]
    public class StageMarker : MonoBehaviour
    {
        #region Public variables

        /// <summary>
        /// Must be set for each marker in the inspector, because it is compared with the player's
        /// current stage index.
        /// </summary>
        public int stageOrder = -1;
        public Sprite lockedState;
        public Sprite activeState;
        public Sprite doneState;
        public SpriteRenderer  stageRenderer;
        public TextMeshPro stageOrderTxt;
        public StageState currentState;

        #endregion

        #region Private variables                       

        private PressGesture _pressGesture;

        #endregion

        /// <summary>
        /// Stores the state and swaps in the matching sprite.
        /// </summary>
        public void SetState(StageState newState)
        {
            currentState = newState;
            switch(currentState)
            {
                case StageState.LOCKED:
                    stageRenderer.sprite = lockedState;
                    break;
                case StageState.ACTIVE:
                    stageRenderer.sprite = activeState;
                    break;
                case StageState.DONE:
                    stageRenderer.sprite = doneState;
                    break;
            }
        }

        /// <summary>
        /// With current index 3 and the won-stage flag set, marker 3 is LOCKED, marker 2 stays
        /// ACTIVE, markers below 2 are DONE and markers above 3 are LOCKED. With the flag clear,
        /// marker 3 is ACTIVE and all lower markers are DONE. A won event marks every marker DONE.
        /// </summary>
        private void UpdateCurrentState()
        {
            int currentStageIndex = Match3.PlayerStatus.GetCurrentStageIndex();
            if (ParallelProgressionPersistence.GetPlayerWon())
            {
                currentState = StageState.DONE;
            }
            else if (stageOrder > currentStageIndex)
            {
                currentState = StageState.LOCKED;

            }
            else if (stageOrder == currentStageIndex)
            {
                if (!TPSingleton<Match3.PlayerStatus>.Instance.wonMatch3Stage)
                {
                    currentState = StageState.ACTIVE;
                }
                else
                {
                    currentState = StageState.LOCKED;
                }
            }
            else if (TPSingleton<Match3.PlayerStatus>.Instance.wonMatch3Stage && (currentStageIndex - 1) == stageOrder)
            {
                currentState = StageState.ACTIVE;
            }
            else
            {
                currentState = StageState.DONE;
            }

            SetState(currentState);
        }

        #region Init Methods

        /// <summary>
        /// The state is computed only once here, so the marker does not follow later progress
        /// unless SetState is called; with ExecuteInEditMode this also runs in the editor.
        /// </summary>
        private void Init()
        {
            UpdateCurrentState();

            _pressGesture = GetComponent<PressGesture>();
            FenleLix.Assert(_pressGesture != null, "Assertion Failed!");
            _pressGesture.Pressed += OnPress;

            // Display the stage order
            stageOrderTxt.text = stageOrder.ToString();
        }

        #endregion

        private void OnPress(object sender, EventArgs args)
        {
            if (currentState == StageState.ACTIVE)
            {
                bool isCurrentEventActive = ParallelProgressionPersistence.IsCurrentEventActive();
                if (isCurrentEventActive)
                {
                    ParallelProgressionScreenFlow.instance.ShowPreGamePopup();
                } else
                {
                    ParallelProgressionScreenFlow.instance.ReturnToMap();
                }
            }
        }

        #region MonoBehaviour methods

        void Awake()
        {
            Init();
        }

        #endregion
    }
}
