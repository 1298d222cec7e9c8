/*
 * Fungus command that instantiates a day/chapter vignette template from Resources on the say
 * dialog's canvas. It fills in the day and chapter texts and a sprite or Spine portrait, then
 * plays the vignette with popup audio. The command does not continue its block on entry:
 * OnAnimationFinished unsubscribes, destroys the effect and only then calls Continue. A tap
 * reported through OnUserInput switches audio back to the default snapshot and plays the closing
 * sound.
 */
using Fungus;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using FendaDex;

namespace Fungus
{
    /// <summary>
    /// Show a new day notification. Adding this to a dialog means that the dialog will automatically
    /// receive the animation, whether the dialog is loaded from the fungus dialog or the DialogManager
    /// </summary>
    [CommandInfo("Narrative",
                 "NewDay",
                 "Show new day vignette")]
    [AddComponentMenu("")]
    public class NewDay : Command
    {
        private const string DEFAULT_DESCRIPTION = "Show new day/chapter animation";
        private const string TEMPLATE_ANIMATION_PATH = "DialogsList/Templates/NewDayTemplateAnimation";

        public NewDayFXController newDayEffect;
        public bool waitUntilFinished = true;
        /// <summary>
        /// In Sprite mode, false resets the portrait to the default material. In Spine mode, true
        /// applies the silhouette material.
        /// </summary>
        public bool useOnlyPortraitSilhouete;
        public bool flipInX;
        public Character character;
        public Sprite portrait;
        public int day;
        public int chapter;

        public PortraitType portraitType;

        [SerializeField]
        public SkeletonDataAsset skeletonData;

        [SerializeField,SpineAnimation(dataField = "skeletonData")]
        public string spineAnimation;

        public NewDayFXController GetTemplateAnimation(Canvas canvas)
        {
            GameObject templateAnimationPrefab = Resources.Load(TEMPLATE_ANIMATION_PATH) as GameObject;
            return TPApp.InstanceManager.InstantiateAs<NewDayFXController>(templateAnimationPrefab, canvas.transform, false);
        }

        public override void OnEnter()
        {
            // A fresh instance is created on each entry, so every run of the command gets its own
            // effect and handlers.
            newDayEffect = GetTemplateAnimation(SayDialog.GetSayDialog().DialogCanvas);
            newDayEffect.SetDayChapterText(day, chapter);
            switch (portraitType)
            {
                case PortraitType.Sprite:
                    newDayEffect.SetCharacterSprite(portrait);
                    if (!useOnlyPortraitSilhouete)
                    {
                        newDayEffect.UseDefaultPortraitMaterial();
                    }
                    break;
                case PortraitType.Spine:
                    // Spine mode overwrites skeletonData with the character's asset, so the
                    // inspector value is not used here, and character must be set.
                    skeletonData = character.SkeletonGraphic.skeletonDataAsset;
                    newDayEffect.SetSpineAnimation(skeletonData, spineAnimation, useOnlyPortraitSilhouete);
                    break;
            }
            newDayEffect.FlipInX(flipInX);

            newDayEffect.OnAnimationFinished += OnAnimationFinished;
            newDayEffect.OnUserInput += OnUserInput;
            
            AudioManager.TransitionToPopupSnapshot();
            FendaDex.TPApp.Audio.PlaySound("sfx_task_vignettes_day_cha_new");

            // Activated last because the controller's Awake leaves it inactive; all setup is done
            // before it starts animating.
            newDayEffect.gameObject.SetActive(true);
        }

        public override string GetSummary()
        {
            return DEFAULT_DESCRIPTION;
        }

        public override Color GetButtonColor()
        {
            return new Color32(184, 210, 235, 255);
        }

        void OnAnimationFinished()
        {
            newDayEffect.gameObject.SetActive(false);
            // Handlers are removed before destroying, so the effect keeps no delegates pointing
            // back to this command.
            newDayEffect.OnAnimationFinished -= OnAnimationFinished;
            newDayEffect.OnUserInput -= OnUserInput;
            TPApp.InstanceManager.Destroy(newDayEffect);
            Continue();
        }

        private void OnUserInput()
        {
            AudioManager.TransitionToDefaultSnapshot();
            FendaDex.TPApp.Audio.PlaySound("sfx_task_vignettes_day_cha_end");
        }
    }
}
