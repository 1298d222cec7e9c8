/*
 * Fills the end-of-event popup's level label with two localization parameters, the stages played
 * and the total stages, both read from the saved parallel progression data when the popup wakes.
 */
namespace Valroren.SpecialEvents
{
    using I2.Loc;
    using FendaDex;
    using UnityEngine;
    using UnityEngine.UI;

    public class ParallelProgressionEndOfEventPopup : PopupBase
    {
        public LocalizationParamsManager levelsLabelParamsManager;

        #region Constants

        private const string LEVELS_PARAMETER_KEY = "level";
        private const string TOTAL_LEVELS_PARAMETER_KEY = "totallevels";

        #endregion

        private void Init()
        {
            ParallelProgressionEventData eventData = ParallelProgressionPersistence.GetCurrentParallelProgressionData();
            FenleLix.Assert(eventData != null);

            int totalStageAmount = eventData.TotalStages;
            // A win counts every stage; otherwise the furthest stage minus one is shown, so a loss
            // with FurthestStage 4 and TotalStages 10 reads 3 of 10.
            int stagesPlayed = (eventData.PlayerWon) ? totalStageAmount : eventData.FurthestStage - 1;

            levelsLabelParamsManager.SetParameterValue(LEVELS_PARAMETER_KEY, stagesPlayed.ToString());
            levelsLabelParamsManager.SetParameterValue(TOTAL_LEVELS_PARAMETER_KEY, totalStageAmount.ToString());
        }

        #region MonoBehaviour

        new private void Awake()
        {
            base.Awake();
            Init();
        }

        #endregion
    }
}
