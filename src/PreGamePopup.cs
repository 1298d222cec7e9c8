/*
 * Runs the popup shown before a level. Awake loads the piece and treasure configs, picks the
 * legacy or new booster holder from remote config and collects its booster buttons, and every
 * enable clears all pre-game booster selections. Start first decides whether to show a native ad,
 * shrinking the popup to 90% when it does, then fills the level number and the goal elements, and
 * finally forces a layout rebuild. Booster toggles go through SelectBooster, which turns a booster
 * on only if the player owns one and otherwise opens the not-enough-boosters popup.
 */
using Match3;
using Match3.Analytics;
using Valroren;
using Valroren.Analytics;
using Valroren.RemoteConfig;
using Valroren.ScreenFlow;
using System.Collections.Generic;
using FendaDex;
using FendaDex.Ads;
using FendaDex.Ads.Networks;
using FendaDex.Boilerplate;
using UnityEngine;
using UnityEngine.UI;

public class PreGamePopup : PopupBase
{
    [Header("Pre Game")]
    public Text levelStage;
    
    public GameObject goalsPrefab;

    public GameObject goalsHolder;

    /// <summary>
    /// Awake replaces this list with the buttons found under whichever booster holder is active.
    /// </summary>
    public List<PreGameBoosterButton> boosterButtons;

    public GameObject legacyBoostersHolder;
    public GameObject boostersHolder;

    private PieceConfig   _pieceConfig;
    
    private TreasureConfigList _treasureConfig;        
    
    private StageConfig    _currentStageConfig;
                
    private string    _collectText;
    
    private string _findText;
    
    private const string SEAHORSE_BASE_LOCALE_KEY = "object_seahorse";
    private const string OBJECTIVE_1_LOCALE_KEY = "objective01";
    private const string OBJECTIVE_2_LOCALE_KEY = "objective02";
    
    /// <summary>
    /// Filled by Setup through SetCurrentStage and read by InsertGoalLayout.
    /// </summary>
    private StageConfig _stageConfig;

    private FendaDex.Ads.AdContextKey adContext;
    public FendaDex.Ads.Networks.TPNativeAd NativeAdPrefab;
    public Transform AdParent;

    public GameObject NativeAdSpace;

    public System.Action OnPlay;
    public System.Action OnBoosterSelected;

    /// <summary>
    /// Cleared by DisableNativeAds, which must be called before Start for the ad to be skipped.
    /// </summary>
    private bool shouldShowNativeAd = true;

    /// <summary>
    /// Returns the first button for that booster type, or null when none matches.
    /// </summary>
    public PreGameBoosterButton GetBoosterButton(BoosterInfo.PreGameBoosters boosterType) {
        foreach (var boosterButton in boosterButtons) {
            if (boosterButton.booster == boosterType) {
                return boosterButton;
            }
        }

        return null;
    }

    /// <summary>
    /// Locks or unlocks the canvas group, the modal background button and back-key handling
    /// together.
    /// </summary>
    public void SetInteractable(bool isInteractable) {
        _popupCanvasGroup.interactable = isInteractable;
        modal.GetComponent<Button>().interactable = isInteractable;
        TPBackKeyManager.EnableHandleBackKey(isInteractable);
    }

    public void DisableNativeAds() {
        shouldShowNativeAd = false;
    }

    protected virtual void Play() {
        // Marks the coming level as a fresh start rather than a retry before calling OnPlay.
        PlayerPreGameParameters.IsRetry = false;
        OnPlay();
    }

    protected virtual void SelectBooster(Toggle boosterButton) {
        SelectBooster(boosterButton, PreGameContext.PreGame);
    }

