/*
 * Swaps the sprite on this object's SpriteRenderer, or on the first one found in its children, and
 * can spawn changeFx at the object's position. The renderer lookup is cached lazily.
 */
using UnityEngine;
using FendaDex;

public class UniqueIdentifierAttribute : PropertyAttribute
{

}

public class ChangeableSprite : MonoBehaviour
{
    [UniqueIdentifier]
    public string uniqueId;
    public GameObject changeFx;

    protected SpriteRenderer _spriteRenderer;
    public SpriteRenderer spriteRenderer
    {
        get
        {
            if (_spriteRenderer == null)
            {
                _spriteRenderer = GetComponent<SpriteRenderer>();
            }
            return _spriteRenderer;
        }
    }

    public virtual void ChangeSpriteTo(Sprite sprite, bool showFX = false)
    {
        if (changeFx != null)
        {
            if (showFX)
            {
                GameObject fx = TPApp.InstanceManager.Instantiate(changeFx);
                fx.transform.position = this.transform.position;
            }
        }

        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = sprite;
        }
        else
        {
            // This runs only when this object has no SpriteRenderer of its own. The child lookup
            // is not cached, so it repeats on every call.
            SpriteRenderer sprRend = GetComponentInChildren<SpriteRenderer>();
            sprRend.sprite = sprite;
        }
    }
}
