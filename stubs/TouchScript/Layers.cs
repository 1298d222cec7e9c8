// Stand-in for TouchScript's touch layers and hits (input: headless, the player names its target, so a layer's own hit test finds nothing).
using UnityEngine;
using TouchScript.Hit;

namespace TouchScript.Hit
{
    public struct TouchHit
    {
    }
}

namespace TouchScript.Layers
{
    public abstract class TouchLayer : MonoBehaviour
    {
        public enum LayerHitResult
        {
            Error = 0,
            Hit = 1,
            Miss = 2
        }

        public virtual LayerHitResult Hit(Vector2 position, out TouchHit hit)
        {
            hit = default(TouchHit);
            return LayerHitResult.Miss;
        }
    }

    public abstract class CameraLayerBase : TouchLayer
    {
    }

    public class CameraLayer2D : CameraLayerBase
    {
    }
}