    protected void SelectBooster(Toggle boosterButton, PreGameContext preGameContext) {
        var boosterDragSource =
            boosterButton.GetComponent<PreGameBoosterButton>();

        // Switching on a booster the player has none of opens the not-enough-boosters popup with
        // this toggle and its icon instead of enabling it. OnBoosterSelected fires on every
        // switch-on either way, while switching off only disables the booster.
        if (boosterButton.isOn) {
            if (PlayerStatus.GetPreGameBoosterAmount(boosterDragSource.booster) > 0) {
                PlayerStatus.Instance.playerBoosters.TogglePreGameBooster(boosterDragSource.booster, true);
            } else {
                PreGameScreenFlow.instance.ShowNotEnoughBoosterPopup(boosterDragSource.booster, boosterButton,
                    boosterDragSource.layoutIcon.sprite, preGameContext);
            }

            if (OnBoosterSelected != null) {
                OnBoosterSelected.Invoke();
            }
        } else {
            PlayerStatus.Instance.playerBoosters.TogglePreGameBooster(boosterDragSource.booster, false);
        }
    }

    protected void Setup()
    {
        base.Setup();

        _collectText = I2.Loc.LocalizationManager.GetTermTranslation(OBJECTIVE_1_LOCALE_KEY);
        _findText = I2.Loc.LocalizationManager.GetTermTranslation(OBJECTIVE_2_LOCALE_KEY);

        // The returned stage index is shown as the level number.
        int currentLevel = SetCurrentStage(out _stageConfig);

        if (_stageConfig == null) {
            FenleLix.LogError("PreGamePopup: stageConfig is null");
        }

        levelStage.text = currentLevel + string.Empty;
        InsertGoalLayout();
    }

    protected virtual void InsertGoalLayout()
    {
        foreach (GoalCollectPieceEntry pieceEntry in _stageConfig.collectGoals)
        {
            // Goals with a zero amount get no element. A piece without a HUD icon falls back to
            // the sprite of the first SpriteRenderer in its prefab.
            if (pieceEntry.amount > 0) {
                var pieceConfigEntry = _pieceConfig.knownPieces[pieceEntry.pieceId];

                Sprite goalSprite = pieceConfigEntry.hudIcon;

                if (goalSprite == null) {
                    goalSprite = pieceConfigEntry.prefab.GetComponentInChildren<SpriteRenderer>().sprite;
                }

                // The locale key is built from the piece name and the goal amount, and it is
                // passed on as the term to translate.
                string locale = TPLocalizationUtils.GetLocaleKey(pieceConfigEntry.name, pieceEntry.amount);
                InsertGoalLayoutElement(_collectText, locale, goalSprite);
            }
        }
        // All treasure goals share one element. Its icon comes from the first treasure's config
        // and its count from the number of treasure entries.
        if (_stageConfig.collectTreasures.Count > 0)
        {
            TreasureConfig tConfig = _treasureConfig.knownTreasures[_stageConfig.collectTreasures[0].treasureConfigId];
            Sprite _goalSprite = tConfig.hudIcon;
            string locale = TPLocalizationUtils.GetLocaleKey(SEAHORSE_BASE_LOCALE_KEY, _stageConfig.collectTreasures.Count);
            InsertGoalLayoutElement(_findText, locale, _goalSprite);
        }
    }

    protected virtual void InsertNativeAds() {
        // Needs both an available ad for the default native context and shouldShowNativeAd.
        // Otherwise the ad space is hidden and the popup stays at full scale.
        if (FendaDex.TPApp.Ads.Native.HasAvailableAd(adContext) && shouldShowNativeAd) {

            SetNativeAdContainerVisilility(true);

            var ad = 
                TPApp.Ads.Native.ShowAd(adContext, NativeAdPrefab, AdParent);
            // A returned ad is anchored at its parent's origin, and the scale change below happens
            // either way.
            if (ad != null) ad.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

            ApplyVisibleNativeAdScaleToPopup();

            if (ad == null)
            {
                FenleLix.Log("There is no Ad. to show.");
                return;
            }
        }
        else
        {
            SetNativeAdContainerVisilility(false);
            ApplyDefaultPopupScale();
        }
    }
    protected virtual void InsertGoalLayoutElement(string customText, string pieceName, Sprite goalSprite)
    {
        GameObject goalLayout = TPApp.InstanceManager.Instantiate(goalsPrefab);
        goalLayout.GetComponent<PreGameGoalLayout>().InsertGoalLayoutElement(goalsHolder, customText, pieceName, goalSprite);
    }

