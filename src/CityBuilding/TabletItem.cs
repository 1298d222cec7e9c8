/*
 * Base behaviour for tablet items that slide in through a SimpleInOutAnimation. On Start it resets
 * the scale to one, pushes the item to z = -10, and sets the animation to run from AnimationShiftY
 * on the Y axis to the origin. PlayAnimation then shows the item after the animation's own awake
 * delay.
 */
using UnityEngine;
using UnityEngine.Serialization;
using FendaDex;
using UnityEngine.UI;

namespace CityBuilding
{
    public class TabletItem : MonoBehaviour
    {
        [FormerlySerializedAs("inOutAnimation")]
        public SimpleInOutAnimation InOutAnimation;

        [FormerlySerializedAs("animationShiftY")]
        public float AnimationShiftY = -100f;

        public void PlayAnimation()
        {
            InOutAnimation.Show(InOutAnimation.awakeDelay, false);
        }

        protected void CancelAlphaAnimation()
        {
            var canvasGroup = InOutAnimation.gameObject.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 1f;
        }

        void SetupAnimation()
        {
            transform.localScale = Vector3.one;
            RectTransform rect = GetComponent<RectTransform>();

            Vector3 pos = rect.localPosition;
            pos.z = -10;
            rect.localPosition = pos;

            InOutAnimation.animationEnd = Vector3.zero;
            InOutAnimation.animationStart = new Vector3(0, AnimationShiftY, 0);
        }

        protected virtual void Start()
        {
            SetupAnimation();
        }
    }
}
