/*
 * Makes a group of sprites pulse by giving them a shared flash material and animating its
 * _FlashAmount from 0 to 0.45 and back. Start resolves the material and collects SpriteRenderers
 * from this object's children, or from the parent's children if there are none. It then optionally
 * keeps only those tagged FilterTag, and disables the component if any step yields nothing. Update
 * drives the pulse, and OnDestroy gives the renderers a new default sprite material.
 */
using UnityEngine;
using System.Linq;
using FendaDex;
namespace Valroren.CityBuilding
{
    public class BlinkEffect : MonoBehaviour
    {
        private const string MATERIAL_SPRITES_DEFAULT_COLOR_FLASH = "Materials/Sprite-DefaultColorFlash";
        private const string MATERIAL_SPRITES_DEFAULT = "Sprites/Default";

        private const float MIN_VALUE = 0f;
        private const float MAX_VALUE = 0.45f;

        public Material FlashMaterial;
        private Material defaultSpriteMaterial;
        public float Duration = 1f;

        private SpriteRenderer[] spriteRenderers;

        private float minValue;
        private float maxValue = MAX_VALUE;
        private float currentInterval;
        private bool invert = false;

        public string FilterTag = string.Empty;


        void Start()
        {
            if (FlashMaterial == null)
            {
                FlashMaterial = Resources.Load<Material>(MATERIAL_SPRITES_DEFAULT_COLOR_FLASH);
                if (FlashMaterial == null)
                {
                    FenleLix.LogError($"{nameof(BlinkEffect)}: Could not load {MATERIAL_SPRITES_DEFAULT_COLOR_FLASH} material.");
                    this.enabled = false;
                    return;
                }
            }

            // A new material is built from the default sprite shader so OnDestroy has something to
            // restore the renderers to.
            defaultSpriteMaterial = new Material(Shader.Find(MATERIAL_SPRITES_DEFAULT));
            if (defaultSpriteMaterial == null)
            {
                FenleLix.LogError($"{nameof(BlinkEffect)}: Could not load {MATERIAL_SPRITES_DEFAULT} material.");
                this.enabled = false;
                return;
            }

            spriteRenderers = GetComponentsInChildren<SpriteRenderer>();

            if ((spriteRenderers == null || spriteRenderers.Length <= 0))
            {
                //If no SpriteRenderers are found, try fetching the parent ones
                spriteRenderers = this.transform.parent.GetComponentsInChildren<SpriteRenderer>();
                if (spriteRenderers == null || spriteRenderers.Length <= 0)
                {
                    this.enabled = false;
                    return;
                }
            }

            if (!string.IsNullOrEmpty(FilterTag))
            {
                spriteRenderers = spriteRenderers.Where(spriteRenderer => spriteRenderer.gameObject.CompareTag(FilterTag)).ToArray();

                if (spriteRenderers == null || spriteRenderers.Length <= 0)
                {
                    this.enabled = false;
                    return;
                }
            }

            foreach (SpriteRenderer spriteRenderer in spriteRenderers)
            {
                // sharedMaterial is assigned, so all renderers use the same FlashMaterial instance
                // and a single SetFloat in Update drives them together. Anything else using that
                // material pulses as well.
                spriteRenderer.sharedMaterial = FlashMaterial;
            }
        }

        void OnDestroy()
        {
            if (spriteRenderers == null)
                return;

            foreach (SpriteRenderer spriteRenderer in spriteRenderers)
            {
                spriteRenderer.sharedMaterial = defaultSpriteMaterial;
            }
        }

        void Update()
        {
            // With Duration 1, after 0.5 s the amount is Lerp(0, 0.45, 0.5) = 0.225. At 1 s the
            // bounds swap, so the next second fades from 0.45 back to 0.
            float normalizedInterval = (currentInterval / Duration);
            int length = spriteRenderers.Length;

            float newAmount = Mathf.Lerp(minValue, maxValue, normalizedInterval);
            FlashMaterial.SetFloat("_FlashAmount", newAmount);

            currentInterval += Time.deltaTime;

            // Time beyond Duration is dropped when the interval resets to zero.
            if (currentInterval >= Duration)
            {
                invert = !invert;

                minValue = (!invert) ? MIN_VALUE : MAX_VALUE;
                maxValue = (!invert) ? MAX_VALUE : MIN_VALUE;

                currentInterval = 0f;
            }
        }
    }
}
