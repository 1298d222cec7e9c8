/*
 * Picks a sprite resolution folder from the screen height and loads sprites from Resources through
 * it. Start or SetResolutionVariant sets the static currentResolution and scale factors.
 * LoadSprite then rewrites a path by inserting the upper-case variant folder before the file name,
 * and can first strip any variant folders the caller already put in. All this state is static, so
 * every instance and caller shares one resolution. Until one of those methods runs, the resolution
 * stays general and scaleFactor stays 0.
 */
namespace FendaDex
{
    using UnityEngine;

    public class SpriteManagerEntry
    {
        public string filePath;
    }

    public class TPSpriteManager : MonoBehaviour
    {
        public enum ApplicationResolution
        {
            hd,
            sd,
            ld,
            general,
        }

        public static ApplicationResolution currentResolution = ApplicationResolution.general;

        public static float scaleFactor { get; private set; }
        public static float inverseScaleFactor;

        #region Private Methods

        /// <summary>
        /// Inserts the upper-case variant folder before the last segment: "UI/Icons/coin" with sd
        /// becomes "UI/Icons/SD/coin", and a path with no '/' just gets the folder prefixed.
        /// </summary>
        private static string GetLocation(string path, ApplicationResolution variant)
        {
            string[] components = path.Split('/');
            string newPath = string.Empty;
            string location = variant.ToString().ToUpper() + "/";
            for (int i = 0; i < components.Length; i++)
            {
                newPath += (i == components.Length - 1) ? location + components[i] : components[i] + "/";
            }
            return newPath;
        }

        /// <summary>
        /// Matches hd, sd and ld case-insensitively; general is not treated as a folder.
        /// </summary>
        private static bool IsVariantFolder(string folderName)
        {
            string lower = folderName.ToLower();
            return lower == ApplicationResolution.hd.ToString() ||
            lower == ApplicationResolution.sd.ToString() ||
            lower == ApplicationResolution.ld.ToString();
        }

        /// <summary>
        /// Drops every variant-folder segment, so "UI/HD/coin" becomes "UI/coin", letting
        /// LoadSprite put in the current variant instead.
        /// </summary>
        private static string CleanPath(string path)
        {
            string[] components = path.Split('/');
            string newPath = string.Empty;
            for (int i = 0; i < components.Length; i++)
            {
                if (IsVariantFolder(components[i]))
                {
                    continue;
                }

                newPath += (i == components.Length - 1) ? components[i] : components[i] + "/";
            }
            return newPath;
        }
        #endregion

        /// <summary>
        /// Returns whatever Resources.Load gives, which is null when nothing exists at the built
        /// location.
        /// </summary>
        public static Sprite LoadSprite(string path, bool dirtyPath = false)
        {
            string _path = !dirtyPath ? path : CleanPath(path);
            string location;
            switch (currentResolution)
            {
                case ApplicationResolution.hd:
                case ApplicationResolution.sd:
                case ApplicationResolution.ld:
                    location = GetLocation(_path, currentResolution);
                    break;
                default:
                    location = _path;
                    break;
            }
            Sprite sprite = Resources.Load<Sprite>(location);
            return sprite;
        }

        public void SetResolutionVariant()
        {
            // A height above 1136 gives hd, above 568 gives sd, and anything else gives ld; a
            // height of exactly 1136 therefore gives sd.
            if (Screen.height > 1136)
            {
                currentResolution = ApplicationResolution.hd;
                scaleFactor = 1.0f;
                // inverseScaleFactor runs the other way from scaleFactor: 0.25 for hd, 0.5 for sd,
                // 1.0 for ld.
                inverseScaleFactor = 0.25f;
            }
            else if (Screen.height > 568)
            {
                currentResolution = ApplicationResolution.sd;
                scaleFactor = 0.5f;
                inverseScaleFactor = scaleFactor;
            }
            else
            {
                currentResolution = ApplicationResolution.ld;
                scaleFactor = 0.25f;
                inverseScaleFactor = 1.0f;
            }
        }

        void Start()
        {
            // Same selection as SetResolutionVariant, so both leave identical state for a given
            // screen height.
            if (Screen.height > 1136)
            {
                currentResolution = ApplicationResolution.hd;
                scaleFactor = 1.0f;
                inverseScaleFactor = 0.25f;
            }
            else if (Screen.height > 568)
            {
                currentResolution = ApplicationResolution.sd;
                scaleFactor = 0.5f;
                inverseScaleFactor = scaleFactor;
            }
            else
            {
                currentResolution = ApplicationResolution.ld;
                scaleFactor = 0.25f;
                inverseScaleFactor = 1.0f;
            }
        }
    }
}
