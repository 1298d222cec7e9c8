/*
 * Drives the player's customization of one map element at a time. A caller asks for a state
 * change: static states are applied at once, while customizable states first change the element's
 * state and then, from that change's callback, open a popup listing the element's options.
 * Selecting an option previews it through the model. Accepting it commits the change, and in the
 * MAP context it first pays through PlayerStatus.DecrementSC or sends the player to the shop.
 * Cancelling reverts the preview. The fields currentObjId, currentOptions and
 * isOnCustomizationMode describe the open session, and ClearCurrentCustomization resets them.
 */
using static Valroren.CityBuilding.Map;
using Match3;
using Valroren.Analytics;
using Valroren.RemoteConfig;
using Valroren.ScreenFlow;
using System;
using System.Collections.Generic;
using FendaDex;

namespace Valroren.CityBuilding.ScreenFlow
{
    /// <summary>
    /// Where a customization was started from. NARRATIVE treats every option as bought. MAP enables
    /// buying, the cancel button and the map tutorial checks.
    /// </summary>
    public enum CustomizationFlowContext
    {
        NARRATIVE,
        MAP,
        PURCHASES,
    }

    public class CustomizationFlow
    {
        /// <summary>
        /// OnEnterCustomization is raised on every StartCustomization, and OnLeaveCustomization on
        /// accept or cancel. SetupCustomizationPopup also subscribes the tutorial popup's hide to
        /// the enter event.
        /// </summary>
        public Action OnEnterCustomization = null;
        public Action OnLeaveCustomization = null;
        public CustomizationTutorialFlow CustomizationTutorialFlow = null;

        private CustomizationPopup customizationPopup = null;
        private const string CUSTOMIZATION_POPUP = "customizationPopup";
        private const string CUSTOMIZATION_POPUP_WITH_HUD = "customizationPopupWithHud";

        /// <summary>
        /// Callback from the latest ChangeMapElementState call. It runs after an accepted
        /// customization, or straight away when the object or state id is invalid.
        /// </summary>
        private Action onChangeAccepted = null;

        private readonly MapElementsModel model;
        private CameraMapController cameraMapController;

        private Valroren.ScreenFlow.ShopScreenFlow shopScreenFlow = null;

        private const string NULL_CUSTOMIZABLE_STATE = "CustomizationFlow: Customizable state is null";
        private const string NULL_OPTIONS = "CustomizationFlow: Customizable options are null";
        private const string EMPTY_OPTIONS = "CustomizationFlow: Customizable options is empty";

        private const string SFX_MAP_CUSTOMIZATION_CONFIRM = "sfx_map_customization_confirm";
        private const string SFX_MAP_CUSTOMIZATION_CANCEL = "sfx_map_customization_cancel";
        private const string SFX_MAP_CUSTOMIZATION_CHOOSE = "sfx_map_customization_choose";

        /// <summary>
        /// The constructor overrides this initializer with MAP, and StartCustomization replaces it
        /// for each session.
        /// </summary>
        private CustomizationFlowContext currentCustomizationContext = CustomizationFlowContext.NARRATIVE;
        private bool isOnCustomizationMode = false;
        /// <summary>
        /// Id of the element being customized; null or empty means no session is open.
        /// StartCustomization ignores a repeat request for the same id.
        /// </summary>
        private string currentObjId;

        /// <summary>
        /// Option the element had when customization started; analytics report it as the previous
        /// option.
        /// </summary>
        private string currentOptionId;
        /// <summary>
        /// Options shown in the popup. GetOptionPrice also looks prices up in this list.
        /// </summary>
        private List<CustomizableOptionState> currentOptions = null;
        private TPAudioHandle sfxAudioHandle = null;
        /// <summary>
        /// False for the first selection after a MAP StartCustomization, so the popup's preselected
        /// option plays no choose sound. Later selections, and every selection in other contexts,
        /// play it.
        /// </summary>
        private bool selectCustomizationAudioEnabled = false;

        private CustomizationRemoteConfig customizationRemoteConfig = null;

        private bool isShowingTutorial;
        public CustomizationFlow(ShopScreenFlow shopScreenFlow, MapElementsModel model, CameraMapController cameraController, CustomizationTutorialFlow customizationTutorialFlow)
        {
            this.model = model;
            this.shopScreenFlow = shopScreenFlow;
            this.CustomizationTutorialFlow = customizationTutorialFlow;
            cameraMapController = cameraController;
            currentCustomizationContext = CustomizationFlowContext.MAP;
            isOnCustomizationMode = false;
            this.shopScreenFlow = shopScreenFlow;
        }

