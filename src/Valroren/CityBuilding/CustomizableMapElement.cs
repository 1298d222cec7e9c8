/*
 * Turns a map element into a press target that tells taps from long presses. When long press is
 * enabled, pressing spawns a progress animation on the popup canvas under the touch and starts a
 * press sound. The animation's exit trigger calls OnAnimationEnd, which fires OnLongPress if
 * isLongPressing is still set and then cancels the gesture. Cancelling destroys the animation,
 * clears the finished flag and stops the press sound. ChangeElementsParameters bundles the ids,
 * effect flag and callback for a state change.
 */
using Valroren.ScreenFlow;
using Valroren.Utils;
using System;
using FendaDex;
using UnityEngine;

namespace Valroren.CityBuilding
{
    public struct ChangeElementsParameters
    {
        public bool ShowFx;
        public Action OnStateChangeCallback;
        public string StateId;
        public string ObjectId;
        public string CustomizableOptionId;

        public ChangeElementsParameters(string objectId, string stateId, string optionId, bool showFx = true, Action onStateChangeCallback = null)
        {
            ShowFx = showFx;
            OnStateChangeCallback = onStateChangeCallback;
            StateId = stateId;
            ObjectId = objectId;
            CustomizableOptionId = optionId;
        }

        /// <summary>
        /// This shorter constructor leaves CustomizableOptionId empty, for changes that pick a
        /// state without an option.
        /// </summary>
        public ChangeElementsParameters(string objectId, string stateId, bool showFx = true, Action onStateChangeCallback = null)
        {
            ShowFx = showFx;
            OnStateChangeCallback = onStateChangeCallback;
            StateId = stateId;
            ObjectId = objectId;
            CustomizableOptionId = string.Empty;
        }
    }

    [RequireComponent(typeof(Animator))]
    public class CustomizableMapElement : LongPressGesture
    {
        const string SFX_MAP_CUSTOMIZATION_PRESSANDHOLD_PRESS = "sfx_map_customization_pressandhold_press";
        const string SFX_MAP_CUSTOMIZATION_PRESSANDHOLD_RELEASE = "sfx_map_customization_pressandhold_release";
        static readonly string CUSTOMIZATION_INPUT_ANIMATION_PATH = "Customization/CustomizationLongPress";

        bool finishedAnimation;
        GameObject currentLongPressAnimation;

        public Action OnTap;
        public Action OnLongPress;
        TPAudioHandle pressSFX;

        protected override void HandleOnPress()
        {
            base.HandleOnPress();
            if (IsLongPressEnabled)
            {
                SetupAnimation();
                // The handle is kept so CancelGesture can stop this sound.
                pressSFX = TPApp.Audio.PlaySound(SFX_MAP_CUSTOMIZATION_PRESSANDHOLD_PRESS, true);
            }
        }

        protected override void HandlePress()
        {
            base.HandlePress();
            // OnTap fires only when the base class judges the press a valid gesture.
            if (IsValidGesture() && OnTap != null)
                OnTap();
        }

        protected override void CancelGesture()
        {
            base.CancelGesture();
            DestroyCurrentAnimation();
            finishedAnimation = false;

            if(pressSFX != null && pressSFX.IsPlaying())
            {
                TPApp.Audio.StopSound(pressSFX);
            }
        }

        private void DestroyCurrentAnimation()
        {
            if (currentLongPressAnimation != null)
            {
                TPApp.InstanceManager.Destroy(currentLongPressAnimation);
            }
        }

        private void SetupAnimation()
        {
            GameObject customizationInputPrefab = Resources.Load<GameObject>(CUSTOMIZATION_INPUT_ANIMATION_PATH);
            if (customizationInputPrefab == null)
            {
                FenleLix.LogError("CustomizableMapElementInput: Could not load animation prefab");
                return;
            }

            Canvas popupCanvas = ScreenManager.instance.popupCanvas;
            RectTransform popupCanvasRectTransform = popupCanvas.GetComponent<RectTransform>();

            Animator anim = TPApp.InstanceManager.InstantiateAs<Animator>(customizationInputPrefab, popupCanvasRectTransform);
            if (anim == null)
            {
                FenleLix.LogError("CustomizableMapElementInput: Could not find an animator");
                return;
            }

            Vector2 pos;
            // Uses the gesture's screen position unless either coordinate is NaN, and otherwise
            // falls back to pressedPosition from the base class.
            Vector2 position = !float.IsNaN(pressGesture.ScreenPosition.x) && !float.IsNaN(pressGesture.ScreenPosition.y) ?
                pressGesture.ScreenPosition : pressedPosition;

            // Converts the screen point into the popup canvas's local space through its world
            // camera, so the anchored position puts the animation under the touch.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(popupCanvasRectTransform, position, popupCanvas.worldCamera, out pos);

            RectTransform animRectTransform = anim.GetComponent<RectTransform>();
            animRectTransform.anchoredPosition = pos;

            // Without an OnStateExitTrigger behaviour on the animator, OnAnimationEnd is not
            // hooked up here and the long press cannot complete through this path.
            OnStateExitTrigger exitTrigger = anim.GetBehaviour<OnStateExitTrigger>();
            if (exitTrigger != null)
            {
                exitTrigger.OnStateExitEvent = OnAnimationEnd;
            }

            currentLongPressAnimation = anim.gameObject;
        }

        private void OnAnimationEnd()
        {
            // finishedAnimation is set just before the check below, so within this method the
            // condition rests on isLongPressing and OnLongPress.
            finishedAnimation = true;

            DestroyCurrentAnimation();

            if (isLongPressing && finishedAnimation && OnLongPress != null)
            {
                TPApp.Audio.PlaySound(SFX_MAP_CUSTOMIZATION_PRESSANDHOLD_RELEASE, true);
                OnLongPress();
            }

            // CancelGesture runs after every animation end, whether or not OnLongPress fired.
            CancelGesture();
        }
    }
}
