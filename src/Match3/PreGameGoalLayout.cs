/*
 * Fills in one pre-game goal element from a holder to join, a text, a localization term for the
 * piece and an icon. The element is reparented, moved 5 units back along its own z axis and
 * rescaled to one. The translated piece name is then written into the first parameter of its child
 * localization params, so that component needs at least one parameter.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Match3 {
    public class PreGameGoalLayout : MonoBehaviour {
        public Image GoalsImage;
        private Transform goalLayout;

        private void Awake() {
            goalLayout = transform as Transform;
        }

        public virtual void InsertGoalLayoutElement(GameObject goalsHolder, string customText, string pieceName, Sprite goalSprite) {
            goalLayout.SetParent(goalsHolder.transform);
            goalLayout.Translate( 0, 0, -5);
            goalLayout.localScale = Vector3.one;
            GoalsImage.sprite = goalSprite;
            Text goalText = goalLayout.GetComponentInChildren<Text>();
            goalText.text = customText;
            var localizedParam = goalLayout.GetComponentInChildren<I2.Loc.LocalizationParamsManager>();
            pieceName = LocalizationManager.GetTermTranslation(pieceName);
            localizedParam.SetParameterValue(localizedParam._Params[0].Name, pieceName);
        }
    }
}