        public bool IsOnMapCustomizationMode
        {
            // True only while a session is open that was started from the map.
            get { return currentCustomizationContext.Equals(CustomizationFlowContext.MAP) && isOnCustomizationMode; }
        }

        public bool IsOnCustomizationMode
        {
            get { return isOnCustomizationMode; }
        }

        /// <summary>
        /// Previews an option without committing it. It stops any choose sound that is still
        /// playing so clicks don't overlap, then plays a new one unless this is the silent first
        /// selection.
        /// </summary>
        private void SelectOption(ChangeElementsParameters parameters)
        {
            LogCustomizationSelectedAnalytics(parameters);

            if (sfxAudioHandle != null && sfxAudioHandle.IsPlaying())
            {
                TPApp.Audio.StopSound(sfxAudioHandle);
            }

            if (selectCustomizationAudioEnabled)
            {
                sfxAudioHandle = (TPApp.Audio.PlaySound(SFX_MAP_CUSTOMIZATION_CHOOSE));
            }
            selectCustomizationAudioEnabled = true;
            model.ChangeMapElementState(parameters);
        }

        /// <summary>
        /// In MAP context, an option the player can't afford closes the session and opens the shop;
        /// the shop's callback restarts customization with the same parameters. Otherwise the
        /// change is committed, the tutorial is marked shown for this context, and the session is
        /// cleared.
        /// </summary>
        private void ApplyCustomization(ChangeElementsParameters parameters)
        {
            if (currentCustomizationContext == CustomizationFlowContext.MAP && !TryBuyCustomizationOption(parameters))
            {
                // Clearing first empties currentObjId, so StartCustomization from the shop
                // callback is not skipped as a repeat of the same element.
                ClearCurrentCustomization();
                shopScreenFlow.ShowShopPopup(() =>
                {
                    StartCustomization(parameters, CustomizationFlowContext.MAP);
                });
                return;
            }

            TPApp.Audio.PlaySound(SFX_MAP_CUSTOMIZATION_CONFIRM);

            model.ApplyMapElementChanges(parameters);
            LogCustomizationChangedAnalytics(parameters);
            if (onChangeAccepted != null)
            {
                onChangeAccepted();
            }

            if (OnLeaveCustomization != null)
            {
                OnLeaveCustomization();
            }
            // After any accept, CanShowTutorial returns false for this context from then on.
            CustomizationTutorialFlow.SetTutorialAsShown(currentCustomizationContext);
            ClearCurrentCustomization();
        }

        /// <summary>
        /// Returns true when the option is already owned; otherwise it deducts the price if the
        /// balance covers it. Example: price 50 with a balance of 40 returns false and deducts
        /// nothing; with a balance of 60 it returns true and leaves 10.
        /// </summary>
        private bool TryBuyCustomizationOption(ChangeElementsParameters parameters)
        {
            if (IsCustomizationOptionAvailable(parameters))
            {
                return true;
            }

            int price = GetOptionPrice(parameters.CustomizableOptionId);
            int playerStatusSC = PlayerStatus.GetCurrentSC();
            if (playerStatusSC < price)
            {
                return false;
            }

            PlayerStatus.DecrementSC(price, "Customization");
            return true;
        }

        private void LogCustomizationSelectedAnalytics(ChangeElementsParameters parameters)
        {
            // Both prices come from currentOptions. An id that is not found, such as a null
            // starting option, logs an error and uses the model's default price.
            CustomizationSelectedEvent customizationEvent = new CustomizationSelectedEvent(parameters.ObjectId, currentOptionId, GetOptionPrice(currentOptionId), parameters.CustomizableOptionId, GetOptionPrice(parameters.CustomizableOptionId));
            FenleLix.Log(customizationEvent.ToString());
            customizationEvent.Submit();
        }

        private void LogCustomizationChangedAnalytics(ChangeElementsParameters parameters)
        {
            CustomizationChangedEvent customizationEvent = new CustomizationChangedEvent(parameters.ObjectId, currentOptionId, GetOptionPrice(currentOptionId), parameters.CustomizableOptionId, GetOptionPrice(parameters.CustomizableOptionId));
            FenleLix.Log(customizationEvent.ToString());
            customizationEvent.Submit();
        }

