/*
 * Keeps the set of in-game boosters whose tutorial has been shown. The set is loaded once from
 * persistent storage under a fixed key when the object is built, and written back whenever a
 * booster is marked.
 */
using System.Collections.Generic;
using FendaDex.Persistence;

namespace Match3 {
    public class InGameBoosterTutorialPersistence {
        readonly string IN_GAME_BOOSTER_SPOTLIGHT = "in_game_booster_spotlight";
		HashSet<BoosterInfo.InGameBoosters> tutorialSet;

        public InGameBoosterTutorialPersistence() {
            Init();
		}

        public bool WasBoosterTutorialShown(BoosterInfo.InGameBoosters booster) {
			return tutorialSet.Contains(booster);
		}

        public void SetBoosterTutorialAsShown(BoosterInfo.InGameBoosters booster) {
			tutorialSet.Add(booster);
            // The whole set is saved on every call, so marking a booster that is already in the
            // set still saves the unchanged contents.
            TPObjectSerializer.Instance.SerializeAndSave(IN_GAME_BOOSTER_SPOTLIGHT, tutorialSet);
        }

        private void Init() {
            tutorialSet = TPObjectSerializer.Instance.LoadAndDeserialize<HashSet<BoosterInfo.InGameBoosters>>(IN_GAME_BOOSTER_SPOTLIGHT);
		}
    }
}
