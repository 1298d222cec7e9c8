/*
 * Remembers which pre-game booster tutorials have been shown. It loads the saved set once when
 * constructed and saves the whole set again after each addition.
 */
using System;
using System.Collections.Generic;
using FendaDex.Persistence;
using Match3;

namespace Valroren.ScreenFlow
{
    public class PreGameTutorialPersistence
    {
        private HashSet<BoosterInfo.PreGameBoosters> tutorialSet;

        private readonly String PRE_GAME_TUTORIAL = "pre_game_tutorial";

        public PreGameTutorialPersistence()
        {
            Init();
        }

        public bool WasBoosterTutorialShown(BoosterInfo.PreGameBoosters booster)
        {
            return tutorialSet.Contains(booster);
        }

        public void SetBoosterTutorialAsShown(BoosterInfo.PreGameBoosters booster)
        {
            // HashSet.Add ignores a booster that is already there, but the set is still saved
            // again on every call.
            tutorialSet.Add(booster);

            TPObjectSerializer.Instance.SerializeAndSave(PRE_GAME_TUTORIAL, tutorialSet);
        }

        private void Init()
        {
            tutorialSet = TPObjectSerializer.Instance.LoadAndDeserialize<HashSet<BoosterInfo.PreGameBoosters>>(PRE_GAME_TUTORIAL);
        }
    }
}
