/*
 * Static registry of character configs that keeps one live Character instance per name.
 * GetCharacter returns the cached instance if it still exists. Otherwise it searches the configs,
 * in the order they were added, for a prefab matching the name, then instantiates the prefab
 * through TPApp.InstanceManager and caches the result. DestroyInstances destroys every cached
 * instance and empties the cache, while the configs stay registered.
 */
using System.Collections.Generic;
using FendaDex;
using UnityEngine;

namespace Fungus
{
    public static class CharacterPool
    {
        private static readonly List<CharacterPoolConfig> configs = new List<CharacterPoolConfig>();
        private static readonly Dictionary<string, Character> instances = new Dictionary<string, Character>();

        public static void AddConfig(CharacterPoolConfig config)
        {
            if (config == null)
            {
                FenleLix.LogError("CharacterPool: CharacterPoolConfig is null!");
                return;
            }

            if (!configs.Contains(config))
            {
                configs.Add(config);
            }
        }

        public static Character GetCharacter(string characterName)
        {
            if (string.IsNullOrEmpty(characterName))
            {
                return null;
            }

            Character instance;
            // A cached entry whose object has been destroyed compares equal to null, so it is
            // replaced with a new instance.
            if (instances.TryGetValue(characterName, out instance) && instance != null)
            {
                return instance;
            }

            Character prefab = FindCharacterPrefab(characterName);
            if (prefab == null)
            {
                FenleLix.LogError("CharacterPool: no character named " + characterName);
                return null;
            }

            instance = TPApp.InstanceManager.InstantiateAs<Character>(prefab);
            instances[characterName] = instance;
            return instance;
        }

        public static void DestroyInstances()
        {
            foreach (Character instance in instances.Values)
            {
                if (instance != null)
                {
                    TPApp.InstanceManager.Destroy(instance.gameObject);
                }
            }

            instances.Clear();
        }

        private static Character FindCharacterPrefab(string characterName)
        {
            // Entries that now compare equal to null are dropped before the search.
            configs.RemoveAll(config => config == null);

            foreach (CharacterPoolConfig config in configs)
            {
                if (config.Characters == null)
                {
                    continue;
                }

                foreach (Character character in config.Characters)
                {
                    // Matches either NameText or the object's name. The first match in config
                    // order wins, so a duplicate name in a later config is never used.
                    if (character != null && (character.NameText == characterName || character.name == characterName))
                    {
                        return character;
                    }
                }
            }

            return null;
        }
    }
}
