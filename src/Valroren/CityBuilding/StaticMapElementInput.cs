/*
 * Long-press handler for map elements that cannot be customized. When a long press is held for
 * more than one second and then released, it spawns a "not customizable" popup on the popup canvas
 * at the release point.
 */
using Valroren.ScreenFlow;
using FendaDex;
using UnityEngine;

namespace Valroren.CityBuilding
{
    public class StaticMapElementInput : LongPressGesture
    {
        private static readonly string NotCustomizablePrefabPath = "Customization/NotCustomizableText";
        private const float PRESS_INTERVAL = 1f;

        private float currentTime;

        protected override void HandleOnPress()
        {
            base.HandleOnPress();

            if (isLongPressing)
            {
                // The press time is recorded only when the base class reports a long press, and
                // the release check measures against it.
                currentTime = Time.timeSinceLevelLoad;
            }
        }

        protected override void HandleRelease()
        {
            if (!isLongPressing)
                return;

            // Holds of one second or less do nothing. For example, a press at 10.2 released at
            // 11.0 is 0.8 and is ignored, while a release at 11.5 is 1.3 and shows the popup.
            if (Time.timeSinceLevelLoad - currentTime <= PRESS_INTERVAL)
                return;

            GameObject notCustomizablePrefab = Resources.Load<GameObject>(NotCustomizablePrefabPath);
            Canvas canvas = ScreenManager.instance.popupCanvas;
            RectTransform canvasRectTransform = canvas.GetComponent<RectTransform>();
            Animator customizableTextAnimation = TPApp.InstanceManager.InstantiateAs<Animator>(notCustomizablePrefab, canvasRectTransform);

            if (customizableTextAnimation == null)
            {
                FenleLix.LogError("CustomizableMapElementInput: Could not find an animator");
                return;
            }


            Vector2 localPoint;
            // The release screen point is converted into the canvas rectangle's local space, using
            // the canvas camera, so the popup appears under the finger.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, releaseGesture.ScreenPosition, canvas.worldCamera, out localPoint);

            RectTransform animationTransform = customizableTextAnimation.GetComponent<RectTransform>();
            animationTransform.anchoredPosition = localPoint;

            base.HandleRelease();
        }

        protected override void Awake()
        {
            base.Awake();

            // Long press is turned on after the base setup so the press and release handlers above
            // receive long presses.
            IsLongPressEnabled = true;
        }
    }
}