        public void ChangeMapElementState(ChangeElementsParameters changeElementsParameters, CustomizationFlowContext context)
        {
            ChangeMapElementState(changeElementsParameters, context, null);
        }

        /// <summary>
        /// Routes the request by the kind of state: static states are applied immediately with the
        /// callback attached, and customizable ones open a session. On an unknown object id or
        /// state id the callback still runs, so the caller is not left waiting.
        /// </summary>
        public void ChangeMapElementState(ChangeElementsParameters parameters, CustomizationFlowContext context, Action onChangeAcceptedCallback)
        {
            MapElementConfig mapElement = model.GetMapElementConfig(parameters.ObjectId);
            // Stored before validation, because ApplyCustomization invokes it later when the
            // player accepts.
            onChangeAccepted = onChangeAcceptedCallback;
            if (mapElement == null)
            {
                string invalidObjectId = parameters.ObjectId;
                FenleLix.LogError(string.Format("CustomizationFlow: Invalid Object Id ({0})!", invalidObjectId));

                if (onChangeAccepted != null)
                {
                    onChangeAccepted();
                }

                return;
            }

            if (mapElement.IsStaticState(parameters.StateId))
            {
                ChangeMapElementToStaticState(parameters, onChangeAccepted);
            }
            else if (mapElement.IsCustomizableState(parameters.StateId))
            {
                ChangeMapElementToCustomizableState(parameters, context);
            }
            else
            {
                FenleLix.LogError(string.Format("CustomizationFlow: invalid state id: {0}", parameters.StateId));

                if (onChangeAccepted != null)
                {
                    onChangeAccepted();
                }
            }
        }

        /// <summary>
        /// Returns true when the given id differs from the element currently being customized.
        /// </summary>
        public bool IsTargetElementEquals(string parametersObjectId)
        {
            return !parametersObjectId.Equals(currentObjId);
        }

        private void ChangeMapElementToStaticState(ChangeElementsParameters parameters, Action onStateChangeCallback)
        {
            // The caller's callback is passed to the model on the parameters; the state is then
            // changed and applied in one step.
            parameters.OnStateChangeCallback = onStateChangeCallback;
            model.ChangeMapElementState(parameters);
            model.ApplyMapElementChanges(parameters);
        }

        private void ChangeMapElementToCustomizableState(ChangeElementsParameters parameters, CustomizationFlowContext context)
        {
            // A new parameters object carries the state change, and StartCustomization is set as
            // its state-change callback. The original parameters, including CustomizableOptionId,
            // go to StartCustomization.
            ChangeElementsParameters stateChangeParameters = new ChangeElementsParameters()
            {
                ObjectId = parameters.ObjectId,
                StateId = parameters.StateId,
                ShowFx = parameters.ShowFx,
                OnStateChangeCallback = () =>
                {
                    StartCustomization(parameters, context);
                },
            };

            model.ChangeMapElementState(stateChangeParameters);
        }

        /// <summary>
        /// Reached through the popup's OnCancel, which fires when the popup hides without an
        /// accept. The previewed state is reverted before the leave event.
        /// </summary>
        private void CancelCustomization()
        {
            TPApp.Audio.PlaySound(SFX_MAP_CUSTOMIZATION_CANCEL);

            RevertCustomizationChanges(currentObjId);
            isOnCustomizationMode = false;

            if (OnLeaveCustomization != null)
            {
                OnLeaveCustomization();
            }
            ClearCurrentCustomization();
        }

        /// <summary>
        /// Resets the session markers so the next StartCustomization treats its element as new.
        /// </summary>
        private void ClearCurrentCustomization()
        {
            currentObjId = string.Empty;
            currentOptions.Clear();
            isOnCustomizationMode = false;
        }

        private void RevertCustomizationChanges(string objId)
        {
            model.RevertMapElementChanges(objId);
        }

