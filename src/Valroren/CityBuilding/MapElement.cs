/*
 * Shows one map object in its current state as a child prefab and swaps that prefab when the state
 * changes. Each change request wraps the swap in an action. That action runs after the old
 * object's out-animations end when effects are wanted and such animations exist; otherwise it runs
 * at once. Static states get a StaticMapElementInput, and customizable states get a
 * CustomizableMapElement whose press, tap and long press feed the customization flow. After a new
 * object appears, its in-animations play before any particle effect. Customizable states can also
 * add a selection overlay and a tween sequence from a shared animation config.
 */
using System.Collections.Generic;
using DG.Tweening;
using Valroren.CityBuilding.ScreenFlow;
using Valroren.MapAnimations;
using FendaDex;
using UnityEngine;

namespace Valroren.CityBuilding
{
    public class MapElement : MonoBehaviour
    {
        /// <summary>
        /// Resources path of the animation config that all elements share through the static field
        /// below.
        /// </summary>
        private static readonly string CONFIG_PATH = "Customization/CustomizationAnimationConfig";

        public string ObjId;

        GameObject currentStateObj;
        /// <summary>
        /// Static, so the first Awake loads it and every later element reuses it.
        /// </summary>
        private static CustomizationAnimationConfig customizationAnimationConfig;

        private CustomizationFlow customizationFlow;
        /// <summary>
        /// Kept so DestroyTween can stop the sequence before the state object is replaced.
        /// </summary>
        private Sequence tweenSequence;

        public void ChangeToStaticState(StaticMapElementState newMapElementState, bool showFx = true, System.Action callback = null)
        {
            // Wrapping the swap and the callback together lets them run now or later, after the
            // out-animations.
            var action = new System.Action(() =>
            {
                UpdateToStaticState(newMapElementState, showFx);
                if (callback != null)
                {
                    callback();
                }
            });

            // With no current object, as on the first state shown, there is nothing to animate
            // out.
            if (currentStateObj != null)
            {
                // AnimateStateChange is only called when effects are wanted. It returns true only
                // when it has scheduled the action itself.
                if (showFx && AnimateStateChange(action))
                {
                    return;
                }
            }

            action.Invoke();
        }

        public void ChangeToCustomizableState(MapElementState mapElementState, CustomizableOption option, bool showFx = true, System.Action callback = null)
        {
            var action = new System.Action(() =>
            {
                // Stops the old object's tweens before the customizable swap, even when there is
                // no old object.
                DestroyTween();                
                UpdateToCustomizableState(mapElementState, option, showFx);
                if (callback != null)
                {
                    callback();
                }
            });

            if (currentStateObj != null)
            {
                if (showFx && AnimateStateChange(action))
                {
                    return;
                }
            }

            action.Invoke();
        }

        /// <summary>
        /// Must run before a customizable state is shown, because that state's press, tap and
        /// long-press handlers read customizationFlow.
        /// </summary>
        public void Setup(CustomizationFlow customizationFlow, string objId)
        {
            this.customizationFlow = customizationFlow;
            ObjId = objId;
        }

