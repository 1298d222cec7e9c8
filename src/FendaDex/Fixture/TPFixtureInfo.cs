/*
 * Unity asset holding one target fixture version number.
 */
using UnityEngine;

namespace FendaDex.Fixture
{
    public class TPFixtureInfo : ScriptableObject
    {
        public int targetFixtureVersion;
    }
}
