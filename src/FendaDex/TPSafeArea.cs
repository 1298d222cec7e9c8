/*
 * Resizes its RectTransform to cover the screen's safe area, measured in the units of the nearest
 * parent canvas. While enabled it listens to the app's screen-size event. Awake and OnEnable each
 * force that event so the layout is applied at once. Each update turns the safe area into screen
 * fractions and scales them by the canvas size.
 */
using UnityEngine;

namespace FendaDex
{
    [RequireComponent(typeof(RectTransform))]
    [AddComponentMenu("TP/UI/TPSafeArea", 101)]
    [ExecuteInEditMode]
    public class TPSafeArea : MonoBehaviour
    {
        private RectTransform rectTransform;
        private Vector2 rootCanvasSize;
        private RectTransform parentCanvasTransform;

        private void Awake()
        {
            SetReferences();
            TPApp.ForceScreenResizeEvent();
        }

        private void OnEnable()
        {
            SetReferences();
            TPApp.ScreenSizeChangedEvent += UpdateDimensions;
            TPApp.ForceScreenResizeEvent();
        }

        private void OnDisable()
        {
            TPApp.ScreenSizeChangedEvent -= UpdateDimensions;
        }

        private void SetReferences()
        {
            var parentCanvas = GetComponentInParent<Canvas>();
            // Throws when no parent canvas exists, because the canvas size is needed for scaling.
            parentCanvas.ThrowIfNull("Must have Parent Canvas");

            parentCanvasTransform = parentCanvas.GetComponent<RectTransform>();
            rectTransform = GetComponent<RectTransform>();
        }

        private void UpdateDimensions()
        {
            var safeAreaRect = Screen.safeArea;
            // Example: on a 1000x2000 screen, a safe area starting at y 100 with height 1800 gives
            // a y fraction of 0.05 and a height fraction of 0.9. With a 540x1080 canvas this
            // becomes a bottom offset of 54 and a height of 972.
            var scaledSafeAreaRect = new Rect(
                safeAreaRect.x / Screen.width,
                safeAreaRect.y / Screen.height,
                safeAreaRect.width / Screen.width,
                safeAreaRect.height / Screen.height);

            // With pivot and both anchors at the canvas's bottom-left corner, offsetMin and
            // sizeDelta act directly as position and size measured from that corner.
            rectTransform.pivot = Vector2.zero;
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.zero;
            rectTransform.anchoredPosition = Vector2.zero;

            rectTransform.offsetMin = Vector2.Scale(scaledSafeAreaRect.position, parentCanvasTransform.sizeDelta);
            rectTransform.sizeDelta = Vector2.Scale(scaledSafeAreaRect.size, parentCanvasTransform.sizeDelta);
        }
    }
}
