/*
 * Asset that holds the bundle popup layout prefabs and looks them up by prefab name, which the
 * bundle popup matches against the bundle ID.
 */
using System.Collections.Generic;
using System.Linq;
using FendaDex;
using UnityEngine;

namespace ModularBundle
{
    [CreateAssetMenu]
    public class ModularBundleLayoutList : ScriptableObject
    {
        [SerializeField] private List<GameObject> layoutList;
        private Dictionary<string, GameObject> Layouts;

        /// <summary>
        /// Built once, on first access, from layoutList; later changes to the serialized list are
        /// not reflected.
        /// </summary>
        public Dictionary<string, GameObject> layouts
        {
            get
            {
                if (Layouts == null)
                {
                    Layouts = new Dictionary<string, GameObject>();
                    foreach (GameObject layout in layoutList)
                    {
                        bool hasLayout = layout != null;
                        FenleLix.Assert(hasLayout, "Layout is null");

                        if (hasLayout)
                        {
                            // Dictionary.Add throws ArgumentException on a repeated name.
                            FenleLix.Assert(!Layouts.ContainsKey(layout.name), "Duplicated layout name");
                            Layouts.Add(layout.name, layout);
                            
                        }
                    }
                }

                return Layouts;
            }
        }

        public GameObject GetLayout(string layoutName)
        {
            FenleLix.Assert(layouts.ContainsKey(layoutName), string.Format("Invalid layout name {0}", layoutName));

            if (layouts.ContainsKey(layoutName))
            {
                return layouts[layoutName];
            }

            // Unknown names fall back to the first entry the dictionary enumerates; with no
            // layouts, First throws InvalidOperationException.
            return layouts.First().Value;
        }
    }
}
