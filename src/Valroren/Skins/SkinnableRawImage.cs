/*
 * Sets color and texture of the RawImage on the same object from the RawImageSkin for skinnableId,
 * each only when the skin's getter returns true; with no entry nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.Skins
{
    [RequireComponent(typeof(RawImage))]
    public class SkinnableRawImage : SkinnableBase<RawImage>
    {
        protected override void ApplySkins()
        {
            RawImageSkin rawImageSkin = SkinManager.GetRawImageSkin(skinnableId);

            if (_skinnableComponent != null && rawImageSkin != null)
            {
                Color color;
                if (rawImageSkin.GetColor(out color))
                {
                    _skinnableComponent.color = color;
                }

                Texture image;
                if (rawImageSkin.GetRawImage(out image))
                {
                    _skinnableComponent.texture = image;
                }
            }
        }
    }
}
