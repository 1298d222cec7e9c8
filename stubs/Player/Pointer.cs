// The Unity player's pointer input (headless engine stand-in): a tap or a drag raises the pointer events on the objects under the pointer.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
    internal static class Pointer
    {
        /// <summary>
        /// Only the object's own components are called; Unity's event system instead searches up
        /// the parent chain to the nearest object with a handler for pointer down, up and click.
        /// </summary>
        static bool Send<T>(GameObject go, Action<T> call) where T : class
        {
            var handlers = go.GetComponents<Component>().OfType<T>().ToList();
            foreach (var h in handlers) call(h);
            return handlers.Count > 0;
        }

        internal static bool Tap(GameObject go)
        {
            var data = new PointerEventData(EventSystem.current) { position = go.transform.position };
            bool down = Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            bool up = Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            bool click = Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            return down || up || click;
        }

        // Pressed on the object, moved by the vector over the objects whose rect it crosses, released.
        internal static bool Drag(GameObject go, Vector2 vector)
        {
            // No begin-drag, drag, end-drag or drop events are sent, although Unity's input module
            // sends them for a real drag.
            if (go.GetComponent<IPointerDownHandler>() == null) return false;
            Vector2 start = go.transform.position;
            var data = new PointerEventData(EventSystem.current) { position = start };
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            var over = go;
            int steps = Mathf.Max(1, Mathf.CeilToInt(vector.magnitude / 4f));
            for (int i = 1; i <= steps; i++)
            {
                data.position = start + vector * ((float)i / steps);
                var hit = Engine.Roots().SelectMany(Walk).LastOrDefault(g => g.activeInHierarchy && g.GetComponent<IPointerEnterHandler>() != null && Contains(g, data.position));
                if (hit == over) continue;
                if (over != null) Send<IPointerExitHandler>(over, h => h.OnPointerExit(data));
                if (hit != null) Send<IPointerEnterHandler>(hit, h => h.OnPointerEnter(data));
                over = hit;
            }
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            if (over != null) Send<IPointerExitHandler>(over, h => h.OnPointerExit(data));
            return true;
        }

        static bool Contains(GameObject go, Vector2 point)
        {
            var rt = go.transform as RectTransform;
            return rt != null && rt.rect.Contains((Vector2)rt.InverseTransformPoint(point));
        }

        static System.Collections.Generic.IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform)
            {
                foreach (var g in Walk(child.gameObject)) yield return g;
            }
        }
    }
}
