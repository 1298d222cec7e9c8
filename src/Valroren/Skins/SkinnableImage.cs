/*
 * Sets color and sprite of the Image on the same object from the ImageSkin for skinnableId, each
 * only when the skin's getter returns true; nothing changes when no active skin has that id.
 */
using UnityEngine.UI;
using UnityEngine;

namespace Valroren.Skins
{
    [RequireComponent(typeof(Image))]
    public class SkinnableImage : SkinnableBase<Image>
    {
        protected override void ApplySkins()
        {
            var imageSkin = SkinManager.GetImageSkin(skinnableId);

            if (_skinnableComponent != null && imageSkin != null)
            {
                Color color;
                if (imageSkin.GetColor(out color))
                {
                    _skinnableComponent.color = color;
                }

                Sprite sprite;
                if (imageSkin.GetSprite(out sprite))
                {
                    _skinnableComponent.sprite = sprite;
                }
            }
        }
    }
}
