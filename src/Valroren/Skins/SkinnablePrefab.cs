/*
 * Each time skins apply, replaces the instantiated children with the prefab from the PrefabSkin
 * for skinnableId. The transforms that were already part of the object at Awake are kept.
 */
using System.Collections.Generic;
using UnityEngine;
using FendaDex;
namespace Valroren.Skins
{
    public class SkinnablePrefab : SkinnableBase<Transform>
    {
        private HashSet<int> ChildrenInstanceIds;

        private const string MISSING_PREFAB_SKIN_ERROR = "[SkinnablePrefab] cant find prefab skin for {0}";

        private void Awake()
        {
            // Records this transform and its children present at Awake, before base.Awake applies
            // the first skin, so only objects added later count as skin instances to remove.
            ChildrenInstanceIds = new HashSet<int>();
            foreach(Transform child in transform.GetComponentsInChildren<Transform>())
            {
                ChildrenInstanceIds.Add(child.GetInstanceID());
            }

            base.Awake();
        }

        protected override void ApplySkins()
        {
            var prefabSkin = SkinManager.GetPrefabSkin(skinnableId);
            if (prefabSkin == null)
            {
                // With no entry, the previously instantiated prefab is kept.
                FenleLix.LogWarning(string.Format(MISSING_PREFAB_SKIN_ERROR, gameObject.name));
                return;
            }

            // clear out any children
            foreach (var child in transform.GetComponentsInChildren<Transform>())
            {
                if (child == transform || ChildrenInstanceIds.Contains(child.GetInstanceID()))
                {
                    continue;
                }

                TPApp.InstanceManager.Destroy(child.gameObject);
            }

            // A skin whose prefab is null still clears the old instance and adds nothing.
            if(prefabSkin != null && prefabSkin.prefab != null)
            {
                TPApp.InstanceManager.Instantiate(prefabSkin.prefab, this.transform, false);
            }            
        }
    }
}
