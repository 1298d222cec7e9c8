/*
 * Fills one goal entry. It swaps the icon when a sprite is given, then shows either a check icon
 * once the collected count reaches the target, or a "collected / goal" text with the collected
 * number tinted in a fail colour. Awake turns the inspector colour into a hex string for rich-text
 * tags, so UpdateLayout relies on Awake having run first.
 */
namespace Match3
{
    using UnityEngine;
    using UnityEngine.UI;

    public class GoalHolderLayout : MonoBehaviour
    {
        public Color failGoalColor;
        public Text amount;
        public Image image;
        public GameObject checkIcon;

        private string _hexFailColor;
        private const string COMPLETED_FORMAT_STRING = "{0}/{1}";
        private const string FAIL_FORMAT_STRING = "<color={0}>{1}</color> / {2}";

        public void UpdateLayout(CollectGoalState state, Sprite sprite = null)
        {
            if (sprite != null)
            {
                image.sprite = sprite;
            }

            // In the fail branch collected is below goal, so the clamp yields the collected count
            // unchanged.
            int actualAmount = Mathf.Min(state.goal, state.collected);

            if (state.collected >= state.goal)
            {
                amount.text = string.Empty;
                if (checkIcon != null) checkIcon.SetActive(true);
            }
            else
            {
                // With collected 3 and goal 10 this yields "<color=#RRGGBBAA>3</color> / 10".
                amount.text = string.Format(FAIL_FORMAT_STRING, _hexFailColor, actualAmount.ToString(), state.goal.ToString());
                if (checkIcon != null) checkIcon.SetActive(false);
            }
        }

        private void Awake()
        {
            if (amount == null)
            {
                FendaDex.FenleLix.LogError("OutOfMovesGoalUI: Could not find text component");
            }

            if (image == null)
            {
                FendaDex.FenleLix.LogError("OutOfMovesGoalUI: Could not find image component");
            }

            // ToHtmlStringRGBA returns hex digits without a leading hash, which the color tag
            // needs.
            _hexFailColor = "#" + ColorUtility.ToHtmlStringRGBA(failGoalColor);
        }
    }
}
