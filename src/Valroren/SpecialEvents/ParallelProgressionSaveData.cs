/*
 * Serializable save record for one parallel-progression event. The constructor starts both stage
 * counters at 1, so stages are counted from 1. Every flag starts false and the repeat count starts
 * at zero.
 */
using System;

namespace Valroren.SpecialEvents
{
    [Serializable]
    public class ParallelProgressionEventData
    {
        public string ID;
        public int TotalStages;
        public int CurrentStage;
        public int FurthestStage;
        public bool ShouldReset;
        public bool PlayerAccessed;
        public bool PlayerWon;
        public int RepeatedTimes;
        public bool IsEventOver;
        public bool WonLastStage;

        public ParallelProgressionEventData(string eventId, int totalStages)
        {
            ID = eventId;
            // 1 means the first stage, so a new record begins on stage 1 of `totalStages`.
            CurrentStage = 1;
            FurthestStage = 1;
            TotalStages = totalStages;
            ShouldReset = false;
            PlayerAccessed = false;
            PlayerWon = false;
            RepeatedTimes = 0;
            IsEventOver = false;
            WonLastStage = false;
        }
    }
}
