// Stand-in for UnityEngine.SortingLayer (headless: layer names get ids in the order they are first named, "Default" is 0).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };

        int layerId;

        public int id { get { return layerId; } }

        public string name { get { return IDToName(layerId); } }

        public int value { get { return GetLayerValueFromID(layerId); } }

        public static SortingLayer[] layers
        {
            get
            {
                var result = new SortingLayer[names.Count];
                for (int i = 0; i < names.Count; i++) result[i] = new SortingLayer { layerId = i };
                return result;
            }
        }

        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            // An unknown name is added as a new layer whose id is its list position; Unity adds no
            // sorting layers at run time.
            int index = names.IndexOf(name);
            if (index >= 0) return index;
            names.Add(name);
            return names.Count - 1;
        }

        public static string IDToName(int id)
        {
            return id >= 0 && id < names.Count ? names[id] : "<unknown layer>";
        }

        public static bool IsValid(int id)
        {
            return id >= 0 && id < names.Count;
        }

        public static int GetLayerValueFromID(int id)
        {
            return IsValid(id) ? id : 0;
        }

        public static int GetLayerValueFromName(string name)
        {
            return GetLayerValueFromID(NameToID(name));
        }
    }
}