        void UpdateToCustomizableState(MapElementState mapElementState, CustomizableOption option, bool showFx)
        {
            // The effect callback runs inside InstantiateStateOnMap, and only when showFx is true.
            GameObject instantiatedCurrentState = InstantiateStateOnMap(option.Prefab, showFx, () => PlayCustomizationFx(option.Fx));
            if (instantiatedCurrentState == null)
            {
                return;
            }

            // Without effects, the blink effect is removed at once. With effects, it is left for
            // OnLeaveCustomizationMode, which PlayCustomizationFx subscribes only in customization
            // mode.
            if (!showFx)
            {
                RemoveBlinkEffect();
            }

            // The handlers below capture these parameters, so every tap or long press asks for
            // this same state and option with effects on.
            ChangeElementsParameters parameters = new ChangeElementsParameters()
            {
                ObjectId = ObjId,
                StateId = mapElementState.StateId,
                CustomizableOptionId = option.OptionId,
                ShowFx = true
            };

            CustomizableMapElement interactiveElement = instantiatedCurrentState.AddComponent<CustomizableMapElement>();
            interactiveElement.OnPress = () =>
            {
                // Worked out again on each press, so a long press is only allowed outside
                // customization mode.
                interactiveElement.IsLongPressEnabled = !customizationFlow.IsOnCustomizationMode;
            };
            interactiveElement.OnTap = () =>
            {
                // A tap acts only in map customization mode when this element is the target. It
                // also turns off the long press so the same touch does not change the state twice.
                if (customizationFlow.IsOnMapCustomizationMode && customizationFlow.IsTargetElementEquals(ObjId))
                {
                    interactiveElement.IsLongPressEnabled = false;
                    customizationFlow.ChangeMapElementState(parameters, CustomizationFlowContext.MAP);
                }
            };
            interactiveElement.OnLongPress = () =>
            {
                // A long press always asks for the change. The popup is enabled only after the
                // pre-map tutorial has been shown.
                if (customizationFlow.CustomizationTutorialFlow.WasPreMapTutorialShown())
                {
                    customizationFlow.CustomizationTutorialFlow.EnableShowCustomizationPopup();
                }
                customizationFlow.ChangeMapElementState(parameters, CustomizationFlowContext.MAP);
            };
        }

        void PlayCustomizationFx(GameObject optionFx)
        {
            if (optionFx != null)
            {
                PlayFx(optionFx);
            }

            // The selection overlay is added only in customization mode and only when the shared
            // config has a prefab for it. It is parented to the current state object.
            if (customizationFlow != null && customizationFlow.IsOnCustomizationMode && customizationAnimationConfig &&
                customizationAnimationConfig.SelectedAnimationPrefab != null)
            {
                
                GameObject animationContainer = TPApp.InstanceManager.Instantiate(customizationAnimationConfig.SelectedAnimationPrefab);
                if(animationContainer != null)
                {
                    animationContainer.transform.SetParent(currentStateObj.transform);
                }

                // Removed again by OnLeaveCustomizationMode when customization ends.
                customizationFlow.OnLeaveCustomization += OnLeaveCustomizationMode;
            }

            // Runs in every mode, using the shared config's animation parameters.
            PlayTweenSequence(customizationAnimationConfig.AnimationParameters);
        }

        /// <summary>
        /// Each parameter becomes one tween placed at its StartAt time, so tweens can overlap. For
        /// example, a scale starting at 0 for 0.3 and a move starting at 0.1 both run between 0.1
        /// and 0.3. From is passed as the tween's end value, and types other than scale and
        /// translate are skipped.
        /// </summary>
        private void PlayTweenSequence(List<AnimationParameters> animationParameters)
        {
            tweenSequence = DOTween.Sequence();

            foreach (AnimationParameters animationParameter in animationParameters)
            {
                Tween timeline = null;
                switch (animationParameter.AnimationType)
                {
                    case AnimationType.SCALE:
                        timeline = currentStateObj.transform.DOScale(animationParameter.From, animationParameter.AnimationDuration)
                            .SetEase(animationParameter.AnimationCurve);
                        break;
                    case AnimationType.TRANSLATE:
                        timeline = currentStateObj.transform.DOLocalMove(animationParameter.From, animationParameter.AnimationDuration)
                            .SetEase(animationParameter.AnimationCurve);
                        break;
                }

                if (timeline != null)
                {
                    tweenSequence.Insert(animationParameter.StartAt, timeline);
                }
            }

            tweenSequence.Play();
        }

        void UpdateToStaticState(StaticMapElementState newMapElementState, bool showFx)
        {
            GameObject instantiatedCurrentState = InstantiateStateOnMap(newMapElementState.StateObj, showFx, () => PlayFx(newMapElementState.ChangeFx));

            if (instantiatedCurrentState != null)
            {
                // The input component is added only when a state object exists.
                instantiatedCurrentState.AddComponent<StaticMapElementInput>();
            }
        }

