/*
 * Base for components that restyle a sibling component of type T from the active skin: Awake finds
 * the component, applies the current skin and subscribes ApplySkins to skin-group changes, and
 * OnDestroy unsubscribes.
 */
using UnityEngine;

namespace Valroren.Skins
{
    /// <summary>
    /// Class for skinnable types (image, text, prefab, etc)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SkinnableBase<T> : MonoBehaviour where T : Component
    {
        public string skinnableId;
     
        protected T _skinnableComponent;

        private const string ASSERT_MESSAGE = "{0}: component not found on {1}";

        protected virtual void ApplySkins()
        {
        }

        protected virtual void Awake()
        {
            _skinnableComponent = GetComponent<T>();
            if (_skinnableComponent == null)
            {
                FendaDex.FenleLix.LogError(string.Format(ASSERT_MESSAGE, typeof(T).FullName, name));
            }

            // Runs inside base.Awake, so subclasses must assign anything their ApplySkins needs
            // before calling it.
            ApplySkins();

            SkinManager.OnActiveSkinGroupsChanged += ApplySkins;
        }

        protected virtual void OnDestroy()
        {
            SkinManager.OnActiveSkinGroupsChanged -= ApplySkins;
        }
    }
}
