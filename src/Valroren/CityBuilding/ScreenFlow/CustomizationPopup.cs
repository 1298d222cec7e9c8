/*
 * Shows a row of option thumbnails for one map element and reports the player's choices through
 * OnSelectCustomization, OnAcceptCustomization and OnCancel. Setup rebuilds the thumbnails, turns
 * on the toggle of the option to preselect, wires the buttons and shows or hides the tutorial box.
 * A balloon above the selected thumbnail shows whether the option is owned, or else its price. The
 * balloon follows the thumbnail as the scroll view moves and hides when the thumbnail passes the
 * view's borders. Hiding the popup without an accept counts as a cancel.
 */
using I2.Loc;
using static Valroren.CityBuilding.Map;
using System;
using System.Collections.Generic;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.CityBuilding.ScreenFlow
{
    public class CustomizationPopup : PopupBase
    {
        [Header("CustomizationPopup")]
        public RectTransform ThumbnailsArea;
        public GameObject ScrollViewLeftBorder;
        public GameObject ScrollViewRightBorder;
        public GameObject Content;
        public GameObject ThumbnailPrefab;
        public Button AcceptedButton;
        public Button CancelButton;
        public GameObject Balloon;
        public GameObject ScrollView;

        public RectTransform TutorialBox;
        public Image TutorialAcceptButtonArrow;
        public List<GameObject> TutorialArrowsList;
        public Text NarrativeTutorialText;
        public Text MapTutorialText;
        
        /// <summary>
        /// Subscribed by the flow in SetupCustomizationPopup.
        /// </summary>
        public Action<ChangeElementsParameters> OnAcceptCustomization = null;
        public Action<ChangeElementsParameters> OnSelectCustomization = null;
        public Action OnCancel = null;

        [SerializeField]
        private GameObject unlockedText;
        [SerializeField]
        private GameObject lockedPanel;
        [SerializeField]
        private Text lockedText;
        [SerializeField]
        private Text itemNameText;

        private ToggleGroup toggleGroup;
        private ScrollRect scrollRect;

        /// <summary>
        /// Parameters of the last previewed option, with its CustomizableOptionId filled in; accept
        /// sends this value.
        /// </summary>
        private ChangeElementsParameters chosenParameters;
        /// <summary>
        /// Id of the last previewed option; picking it again only moves the camera.
        /// </summary>
        private string selectedOption;
        private bool isOnTutorial;
        /// <summary>
        /// Set by the accept button so that Hide does not also raise OnCancel.
        /// </summary>
        private bool isCustomizationAccepted;
        private CustomizationFlowContext context;
        /// <summary>
        /// While the tutorial arrows show, TryActivateBalloon keeps the balloon hidden.
        /// </summary>
        private bool areTutorialArrowsVisible = false;

        /// <summary>
        /// Called by the flow on each StartCustomization, so it can run more than once on one
        /// popup. The final canvas update makes thumbnail positions current for balloon placement.
        /// </summary>
        public void Setup(List<CustomizableOptionState> options, ChangeElementsParameters parameters, CustomizationFlowContext context, bool isShowingTutorial)
        {
            isOnTutorial = isShowingTutorial;
            this.context = context;
            isCustomizationAccepted = false;

            SetupDisplayedOptions(options, parameters);
            SetupButtons(context);
            if (isShowingTutorial)
            {
                ShowTutorial(context);
            }
            else
            {
                HideTutorial();
            }

            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Both buttons end here. Only a hide without a prior accept raises OnCancel, so closing
        /// the popup any other way also cancels.
        /// </summary>
        public override void Hide(Action callback = null)
        {
            base.Hide(callback);

            if (!isCustomizationAccepted && OnCancel != null)
            {
                OnCancel();
            }
        }

        /// <summary>
        /// The balloon starts hidden in the tutorial and reappears only after the player picks an
        /// option.
        /// </summary>
        private void ShowTutorial(CustomizationFlowContext context)
        {
            Balloon.gameObject.SetActive(false);

            if (context == CustomizationFlowContext.NARRATIVE)
            {
                TutorialBox.gameObject.SetActive(true);
                SetTutorialArrowsVisibility(true);
                NarrativeTutorialText.gameObject.SetActive(true);
            }
            else if (context == CustomizationFlowContext.MAP)
            {
                TutorialBox.gameObject.SetActive(true);
                SetTutorialArrowsVisibility(true);
                MapTutorialText.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Also hides the accept-button arrow, which SelectAndPreviewOption shows after a pick in
        /// the tutorial.
        /// </summary>
        private void SetTutorialArrowsVisibility(bool value)
        {
            foreach (var item in TutorialArrowsList)
            {
                item.gameObject.SetActive(value);
            }
            areTutorialArrowsVisible = value;
            TutorialAcceptButtonArrow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Old thumbnails are destroyed before new ones are made. The option to preselect is the
        /// one in the parameters, or the first option when that id is null or empty.
        /// </summary>
        private void SetupDisplayedOptions(List<CustomizableOptionState> options, ChangeElementsParameters parameters)
        {
            toggleGroup = Content.GetComponent<ToggleGroup>();

            scrollRect = ScrollView.GetComponent<ScrollRect>();
            UnityEngine.Events.UnityAction<Vector2> action = new UnityEngine.Events.UnityAction<Vector2>(moveVector => UpdateBalloonPosition());
            scrollRect.onValueChanged.AddListener(action);

            CustomizationThumbnail[] availableThumbnails = ThumbnailsArea.GetComponentsInChildren<CustomizationThumbnail>();
            foreach (CustomizationThumbnail thumb in availableThumbnails)
            {
                TPApp.InstanceManager.Destroy(thumb.gameObject);
            }

            string optionToSelect = parameters.CustomizableOptionId;

            foreach (CustomizableOptionState option in options)
            {
                if (String.IsNullOrEmpty(optionToSelect))
                {
                    optionToSelect = option.Config.OptionId;
                }

                CustomizationThumbnail customThumb = TPApp.InstanceManager.InstantiateAs<CustomizationThumbnail>(ThumbnailPrefab, ThumbnailsArea.transform, false);
                // Each click lambda captures its own copy of the option.
                CustomizableOptionState currentOption = option;
                customThumb.OnClick += (() => SelectAndPreviewOption(currentOption, parameters));

                customThumb.InitToggleGroup(toggleGroup);
                customThumb.SetThumbnailSprite(option.Config.OptionThumbnail);

                if (currentOption.Config.OptionId == optionToSelect)
                {
                    customThumb.Toggle.isOn = true;
                }
            }
        }

        private void SetupButtons(CustomizationFlowContext context)
        {
            AcceptedButton.onClick.AddListener(AcceptedButtonAction);

            if (context.Equals(CustomizationFlowContext.MAP) && !isOnTutorial)
            {
                CancelButton.onClick.AddListener(CancelButtonAction);
            }
            else
            {
                CancelButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Moves the camera on every click, then ignores a repeat of the selected option. In the
        /// tutorial the balloon shows only in MAP context, and the list arrows give way to the
        /// accept-button arrow.
        /// </summary>
        private void SelectAndPreviewOption(CustomizableOptionState option, ChangeElementsParameters parameters)
        {
            Map.CameraMapController.MoveCameraToElementPosition(parameters.ObjectId);

            if (option.Config.OptionId.Equals(selectedOption))
            {
                return;
            }

            chosenParameters = parameters;

            if (isOnTutorial)
            {
                if (context == CustomizationFlowContext.MAP)
                {
                    TryActivateBalloon();
                }
                else 
                {
                    DeactivateBalloon();
                }
                
                SetTutorialArrowsVisibility(false);
                TutorialAcceptButtonArrow.gameObject.SetActive(true);
            }
            else
            {
                Balloon.SetActive(true);
            }

            UpdateDescription(option);
            UpdateBalloonUnlockLabel(option.IsBought, option.Price);
            UpdateBalloonPosition();
            
            // The id is written into chosenParameters before it is passed on, so the flow previews
            // this option and accept later commits it.
            chosenParameters.CustomizableOptionId = option.Config.OptionId;
            if (OnSelectCustomization != null)
            {
                OnSelectCustomization(chosenParameters);
            }

            selectedOption = option.Config.OptionId;
        }

        private void UpdateDescription(CustomizableOptionState option)
        {
            string optionLocaleKey = option.Config.OptionDescriptionLocale;
            string localizedText = LocalizationManager.GetTermTranslation(optionLocaleKey);
            // Shows the raw key when no translation is returned.
            itemNameText.text = localizedText ?? optionLocaleKey;
        }

        private void AcceptedButtonAction()
        {
            isCustomizationAccepted = true;

            if (OnAcceptCustomization != null)
            {
                OnAcceptCustomization(chosenParameters);
            }
            HideTutorial();
            Hide();
        }

        /// <summary>
        /// Hide then raises OnCancel, because no accept has happened.
        /// </summary>
        private void CancelButtonAction()
        {
            HideTutorial();
            Hide();
        }

        private void HideTutorial()
        {
            TutorialBox.gameObject.SetActive(false);
        }

        /// <summary>
        /// Owned options show the unlocked label; other options show the locked panel with the
        /// price.
        /// </summary>
        private void UpdateBalloonUnlockLabel(bool bought, int optionPrice)
        {
            unlockedText.SetActive(bought);
            lockedPanel.SetActive(!bought);
            if (!bought)
            {
                lockedText.text = optionPrice.ToString();
            }
        }

        /// <summary>
        /// Puts the balloon over the first active toggle in the group. A position at or beyond
        /// either border hides the balloon. With no active toggle the position stays at zero and is
        /// checked like any other. The narrative tutorial skips this method entirely.
        /// </summary>
        private void UpdateBalloonPosition()
        {
            if (isOnTutorial && context == CustomizationFlowContext.NARRATIVE)
            {
                return;
            }

            IEnumerable<Toggle> activeToggles = toggleGroup.ActiveToggles();
            Vector3 toggleVisibilePos = Vector3.zero;
            foreach (Toggle activeToggle in activeToggles)
            {
                toggleVisibilePos = activeToggle.transform.position;
                break;
            }

            if (toggleVisibilePos.x <= ScrollViewLeftBorder.transform.position.x)
            {
                DeactivateBalloon();
            }
            else if (toggleVisibilePos.x >= ScrollViewRightBorder.transform.position.x)
            {
                DeactivateBalloon();
            }
            else
            {
                TryActivateBalloon();
            }

            if (Balloon.activeSelf)
            {
                Balloon.transform.position = new Vector3(toggleVisibilePos.x, Balloon.transform.position.y, Balloon.transform.position.z);
            }            
        }

        private void TryActivateBalloon()
        {
            if (!areTutorialArrowsVisible)
            {
                Balloon.SetActive(true);
            }
        }

        private void DeactivateBalloon()
        {
            Balloon.SetActive(false);
        }

        /// <summary>
        /// Aligns the balloon once after the base start logic.
        /// </summary>
        private new void Start()
        {
            base.Start();
            UpdateBalloonPosition();
        }
    }    
}
