// The Unity player's touch input (headless engine stand-in): raises the gestures on an object that the player's commands name.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player
{
    internal static class Gestures
    {
        internal static bool Raise(GameObject go, string gestureType, params object[] args)
        {
            var gestures = go.GetComponents<Component>().Where(c => c.GetType().Name == gestureType).ToList();
            foreach (var g in gestures)
            {
                var m = g.GetType().GetMethod("Recognize");
                if (m != null && m.GetParameters().Length == args.Length) m.Invoke(g, args);
            }
            return gestures.Count > 0;
        }

        internal static IEnumerable<string> Describe(GameObject go)
        {
            return go.GetComponents<Component>().Select(c => c.GetType().Name).Where(n => n.EndsWith("Gesture")).Distinct().Select(n => n.Replace("Gesture", "").ToLowerInvariant());
        }
    }
}
