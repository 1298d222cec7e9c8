/*
 * Builds and refreshes the in-game goal HUD. Init creates one entry per piece-collect goal, keyed
 * by piece id, plus an optional treasure entry. Start subscribes to GoalsManager so that each goal
 * update redraws the matching entry. The first coin collected switches the HUD from goals to a
 * coin counter, hiding every goal entry and the separator. The static instance is set in Awake;
 * Init must run before any update, hide or position call, since those read the dictionary it
 * creates.
 */
namespace Match3
{
    using UnityEngine;
    using System.Collections.Generic;
    using FendaDex;
    using DG.Tweening;

    public class GoalsUIController : MonoBehaviour
    {
        public CollectUI collectCoinUI;
        public GameObject collectGoalUIPrefab;
        public GameObject goalSeparatorUI;
        public Sprite treasureCollectSprite;

        public static GoalsUIController instance { get; private set; }

        /// <summary>
        /// Cleared by HideCollectGoals, so the switch from goals to coins happens only once.
        /// </summary>
        bool isCollectGoalsUIEnable = true;

        /// <summary>
        /// Keyed by piece id; a goal id that appears twice would make Add throw.
        /// </summary>
        private Dictionary<int, CollectGoalUI> _collectGoalUIs;
        private CollectGoalUI _treasureCollectGoalUI;
        private Match3Controller _match3Controller;
        private PieceConfig _pieceConfig;

        public void Init()
        {
            var goalList = GoalsManager.instance.GetPieceCollectGoalsDictionary();
            _match3Controller = Match3Controller.instance;
            _pieceConfig = _match3Controller.pieceConfig;
            _collectGoalUIs = new Dictionary<int, CollectGoalUI>();

            foreach (var goalKey in goalList.Keys)
            {
                var collectGoalUIClone = TPApp.InstanceManager.Instantiate(collectGoalUIPrefab, null, false);
                collectGoalUIClone.transform.SetParent(transform);
                var collectGoalUI = collectGoalUIClone.GetComponent<CollectGoalUI>();
                var goal = goalList[goalKey];

                if (goal.id == -1)
                {
                    FenleLix.LogError("GoalsUIController: Invalid id");
                }

                GameObject objPiecePrefab = _pieceConfig.knownPieces[goal.id].prefab;
                // The HUD icon here comes from the PieceFX sprite on the piece prefab, not from
                // the piece's hudIcon.
                Sprite pieceSprite = objPiecePrefab.GetComponent<PieceFX>().pieceSprite;

                if (pieceSprite == null)
                {
                    FenleLix.LogError("GoalsUIController: Null sprite");
                }

                collectGoalUI.UpdateUI(goal, pieceSprite);
                _collectGoalUIs.Add(goal.id, collectGoalUI);
                collectGoalUIClone.transform.localScale = Vector3.one;
            }


            //Only generate if there is a treasure goal
            var goalTreasureStatus = GoalsManager.instance.GetTreasureCollectGoalStatus();

            if (goalTreasureStatus.goal > 0)
            {
                var collectGoalUIClone = TPApp.InstanceManager.Instantiate(collectGoalUIPrefab, null, false);
                collectGoalUIClone.transform.SetParent(transform);
                var collectGoalUI = collectGoalUIClone.GetComponent<CollectGoalUI>();

                if(treasureCollectSprite == null)
                {
                    FenleLix.LogError("GoalsUIController: null treasure Collect Sprite");
                }

                collectGoalUI.UpdateUI(goalTreasureStatus, treasureCollectSprite);
                _treasureCollectGoalUI = collectGoalUI;
                collectGoalUIClone.transform.localScale = Vector3.one;
            }
        }


        /// <summary>
        /// The first call hides the goal entries and shows the coin counter; every call adds amount
        /// to the controller's CoinsCounter and redraws the counter with the new total.
        /// </summary>
        public void IncreaseCoinCollectGoal(int amount = 1)
        {
            if(isCollectGoalsUIEnable)
            {
                HideCollectGoals();
                ShowCollectCoinsUI();
            }

            _match3Controller.CoinsCounter += amount;
            collectCoinUI.UpdateUI(_match3Controller.CoinsCounter);
        }
        
        public void UpdatePieceCollectGoal(CollectGoalState state)
        {
            // Throws KeyNotFoundException if Init created no entry for this id.
            CollectGoalUI collectGoalUI = _collectGoalUIs[state.id];
            collectGoalUI.UpdateUI(state);
        }

        public void UpdateTreasureCollectGoal(CollectGoalState state)
        {
            // Null when the level has no treasure goal, so treasure updates are ignored.
            if(_treasureCollectGoalUI != null)
            {
                CollectGoalUI collectGoalUI = _treasureCollectGoalUI;
                collectGoalUI.UpdateUI(state);
            }
        }

        public void ShowCollectCoinsUI()
        {
            collectCoinUI.SetVisible(true);
        }

        public void HideCollectGoals()
        {
            foreach (var goalUI in _collectGoalUIs)
            {
                goalUI.Value.SetVisible(false);
            }

            if(_treasureCollectGoalUI != null)
            {
                _treasureCollectGoalUI.SetVisible(false);
            }

            goalSeparatorUI.SetActive(false);
            isCollectGoalsUIEnable = false;
        }

        /// <summary>
        /// For ids that are not goals, logs a warning and returns Vector3.zero, so callers get the
        /// origin rather than an exception.
        /// </summary>
        public Vector3 GetGoalsUIPosition(int pieceId)
        {
            if (_collectGoalUIs.ContainsKey(pieceId))
            {
                return _collectGoalUIs[pieceId].GetImagePos();
            }
            else
            {
                Utils.DebugLogWarning("GoalsUIController: Specified piece is not a goal");
                return Vector3.zero;
            }
        }

        public Vector3 GetCoinUIPosition()
        {
            return collectCoinUI.GetImagePos();
        }

        private void Start()
        {
            // Subscribed here and removed in OnDestroy, so a destroyed controller stops receiving
            // goal updates.
            GoalsManager.instance.OnUpdatePieceGoal += UpdatePieceCollectGoal;
            GoalsManager.instance.OnUpdateTreasureGoal += UpdateTreasureCollectGoal;
        }

        private void OnDestroy()
        {
            GoalsManager.instance.OnUpdatePieceGoal -= UpdatePieceCollectGoal;
            GoalsManager.instance.OnUpdateTreasureGoal -= UpdateTreasureCollectGoal;
        }

        private void Awake()
        {
            // Set in Awake so other components can reach it from their Start; a later instance
            // replaces the earlier one.
            instance = this;
        }
    }
}
