/*
 * Defines the payload classes for Match-3 events that derive from TPEvent. Each class carries the
 * data it is constructed with. The swap event and the apply-booster event carry no data.
 */
using FendaDex.Events;

namespace Match3 {

	namespace Event {

		public class Match3SwapEvent : TPEvent { 

			public Match3SwapEvent () { }
		}

		public class Match3StageLoadedEvent : TPEvent { 

			/// <summary>
			/// The stage configuration that was just loaded, passed in at construction.
			/// </summary>
			public StageConfig StageConfig;

			public Match3StageLoadedEvent (StageConfig stageConfig) {

				this.StageConfig = stageConfig;
			}
		}


		public class Match3OnSelectInGameBoosterEvent : TPEvent { 

			/// <summary>
			/// The in-game booster button that was selected.
			/// </summary>
			public InGameBoosterButton InGameBoosterButton;

			public Match3OnSelectInGameBoosterEvent (InGameBoosterButton boosterButton) {

				this.InGameBoosterButton = boosterButton;
			}
		}

        public class Match3ShowTutorialPopupEvent : TPEvent
        {
            /// <summary>
            /// Which tutorial popup to show.
            /// </summary>
            public Match3TutorialPopup.TutorialType TutorialType;
            public Match3ShowTutorialPopupEvent(Match3TutorialPopup.TutorialType tutorialType) {
                TutorialType = tutorialType;
            }
        }

        public class Match3HideTutorialPopupEvent : TPEvent
        {
            /// <summary>
            /// Which tutorial popup to hide.
            /// </summary>
            public Match3TutorialPopup.TutorialType TutorialType;
            public Match3HideTutorialPopupEvent(Match3TutorialPopup.TutorialType tutorialType) {
                TutorialType = tutorialType;
            }
        }

        public class Match3OnApplyInGameBooster : TPEvent
        {
            public Match3OnApplyInGameBooster () {
            }
        }
    }
}
