/*
 * TouchScript 2D camera layer that turns a hit into a miss whenever a UI Graphic is under the
 * pointer, so touches on UI don't reach scene objects behind it.
 */
using TouchScript.Hit;
using TouchScript.Layers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Valroren.Utils.Input
{
    public class CameraLayerUiFilter : CameraLayer2D
    {
        public override LayerHitResult Hit(Vector2 position, out TouchHit hit)
        {
            // The base hit test still runs, so hit is filled in even when the result becomes a
            // miss.
            var result = base.Hit(position, out hit);

            if (IntersectsUiGraphic(position))
            {
                result = LayerHitResult.Miss;
            }

            return result;
        }

        private static bool IntersectsUiGraphic(Vector2 position)
        {
            var ped          = new PointerEventData(null);
            ped.position     = position;
            var eventSystem  = EventSystem.current;
            var raycastResults = new System.Collections.Generic.List<RaycastResult>();

            // Raycasts through every raycaster of the current EventSystem. Any hit object that
            // carries a Graphic counts, even one that is not interactable.
            eventSystem.RaycastAll(ped, raycastResults);

            foreach (var result in raycastResults)
            {
                var maybeUi = result.gameObject.GetComponent<Graphic>();

                if (maybeUi != null)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
