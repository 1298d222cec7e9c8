/*
 * Serializable data for a customizable map element state: a MapElementState plus options, each
 * holding an id, prefab, effect, thumbnail, description locale key and default availability.
 */
using UnityEngine;
using FendaDex;

namespace Valroren.CityBuilding
{
    [System.Serializable]
    public class CustomizableMapElementState : MapElementState
    {
        public CustomizableOption[] Options;
    }

    [System.Serializable]
    public class CustomizableOption
    {
        public string OptionId;
        public GameObject Prefab;
        public GameObject Fx;
        public bool AvailableByDefault;
        public Sprite OptionThumbnail;
        public string OptionDescriptionLocale;
    }
}
