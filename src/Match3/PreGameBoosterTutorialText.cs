using Match3.Analytics;
using Match3Puzzle.Audio;
using Valroren.ScreenFlow;
using FendaDex.Events;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is responsible for showing the corresponding text of a specific PreGameBoosterButton. 
/// Each object that has a PreGameTutorialText must have a booster type. Then, when the event EnterPreGameTutorial is called, the booster specified
/// in it must match the type in PreGameTutorialText, in that case the text will be shown, otherwise it will be destroyed.
/// </summary>
namespace Match3
{
    public class PreGameTutorialText : MonoBehaviour
    {
        [SerializeField]
        private BoosterInfo.PreGameBoosters boosterType;

        private Text text;
        
        private void OnEnterPreGameTutorial(TPEvent tpEvent) {
            var enterPreGameTutorialEvent = (EnterPreGameTutorial) tpEvent;
            var boosterType = enterPreGameTutorialEvent.BoosterType;

            // A text for a different booster destroys itself instead of just hiding. After one
            // event, only the text for the announced booster remains.
            if (boosterType != this.boosterType) {
                Destroy(gameObject);
                return;
            }

            text.enabled = true;
        }
        
        private void Awake() {
            text = GetComponent<Text>();
            // The text is hidden from Awake so nothing shows before the event. The listener is
            // removed in OnDestroy, including when the object destroys itself.
            text.enabled = false;
            FendaDex.Events.TPEventManager.AddEventListener<EnterPreGameTutorial>(OnEnterPreGameTutorial);
        }
        
        private void OnDestroy() {
            FendaDex.Events.TPEventManager.RemoveEventListener<EnterPreGameTutorial>(OnEnterPreGameTutorial);
        }
    }
}
