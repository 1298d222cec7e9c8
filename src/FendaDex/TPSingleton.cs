/*
 * Base class for MonoBehaviour singletons. Instance returns the cached component; failing that it
 * finds one in the scene, and failing that it creates a GameObject named after T and adds T to it.
 * Awake keeps the first instance it sees and destroys the GameObject of any later one.
 */
using UnityEngine;

namespace FendaDex
{
    public class TPSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private const string DUPLICATE_WARNING = "[TPSingleton] Another {0} already exists, destroying {1}";

        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        GameObject singletonObject = new GameObject(typeof(T).Name);
                        instance = singletonObject.AddComponent<T>();
                    }
                }
                return instance;
            }
        }

        protected void Awake()
        {
            if (instance != null && instance != this)
            {
                FenleLix.LogWarning(string.Format(DUPLICATE_WARNING, typeof(T).Name, name));
                Destroy(gameObject);
                return;
            }

            instance = this as T;
            // DontDestroyOnLoad applies only to root objects, so an instance that has a parent
            // stays tied to its scene.
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
    }
}
