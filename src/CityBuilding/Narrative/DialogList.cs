/*
 * Holds an inspector-edited list of Dialog prefabs and exposes it as a dictionary keyed by name,
 * built once on first access and then reused.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CityBuilding.Narrative
{
    [CreateAssetMenu]
    public class DialogList : ScriptableObject
    {
        /// <summary>
        /// This is a list. Edit it, and it will be used for dictionary 
        /// </summary>
        public List<Dialog> entries;

        private Dictionary<string, Dialog> _dialogs;

        /// <summary>
        /// Built lazily from entries, keyed by each Dialog's object name. Null entries are skipped,
        /// and a repeated name keeps the later entry. Edits to entries after the first read are not
        /// picked up.
        /// </summary>
        public Dictionary<string, Dialog> dialogs
        {
            get
            {
                if (_dialogs == null)
                {
                    _dialogs = new Dictionary<string, Dialog>();
                    foreach (var entry in entries)
                    {
                        if (entry != null)
                        {
                            _dialogs[entry.name] = entry;
                        }
                    }
                }
                return _dialogs;
            }
        }
    }
}
