/*
 * Drives the day/chapter vignette prefab. It deactivates itself on Awake, its caller fills in
 * localized day and chapter texts and a sprite or Spine portrait, and it reports progress through
 * two events. Taps go through UserInput, which does nothing until EnableUserInput has been called;
 * after that it fires the UserTapped animator trigger and raises OnUserInput. FinishAnimation
 * raises OnAnimationFinished, which the Fungus commands use to hide or destroy the instance and
 * continue their block.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Spine.Unity;
using I2.Loc;
using FendaDex;
using Fungus;

[RequireComponent(typeof(Animator))]
public class NewDayFXController : MonoBehaviour
{
    /// <summary>
    /// Subscribers add and remove their own handlers. Raising checks for null, so having no
    /// subscribers is fine.
    /// </summary>
    public System.Action OnAnimationFinished;
    public System.Action OnUserInput;

    public Text ChapterDayTextHolder;
    public Text DayNameTextHolder;
    public Image CharacterSpriteHolder;
    public SkeletonGraphic CharacterSpineHolder;

    /// <summary>
    /// False on each new instance until EnableUserInput is called; nothing sets it back to false.
    /// </summary>
    private bool userInputEnabled;
    private Animator animator;

    private LocalizationParamsManager localizationParameters;
    private Character character;
    private PortraitType portraitType;

    private const string DAY_CHAPTER_TEMPLATE = "- {0} {1} -";

    private const string USER_TAPPED_ANIMATION_TRIGGER = "UserTapped";
    private const string DAY_TEXT_LOCALE_KEY = "DayLocaleKey";
    private const string CHAPTER_TEXT_LOCALE_KEY = "ChapterLocaleKey";
    private const string DAY_CHAPTER_NAME_LOCALE_TEMPLATE = "chapter_{0}_day_{1}_title";
    private const string DAY_TITLE_LOCALE_KEY = "mission_popup_day";
    private const string CHAPTER_TITLE_LOCALE_KEY = "chapter_title";
    private const string DAY_LOCALIZATION_PARAMETER_VALUE = "value";
    private const string CHAPTER_LOCALIZATION_PARAMETER_VALUE = "chapterValue";
    private const string SPINE_SILHOUETTE_MATERIAL_PATH = "Materials/SpineSilhoutte";
    private const string DAY_NAME_LOCALE_KEY = "ChapterLocaleKey";

    public void UserInput()
    {
        if (userInputEnabled)
        {
            PlayOutAnimation();
            if (OnUserInput != null)
            {
                OnUserInput();
            }
        }
    }

    public void FinishAnimation()
    {
        if (OnAnimationFinished != null)
        {
            OnAnimationFinished();
        }
    }

    public void EnableUserInput()
    {
        userInputEnabled = true;
    }

    /// <summary>
    /// Instantiates a new copy of the Resources prefab under the canvas on every call; it does not
    /// consult _activeFXController.
    /// </summary>
    public static NewDayFXController GetActiveController(
        string prefabPath,
        Canvas canvas)
    {
        var templateAnimationPrefab = Resources.Load(prefabPath) as GameObject;
        return TPApp.InstanceManager.InstantiateAs<NewDayFXController>(templateAnimationPrefab, canvas.transform, false);
    }


    /// <summary>
    /// Set to the most recently awakened controller.
    /// </summary>
    private static NewDayFXController _activeFXController;
    void Awake()
    {
        _activeFXController = this;
        
        animator = GetComponent<Animator>();
        if (animator == null)
        {
            FenleLix.LogError("[NewDayFXController]: GameObject must have an animator component");
        }

        // Deactivate at awake to avoid the animation from running unexpectadly
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Pushes day and chapter into the localization parameters, then resolves two title terms using
    /// that parameter object. The header is made from them with the template; hypothetical titles
    /// "Chapter 2" and "Day 3" give "- Chapter 2 Day 3 -". The day-name key is built from the
    /// numbers: chapter 2, day 3 gives "chapter_2_day_3_title".
    /// </summary>
    public void SetDayChapterText(int day, int chapter)
    {
        // The parameters component is looked up on ChapterDayTextHolder once and then cached.
        if (localizationParameters == null)
        {
            localizationParameters = ChapterDayTextHolder.GetComponent<LocalizationParamsManager>();
        }

        if (localizationParameters == null)
        {
            FenleLix.LogError("[NewDayFXController]: dayChapterTextHolder does not have a LocalizationParamsManager");
        }

        localizationParameters.SetParameterValue(DAY_LOCALIZATION_PARAMETER_VALUE, day.ToString(), true);
        localizationParameters.SetParameterValue(CHAPTER_LOCALIZATION_PARAMETER_VALUE, chapter.ToString(), true);

        var chaptertTitleText = LocalizationManager.GetTermTranslation(CHAPTER_TITLE_LOCALE_KEY, LocalizationManager.IsRight2Left, 0, true, true, localizationParameters.gameObject);
        var dayTitleText = LocalizationManager.GetTermTranslation(DAY_TITLE_LOCALE_KEY, LocalizationManager.IsRight2Left, 0, true, true, localizationParameters.gameObject);
        var dayText = string.Format(DAY_CHAPTER_TEMPLATE, chaptertTitleText, dayTitleText);

        var dayNameKey = string.Format(DAY_CHAPTER_NAME_LOCALE_TEMPLATE, chapter, day);
        var dayNameText = LocalizationManager.GetTermTranslation(dayNameKey);

        SetDayNameText(dayNameText);
        ChapterDayTextHolder.text = dayText;
    }

    public void SetDayNameText(string name)
    {
        DayNameTextHolder.text = name;
    }

    public void SetCharacterSprite (Sprite characterSprite)
    {
        CharacterSpineHolder.enabled = false;
        CharacterSpriteHolder.enabled = true;
        CharacterSpriteHolder.sprite = characterSprite;
        CharacterSpriteHolder.preserveAspect = true;
    }

    /// <summary>
    /// Switches the portrait to Spine and reinitializes the skeleton after assigning the asset and
    /// starting animation. showSilhouette defaults to true.
    /// </summary>
    public void SetSpineAnimation (SkeletonDataAsset skeletonData, string animation, bool showSilhouette = true)
    {
        CharacterSpineHolder.enabled = true;
        CharacterSpriteHolder.enabled = false;

        CharacterSpineHolder.skeletonDataAsset = skeletonData; // Assign asset.
        CharacterSpineHolder.startingAnimation = animation;
        CharacterSpineHolder.Initialize(true);
        
        // The silhouette material is applied after the next skeleton update, not immediately,
        // through a one-shot UpdateComplete handler.
        if (showSilhouette)
        {
            CharacterSpineHolder.UpdateComplete += EnableSpineSilhouetteMaterial;
        }
    }

    /// <summary>
    /// Loads the silhouette material from Resources and unsubscribes itself, so it runs once per
    /// SetSpineAnimation call.
    /// </summary>
    private void EnableSpineSilhouetteMaterial(ISkeletonAnimation animated)
    {
        var shader = Resources.Load<Material>(SPINE_SILHOUETTE_MATERIAL_PATH);
        CharacterSpineHolder.material = shader;
        CharacterSpineHolder.UpdateComplete -= EnableSpineSilhouetteMaterial;
    }

    /// <summary>
    /// A null material makes the Image use Unity's default UI material, replacing whatever material
    /// the holder had.
    /// </summary>
    public void UseDefaultPortraitMaterial()
    {
        CharacterSpriteHolder.material = null;
    }

    /// <summary>
    /// Only the sprite holder is mirrored, by negating its x scale. False leaves it unchanged
    /// rather than un-flipping it, and calling with true twice restores the original orientation.
    /// </summary>
    public void FlipInX(bool flip)
    {
        if (flip)
        {
            var reversedScale = CharacterSpriteHolder.transform.localScale;
            reversedScale.x = reversedScale.x * -1;
            CharacterSpriteHolder.transform.localScale = reversedScale;
        }
    }

    public void PlayOutAnimation()
    {
        animator.SetTrigger(USER_TAPPED_ANIMATION_TRIGGER);
    }
}
