/*
 * Unity asset that holds a list of Character references.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    public class CharacterPoolConfig : ScriptableObject
    {
        public List<Character> Characters;
    }
}
