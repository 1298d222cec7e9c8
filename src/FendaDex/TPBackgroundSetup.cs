/*
 * Lists background layers. Each layer's GetImage reloads its sprite by name through ResourcesDB
 * and TPSpriteManager, and returns null when no image is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FendaDex
{
    [System.Serializable]
    public class TPBackgroundLayerConfig
    {
        public Sprite image;

        public Color tint;

        public bool correctSprite;

        public Sprite GetImage()
        {
            Sprite sprite = image;
            if (image != null)
            {
                var spriteName = image.name;

                var asset = ResourcesDB.GetAsset(spriteName);
                // The load path is the asset's Path, then "/", then the sprite name; correctSprite
                // is set true on each such load.
                var fullpath = asset.Path + "/" + spriteName;

                correctSprite = true;
                sprite = TPSpriteManager.LoadSprite(fullpath);
            }

            return sprite;
        }
    }

    public class TPBackgroundSetup : ScriptableObject
    {
        public List<TPBackgroundLayerConfig> layers;
    }
}
