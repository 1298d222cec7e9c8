/*
 * Shows one tutorial page: its sprite, localized text and button label come from the TutorialType
 * set through SetTutorialPopup. Bubble and jam each have two pages, so hiding the first page moves
 * to the second instead of closing. On the final close, a tutorial-step analytics event is sent,
 * the base hide runs, and an event tells listeners which tutorial ended.
 */
using System.Collections.Generic;
using Valroren.Analytics;
using FendaDex;
using FendaDex.Events;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using FendaDex.Audio;

namespace Match3
{
    public class Match3TutorialPopup : PopupBase
    {
        private const string POPUP_NAME = "tutorial_popup_";

        private const string BUTTON_ALTERNATIVE_LABEL = "next_bt";
        private const string BUTTON_LABEL = "play_bt";

        /// <summary>
        /// The enum's int value indexes tutorialSprites and tutorialLocales, so both arrays must
        /// follow this order.
        /// </summary>
        public enum TutorialType
        {
            match3Basic,
            specialPiecesLine,
            specialPiecesCross,
            drink,
            popsicle,
            seaHorse,
            coconut,
            bubble,
            bubble2,
            twig,
            pearl,
            teleport,
            popsicleLine,
            rainbow,
            jam,
            jam2,
            jamline,
            rope,
            box,
            none
        }

        [Header("Tutorial")]
        public Image tutorialImage;
        public Localize tutorialDescriptLocalize;

        public string[] tutorialLocales;
        public Sprite[] tutorialSprites;

        public Button okButton;
        public Text okButtonText;

        int tutorialStage = 0;
        TutorialType _tutorialType;

        /// <summary>
        /// The second bubble and jam pages report the same id as their first page, so the pair
        /// counts as one step. The "none" value has no entry.
        /// </summary>
        private readonly Dictionary<TutorialType, string> _tutorialAnalyticsStrings = new Dictionary<TutorialType, string>()
        {
            {TutorialType.match3Basic, "00_tutorial_match3_basic"},
            {TutorialType.specialPiecesLine, "01_tutorial_line"},
            {TutorialType.specialPiecesCross, "02_tutorial_cross"},
            {TutorialType.drink, "03_tutorial_drink"},
            {TutorialType.popsicle, "04_tutorial_popsicle"},
            {TutorialType.seaHorse, "05_tutorial_seahorse"},
            {TutorialType.coconut, "06_tutorial_coconut"},
            {TutorialType.bubble, "07_tutorial_bubble"},
            {TutorialType.bubble2, "07_tutorial_bubble"},
            {TutorialType.twig, "08_tutorial_twig"},
            {TutorialType.pearl, "tutorial_pearl"},
            {TutorialType.teleport, "tutorial_teleport"},
            {TutorialType.popsicleLine, "tutorial_popsicleLine"},
            {TutorialType.rainbow, "tutorial_rainbow"},
            {TutorialType.jam, "tutorial_jam"},
            {TutorialType.jam2, "tutorial_jam"},
            {TutorialType.jamline, "tutorial_jamline"},
            {TutorialType.box, "tutorial_box"},
            {TutorialType.rope, "tutorial_rope"},
        };

        public void HideTutorialPopUp()
        {
            // Closing the first bubble or jam page shows the second page instead of hiding the
            // popup.
            if (_tutorialType == TutorialType.bubble)
            {
                SetTutorialPopup(TutorialType.bubble2);
            }
            else if (_tutorialType == TutorialType.jam)
            {
                SetTutorialPopup(TutorialType.jam2);
            }
            else
            {
                LogTutorialStepAnalytics();
                // This calls the base Hide, so it doesn't re-enter the override below.
                base.Hide(0,true);
                TPEventManager.DispatchEvent(new Event.Match3HideTutorialPopupEvent(_tutorialType));
            }
        }

        public void SetTutorialPopup(TutorialType tutorialType)
        {
            _tutorialType = tutorialType;
            tutorialImage.sprite = tutorialSprites[(int)_tutorialType];

            tutorialImage.SetNativeSize();

            LayoutElement tutorialLayout = tutorialImage.GetComponent<LayoutElement>();
            // Minimum sizes match the sprite's pixel rect, so the layout can't shrink the image
            // below its native size.
            tutorialLayout.minHeight = tutorialImage.sprite.rect.height;
            tutorialLayout.minWidth = tutorialImage.sprite.rect.width;

            tutorialDescriptLocalize.SetTerm(tutorialLocales[(int)_tutorialType]);

            // The object name becomes the prefix plus the lower-cased enum name, for example
            // "tutorial_popup_seahorse" for seaHorse.
            name = POPUP_NAME + tutorialType.ToString().ToLower();
            TPBackKeyManager.RegisterBackKeyEvent(HideTutorialPopUp);

            // The first bubble page gets the "next" label because another page follows it.
            if (_tutorialType == TutorialType.bubble)
            {
                okButtonText.text = LocalizationManager.GetTermTranslation(BUTTON_ALTERNATIVE_LABEL);
            }
            else
            {
                okButtonText.text = LocalizationManager.GetTermTranslation(BUTTON_LABEL);
            }
        }

        public void LogTutorialStepAnalytics()
        {
            // The assert catches a type that has no analytics id, such as none, before the
            // dictionary lookup runs.
            FenleLix.Assert(_tutorialAnalyticsStrings.ContainsKey(_tutorialType));
            TutorialStepFinishedEvent tutorialEvent = new TutorialStepFinishedEvent(_tutorialAnalyticsStrings[_tutorialType]);
            tutorialEvent.Submit();
        }

        public override void Hide(float delay = 0, bool deregisterBackKey = true)
        {
            // The back key is released first; if the next step opens a second page,
            // SetTutorialPopup registers it again.
            TPBackKeyManager.DeRegisterBackKeyEvent();
            HideTutorialPopUp();
        }
    }
}
