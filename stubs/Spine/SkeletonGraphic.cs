// Stand-in for Spine.Unity (renderer: plain): SkeletonGraphic runs its AnimationState in its Update on the engine's frames, nothing is drawn; a SkeletonDataAsset gives the animations' durations from its skeletonJSON (a Spine JSON export: the last keyed "time" of each animation), else every animation lasts 1 second; the inspector attributes.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);

    public interface ISkeletonAnimation
    {
        event UpdateBonesDelegate UpdateComplete;

        Skeleton Skeleton { get; }
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        internal const float UnknownDuration = 1f;

        public TextAsset skeletonJSON;

        string parsedText;
        Dictionary<string, float> durations;

        internal Animation FindAnimation(string animationName)
        {
            var text = skeletonJSON != null ? skeletonJSON.text : null;
            if (text != parsedText)
            {
                parsedText = text;
                durations = Parse(text);
            }
            // With no JSON, JSON that does not parse, or no animations object, any name gives a
            // one-second animation. When the animations did parse, an unknown name gives null,
            // which AnimationState turns into an ArgumentException, as Spine's lookup does.
            if (durations == null)
            {
                return new Animation(animationName, UnknownDuration);
            }
            float duration;
            return durations.TryGetValue(animationName, out duration) ? new Animation(animationName, duration) : null;
        }

        static Dictionary<string, float> Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            JObject root;
            try
            {
                root = JObject.Parse(text);
            }
            catch (Exception)
            {
                return null;
            }
            var animations = root["animations"] as JObject;
            if (animations == null)
            {
                return null;
            }
            var result = new Dictionary<string, float>();
            foreach (var pair in animations)
            {
                result[pair.Key] = LastTime(pair.Value);
            }
            return result;
        }

        static float LastTime(JToken token)
        {
            float last = 0f;
            var obj = token as JObject;
            if (obj != null)
            {
                foreach (var pair in obj)
                {
                    if (pair.Key == "time" && (pair.Value.Type == JTokenType.Float || pair.Value.Type == JTokenType.Integer))
                    {
                        last = Math.Max(last, (float)pair.Value);
                    }
                    else
                    {
                        last = Math.Max(last, LastTime(pair.Value));
                    }
                }
            }
            var array = token as JArray;
            if (array != null)
            {
                foreach (var item in array)
                {
                    last = Math.Max(last, LastTime(item));
                }
            }
            return last;
        }
    }

    public class SkeletonGraphic : MaskableGraphic, ISkeletonAnimation
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;
        public bool freeze;
        public bool unscaledTime;

        Skeleton skeleton;
        AnimationState state;

        public event UpdateBonesDelegate UpdateComplete;

        public bool IsValid
        {
            get { return skeleton != null; }
        }

        public Skeleton Skeleton
        {
            get
            {
                if (!IsValid)
                {
                    Initialize(false);
                }
                return skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                if (!IsValid)
                {
                    Initialize(false);
                }
                return state;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (!IsValid)
            {
                Initialize(false);
            }
        }

        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite)
            {
                return;
            }
            var data = skeletonDataAsset;
            skeleton = new Skeleton();
            if (!string.IsNullOrEmpty(initialSkinName))
            {
                skeleton.SetSkin(initialSkinName);
            }
            // Spine-Unity's Initialize returns without building a skeleton when no
            // SkeletonDataAsset is set, leaving IsValid false; here a missing asset still gives a
            // valid skeleton whose every animation lasts one second.
            state = new AnimationState(animationName => data != null ? data.FindAnimation(animationName) : new Animation(animationName, SkeletonDataAsset.UnknownDuration));
            if (!string.IsNullOrEmpty(startingAnimation))
            {
                // A starting animation missing from the parsed data throws here, whereas
                // Spine-Unity looks it up first and skips SetAnimation when it is not found.
                state.SetAnimation(0, startingAnimation, startingLoop);
                Update(0f);
            }
        }

        public virtual void Update()
        {
            if (freeze)
            {
                return;
            }
            Update(unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        public virtual void Update(float deltaTime)
        {
            if (!IsValid)
            {
                return;
            }
            state.Update(deltaTime * timeScale);
            if (UpdateComplete != null)
            {
                UpdateComplete(this);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class SpineAttributeBase : PropertyAttribute
    {
        public string dataField = "";
        public string startsWith = "";
        public bool includeNone = true;
        public bool fallbackToTextField = false;
    }

    public class SpineAnimation : SpineAttributeBase
    {
        public SpineAnimation(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }

    public class SpineSkin : SpineAttributeBase
    {
        public SpineSkin(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }

    public class SpineBone : SpineAttributeBase
    {
        public SpineBone(string startsWith = "", bool includeNone = true, string dataField = "", bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.includeNone = includeNone;
            this.dataField = dataField;
            this.fallbackToTextField = fallbackToTextField;
        }
    }
}
