/*
 * A ScriptableObject asset, creatable from the Citybuilding menu, that holds a selected-animation
 * prefab and a list of per-type animation settings: a From vector, start time, duration and curve.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Valroren.CityBuilding
{
    [CreateAssetMenu(menuName = "Citybuilding/CustomizationAnimationConfig")]
    public class CustomizationAnimationConfig : ScriptableObject
    {
        public GameObject SelectedAnimationPrefab;
        public List<AnimationParameters> AnimationParameters;

    }

    [System.Serializable]
    public class AnimationParameters
    {
        public AnimationType AnimationType;
        public Vector3 From;
        public float StartAt;
        public float AnimationDuration;
        public AnimationCurve AnimationCurve;
    }
}