        /// <summary>
        /// Opens or switches a session. A repeat for the same element is ignored, and a switch to
        /// another element reverts that element's preview. The popup and the tutorial check run
        /// only when no session is open; the camera move, the enter event and popup Setup run every
        /// time.
        /// </summary>
        private void StartCustomization(ChangeElementsParameters parameters, CustomizationFlowContext context)
        {
            if (currentObjId == parameters.ObjectId)
            {
                return;
            }

            if (!String.IsNullOrEmpty(currentObjId))
            {
                RevertCustomizationChanges(currentObjId);
            }

            currentObjId = parameters.ObjectId;
            currentOptionId = parameters.CustomizableOptionId;
            currentCustomizationContext = context;

            cameraMapController.MoveCameraToElementPosition(parameters.ObjectId);

            if (!isOnCustomizationMode)
            {
                isOnCustomizationMode = true;

                isShowingTutorial = CustomizationTutorialFlow.CanShowTutorial(context);
                if (isShowingTutorial)
                {
                    CustomizationTutorialFlow.SetMapTutorialStepDefault();
                    CustomizationTutorialFlow.LogCustomizationTutorialStartingAnalytics(context);
                }

                SetupCustomizationPopup(context);
            }

            if (OnEnterCustomization != null)
            {
                OnEnterCustomization();
            }

            selectCustomizationAudioEnabled = !context.Equals(CustomizationFlowContext.MAP);

            currentOptions = GetAvailableCustomizationOptions(parameters);
            customizationPopup.Setup(currentOptions, parameters, context, isShowingTutorial);
        }

        /// <summary>
        /// Depends on currentCustomizationContext, which StartCustomization sets before calling
        /// this. In NARRATIVE each entry is read, flagged as bought and stored back, so the popup
        /// shows no prices.
        /// </summary>
        private List<CustomizableOptionState> GetAvailableCustomizationOptions(ChangeElementsParameters parameters)
        {
            List<CustomizableOptionState> options = model.GetAvailableCustomizationOptions(parameters.ObjectId);
            if (currentCustomizationContext != CustomizationFlowContext.NARRATIVE)
            {
                return options;
            }

            for (int i = 0; i < options.Count; i++)
            {
                CustomizableOptionState option = options[i];
                option.IsBought = true;
                options[i] = option;
            }

            return options;
        }

        /// <summary>
        /// Looks the option up in a freshly fetched list; an id that is not in the list counts as
        /// not bought.
        /// </summary>
        private bool IsCustomizationOptionAvailable(ChangeElementsParameters parameters)
        {
            List<CustomizableOptionState> options = GetAvailableCustomizationOptions(parameters);
            foreach (CustomizableOptionState option in options)
            {
                if (option.Config.OptionId == parameters.CustomizableOptionId)
                {
                    return option.IsBought;
                }
            }

            return false;
        }

        /// <summary>
        /// MAP sessions without the tutorial get the popup variant with the HUD; narrative and
        /// tutorial sessions get the plain one. Only MAP sessions re-enable camera touch input once
        /// the popup shows.
        /// </summary>
        private void SetupCustomizationPopup(CustomizationFlowContext context)
        {
            bool isCustomizationNotTutorial = context == CustomizationFlowContext.MAP;

            if (isCustomizationNotTutorial && !isShowingTutorial)
            {
                customizationPopup = ScreenManager.instance.ShowPopup<CustomizationPopup>(CUSTOMIZATION_POPUP_WITH_HUD, null);
            }
            else
            {
                customizationPopup = ScreenManager.instance.ShowPopup<CustomizationPopup>(CUSTOMIZATION_POPUP, null);
            }
            OnEnterCustomization += CustomizationTutorialFlow.HideTutorialPopup;
            if (isCustomizationNotTutorial)
            {
                customizationPopup.OnShow += () =>
                {
                    cameraMapController.SetTouchScriptLayerEnabled(true);
                };
            }
            customizationPopup.OnAcceptCustomization += ApplyCustomization;
            customizationPopup.OnSelectCustomization += SelectOption;
            customizationPopup.OnCancel += CancelCustomization;
        }

        /// <summary>
        /// Linear search of currentOptions. An unknown id logs an error and falls back to the
        /// model's default price.
        /// </summary>
        private int GetOptionPrice(string optionId)
        {
            foreach (CustomizableOptionState option in currentOptions)
            {
                if (option.Config.OptionId == optionId)
                {
                    return option.Price;
                }
            }

            FenleLix.LogError(string.Format("CustomizationFlow: Could not find customization price! Fallback to default! objId: {0} optionId: {1}", currentObjId, optionId));
            return model.GetCustomizationPrice();
        }
    }
}
