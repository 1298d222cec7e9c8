// Stand-in for Fungus's SayDialog (Fungus): shows a Say's name and text at once, then waits for a tap on its "ContinueButton" child (made if missing) before going on.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fungus
{
    [RequireComponent(typeof(Writer))]
    [RequireComponent(typeof(WriterAudio))]
    [AddComponentMenu("")]
    public class SayDialog : MonoBehaviour
    {
        const string ContinueButtonName = "ContinueButton";
        const string StoryTextName = "StoryText";
        const string NameTextName = "NameText";

        [SerializeField] protected Canvas dialogCanvas;
        [SerializeField] protected Text nameText;
        [SerializeField] protected Text storyText;
        [SerializeField] protected Image characterImage;
        [SerializeField] protected Button continueButton;

        static readonly List<SayDialog> activeSayDialogs = new List<SayDialog>();

        [NonSerialized] Action pendingComplete;
        [NonSerialized] bool waitingForInput;
        [NonSerialized] bool fadePending;
        [NonSerialized] bool wired;

        static SayDialog()
        {
            Engine.OnReset += () =>
            {
                ActiveSayDialog = null;
                activeSayDialogs.Clear();
            };
        }

        public static SayDialog ActiveSayDialog { get; set; }

        public virtual Canvas DialogCanvas
        {
            get
            {
                if (dialogCanvas == null)
                {
                    dialogCanvas = GetComponent<Canvas>() ?? GetComponentInParent<Canvas>() ?? GetComponentInChildren<Canvas>(true) ?? gameObject.AddComponent<Canvas>();
                }
                return dialogCanvas;
            }
        }

        public virtual Text StoryText
        {
            get
            {
                if (storyText == null)
                {
                    storyText = ChildText(StoryTextName);
                }
                return storyText;
            }
        }

        Text NameText
        {
            get
            {
                if (nameText == null)
                {
                    nameText = ChildText(NameTextName);
                }
                return nameText;
            }
        }

        public static SayDialog GetSayDialog()
        {
            if (ActiveSayDialog == null)
            {
                activeSayDialogs.RemoveAll(d => d == null);
                if (activeSayDialogs.Count > 0)
                {
                    ActiveSayDialog = activeSayDialogs[0];
                }
            }
            if (ActiveSayDialog == null)
            {
                ActiveSayDialog = FindObjectOfType<SayDialog>();
            }
            if (ActiveSayDialog == null)
            {
                var prefab = Resources.Load<GameObject>("Prefabs/SayDialog");
                var go = prefab != null ? Instantiate(prefab) : new GameObject("SayDialog");
                go.name = "SayDialog";
                ActiveSayDialog = go.GetComponent<SayDialog>() ?? go.AddComponent<SayDialog>();
            }
            return ActiveSayDialog;
        }

        protected virtual void Awake()
        {
            if (!activeSayDialogs.Contains(this))
            {
                activeSayDialogs.Add(this);
            }
            Wire();
        }

        protected virtual void OnDestroy()
        {
            activeSayDialogs.Remove(this);
        }

        /// <summary>
        /// Hides the story, name and portrait objects at once on the frame after a finish with
        /// fade, whereas Fungus's SayDialog fades the dialog out over time.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (fadePending)
            {
                fadePending = false;
                ShowPanel(false);
            }
        }

        public virtual void SetActive(bool state)
        {
            gameObject.SetActive(state);
        }

        public virtual void SetCharacter(Character character)
        {
            var label = NameText;
            if (character == null)
            {
                label.text = string.Empty;
                return;
            }
            label.text = Localized(character.NameText);
            label.color = character.NameColor;
        }

        public virtual void SetCharacterImage(Sprite image)
        {
            if (characterImage == null)
            {
                return;
            }
            characterImage.sprite = image;
            characterImage.enabled = image != null;
        }

        /// <summary>
        /// stopVoiceover and voiceOverClip are taken but not used, so no voice-over plays, whereas
        /// Fungus plays the clip through the dialog's audio.
        /// </summary>
        public virtual void Say(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, AudioClip voiceOverClip, Action onComplete)
        {
            Wire();
            fadePending = false;
            ShowPanel(true);
            var label = StoryText;
            label.text = clearPrevious ? (text ?? string.Empty) : label.text + text;
            if (!waitForInput)
            {
                Finish(onComplete, fadeWhenDone);
                return;
            }
            waitingForInput = true;
            pendingComplete = () => Finish(onComplete, fadeWhenDone);
            SetContinueButtonShown(true);
        }

        public virtual void Stop()
        {
            waitingForInput = false;
            pendingComplete = null;
            SetContinueButtonShown(false);
        }

        protected virtual void OnContinuePressed()
        {
            if (!waitingForInput)
            {
                return;
            }
            waitingForInput = false;
            SetContinueButtonShown(false);
            var complete = pendingComplete;
            pendingComplete = null;
            if (complete != null)
            {
                complete();
            }
        }

        void Finish(Action onComplete, bool fadeWhenDone)
        {
            fadePending = fadeWhenDone;
            if (onComplete != null)
            {
                onComplete();
            }
        }

        void Wire()
        {
            if (wired)
            {
                return;
            }
            wired = true;
            if (continueButton == null)
            {
                var child = transform.Find(ContinueButtonName);
                if (child == null)
                {
                    var go = new GameObject(ContinueButtonName);
                    go.transform.SetParent(transform, false);
                    child = go.transform;
                }
                continueButton = child.GetComponent<Button>() ?? child.gameObject.AddComponent<Button>();
            }
            continueButton.onClick.AddListener(OnContinuePressed);
            var own = GetComponent<Button>();
            if (own != null && own != continueButton)
            {
                own.onClick.AddListener(OnContinuePressed);
            }
            SetContinueButtonShown(waitingForInput);
        }

        void SetContinueButtonShown(bool shown)
        {
            if (continueButton != null && continueButton.gameObject != gameObject)
            {
                continueButton.gameObject.SetActive(shown);
            }
        }

        void ShowPanel(bool shown)
        {
            foreach (var graphic in new Component[] { storyText, nameText, characterImage })
            {
                if (graphic != null && graphic.gameObject != gameObject)
                {
                    graphic.gameObject.SetActive(shown);
                }
            }
        }

        Text ChildText(string childName)
        {
            var child = transform.Find(childName);
            if (child == null)
            {
                var go = new GameObject(childName);
                go.transform.SetParent(transform, false);
                child = go.transform;
            }
            return child.GetComponent<Text>() ?? child.gameObject.AddComponent<Text>();
        }

        internal static string Localized(string text)
        {
            string translation;
            if (!string.IsNullOrEmpty(text) && I2.Loc.LocalizationManager.TryGetTranslation(text, out translation))
            {
                return translation;
            }
            return text ?? string.Empty;
        }
    }
}