        /// <summary>
        /// Destroys the current object and puts the new prefab under this element at its local
        /// origin. Then it runs the effect action if showFx is true, and returns the current
        /// object.
        /// </summary>
        GameObject InstantiateStateOnMap(GameObject currentState, bool showFx, System.Action actionFx)
        {
            if (currentStateObj != null)
            {
                DestroyStateObj();
            }

            if (currentState != null)
            {
                currentStateObj = TPApp.InstanceManager.Instantiate(currentState);
                currentStateObj.transform.SetParent(transform);
                currentStateObj.transform.localPosition = Vector3.zero;
            }

            if (showFx)
            {
                actionFx();
            }

            return currentStateObj;
        }

        /// <summary>
        /// Initialises the controller and resets it to its starting pose. When in-animations exist,
        /// the particle effect waits until TPTimer sees them all ended; otherwise it plays at once.
        /// </summary>
        void PlayFx(GameObject fx)
        {
            StateAnimationController stateAnimationController = null;
            if (currentStateObj != null)
            {
                stateAnimationController = currentStateObj.GetComponent<StateAnimationController>();
            }

            if (stateAnimationController != null)
            {
                stateAnimationController.Init();
                stateAnimationController.ApplyInAnimationStartState();
            }

            bool hasInAnimations = stateAnimationController != null && stateAnimationController.hasInAnimations;

            if (hasInAnimations)
            {
                stateAnimationController.StateTransitionIn();
                TPTimer.RunWhenCondition(stateAnimationController.AllAnimationsEnded, () => PlayParticleFx(fx));
            }
            else
            {
                PlayParticleFx(fx);
            }
        }

        /// <summary>
        /// Returns true only when out-animations exist and the change was scheduled to run after
        /// they end. The caller then skips running the change itself.
        /// </summary>
        bool AnimateStateChange(System.Action changeStateCallback)
        {
            StateAnimationController stateAnimationController = currentStateObj.GetComponent<StateAnimationController>();
            if (stateAnimationController != null && stateAnimationController.hasOutAnimations)
            {
                WaitAndDoCallback waitCallback = () => changeStateCallback();
                ConditionCheckCallback ConditionCheck = () => stateAnimationController.AllAnimationsEnded();

                stateAnimationController.StateTransitionOut();
                TPTimer.RunWhenCondition(ConditionCheck, waitCallback);

                return true;
            }

            return false;
        }

        void PlayParticleFx(GameObject changeFx)
        {
            bool hasChangeFx = changeFx != null;

            if (hasChangeFx)
            {
                PlayStateInFx(changeFx);
            }
        }

        void PlayStateInFx(GameObject fx)
        {
            TPApp.Audio.PlaySound("sfx_task_done_map_transform");
            GameObject fxInst = TPApp.InstanceManager.Instantiate(fx);
            // The effect is placed at this element's world position and is not parented to it.
            fxInst.transform.position = transform.position;
        }

        void DestroyStateObj()
        {
            // Tweens are killed first so none is left acting on the destroyed transform.
            DestroyTween();
            TPApp.InstanceManager.Destroy(currentStateObj);
        }

        void DestroyTween()
        {
            if (tweenSequence != null)
            {
                // Kills both the stored sequence and any other tween that targets the state
                // object's transform.
                tweenSequence.Kill();
            }

            if (currentStateObj != null)
            {
                currentStateObj.transform.DOKill();
            }
        }

        private void OnLeaveCustomizationMode()
        {
            RemoveBlinkEffect();
            if (customizationFlow != null)
            {
                // Unsubscribes itself, so each subscription removes the blink only once.
                customizationFlow.OnLeaveCustomization -= OnLeaveCustomizationMode;
            }
        }

        private void RemoveBlinkEffect()
        {
            // Searches the current state object's children and destroys the whole GameObject that
            // carries the blink effect.
            BlinkEffect blinkEffect = currentStateObj.GetComponentInChildren<BlinkEffect>();
            if (blinkEffect)
            {
                TPApp.InstanceManager.Destroy(blinkEffect.gameObject);
            }
        }

        void Awake()
        {
            // Only the first element to wake loads the config; the rest find the static field
            // already set.
            if (customizationAnimationConfig == null)
            {
                customizationAnimationConfig = Resources.Load<CustomizationAnimationConfig>(CONFIG_PATH);
            }
        }
    }
}
