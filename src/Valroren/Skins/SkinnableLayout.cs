/*
 * Moves and resizes the RectTransform from the LayoutSkin for skinnableId, setting
 * anchoredPosition to x,y and sizeDelta to width,height; with no entry the layout is left as it
 * is.
 */
using UnityEngine;

namespace Valroren.Skins
{
    public class SkinnableLayout : SkinnableBase<RectTransform>
    {
        protected override void ApplySkins()
        {
            LayoutSkin layoutSkin = SkinManager.GetLayoutSkin(skinnableId);

            if (_skinnableComponent != null && layoutSkin != null)
            {
                _skinnableComponent.anchoredPosition = new Vector2(layoutSkin.x, layoutSkin.y);
                _skinnableComponent.sizeDelta = new Vector2(layoutSkin.width, layoutSkin.height);
            }
        }
    }
}