    private void SetupBoosterButtons() {
        // Only the exact, case-sensitive string "false", or a missing value, selects the legacy
        // holder, and any other value selects the new one. The chosen holder's buttons then
        // replace the inspector list.
        var enableNewBoosters = BoosterRemoteConfig.GetConfig().enableNewBoosters ?? "false";
        var disableBoosters = string.Equals(enableNewBoosters, "false", System.StringComparison.Ordinal);
        
        
        legacyBoostersHolder.SetActive(disableBoosters);
        boostersHolder.SetActive(!disableBoosters);
            
        if (disableBoosters) {
            boosterButtons = new List<PreGameBoosterButton>(legacyBoostersHolder.GetComponentsInChildren<PreGameBoosterButton>());
        } else {
            boosterButtons = new List<PreGameBoosterButton>(boostersHolder.GetComponentsInChildren<PreGameBoosterButton>());
        }
        
    }

    private void SetNativeAdContainerVisilility(bool value) {
        NativeAdSpace.SetActive(value);
    }

    private void ApplyDefaultPopupScale()
    {
        transform.localScale = new Vector3(1, 1, 1);
    }

    private void ApplyVisibleNativeAdScaleToPopup()
    {
        transform.localScale = new Vector3(0.9f, 0.9f, 1);
    }

    protected virtual int SetCurrentStage(out StageConfig stageConfig) {
        int currentStageIndex;
        stageConfig = ProgressionController.GetCurrentStage(out currentStageIndex);
        // Stores the stage name under "currentStage" in PlayerPrefs.
        PlayerPrefs.SetString("currentStage", stageConfig.name);
        return currentStageIndex;
    }

    public void SelectBooster(BoosterInfo.PreGameBoosters boosterType) {
        // Selects a booster from code. Each matching button's booster is turned on and its toggle
        // set on. It then goes through the same path as a player's tap, including the ownership
        // check, followed by the button's own OnToggle.
        foreach (PreGameBoosterButton preGameBoosterButton in boosterButtons) {
            if (boosterType == preGameBoosterButton.booster) {
                PlayerStatus.Instance.playerBoosters.TogglePreGameBooster(boosterType, true);
                preGameBoosterButton.boosterUIButton.isOn = true;
                SelectBooster(preGameBoosterButton.boosterUIButton);
                preGameBoosterButton.OnToggle();
            }
        }
    }

    void Awake()
    {
        base.Awake();
        _pieceConfig = Resources.Load<PieceConfig>("Configs/Match3/General/PiecesConfig");
        _treasureConfig = Resources.Load<TreasureConfigList>("Configs/Match3/General/TreasuresConfig");
        adContext = new AdContextKey("defaultnative");
        
        SetupBoosterButtons();
    }

    void OnEnable()
    {
        // Switches off every pre-game booster whenever the popup is enabled, so selections don't
        // carry over between showings.
        PlayerStatus.Instance.playerBoosters.TogglePreGameBooster(BoosterInfo.PreGameBoosters.MORE_MOVES, false);
        PlayerStatus.Instance.playerBoosters.TogglePreGameBooster(BoosterInfo.PreGameBoosters.LINE_AREA, false);
        PlayerStatus.Instance.playerBoosters.TogglePreGameBooster(BoosterInfo.PreGameBoosters.RAINBOW, false);
        PlayerStatus.Instance.playerBoosters.TogglePreGameBooster(BoosterInfo.PreGameBoosters.DOUBLE_LINE, false);
        PlayerStatus.Instance.playerBoosters.TogglePreGameBooster(BoosterInfo.PreGameBoosters.DOUBLE_AREA, false);
        PlayerStatus.Instance.playerBoosters.TogglePreGameBooster(BoosterInfo.PreGameBoosters.RAINBOW_AREA, false);
    }

    private void RebuildPopup() {
        RectTransform rectTrans = popup.GetComponent<RectTransform>();
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTrans);
    }
    
    // Use this for initialization
    void Start()
    {
        // Ads come first so the scale is set before the content is filled in. The layout is
        // rebuilt last so it includes the goal elements just added.
        InsertNativeAds();
        Setup();
        base.Start();
        RebuildPopup();
    }
}
