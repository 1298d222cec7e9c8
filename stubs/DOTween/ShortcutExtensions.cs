// Stand-in for DOTween's ShortcutExtensions (DG.Tweening): the Transform shortcuts the game calls, targeting the transform.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var t = DOTween.To(() => target.position, x => target.position = x, endValue, duration);
            ((ValueTweener<Vector3>)t).snapping = snapping;
            return t.SetTarget(target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var t = DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration);
            ((ValueTweener<Vector3>)t).snapping = snapping;
            return t.SetTarget(target);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.ToAxis(() => target.localPosition, x => target.localPosition = x, 1, endValue, duration, snapping).SetTarget(target);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.ToAxis(() => target.localPosition, x => target.localPosition = x, 2, endValue, duration, snapping).SetTarget(target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration).SetTarget(target);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = new RotationTweener(() => target.rotation, x => target.rotation = x, endValue, duration, mode);
            return TweenManager.Setup(t).SetTarget(target);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return DOTween.Punch(() => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity).SetTarget(target);
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return DOTween.Punch(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), punch, duration, vibrato, elasticity).SetTarget(target);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            // The snapping argument is ignored in this stub, so shaken positions are never
            // rounded, while DOTween passes it to the tween's options and snaps the values to
            // whole numbers when it is true.
            return DOTween.Shake(() => target.localPosition, x => target.localPosition = x, duration, strength, vibrato, randomness, fadeOut).SetTarget(target);
        }

        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            // Here and in DOLocalPath, pathMode and gizmoColor are ignored in this stub, while in
            // DOTween the path mode guides how the target is oriented along the path and the color
            // tints the path gizmo in the editor.
            var t = new PathTweener(() => target.position, x => target.position = x, path, duration, pathType, resolution);
            return TweenManager.Setup(t).SetTarget(target);
        }

        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            var t = new PathTweener(() => target.localPosition, x => target.localPosition = x, path, duration, pathType, resolution);
            return TweenManager.Setup(t).SetTarget(target);
        }

        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            Vector3 to = Vector3.zero;
            var t = DOTween.To(() => to, x =>
            {
                Vector3 diff = x - to;
                to = x;
                target.localPosition += diff;
            }, byValue, duration);
            t.isBlendable = true;
            ((ValueTweener<Vector3>)t).snapping = snapping;
            return t.SetTarget(target);
        }

        public static Tweener DOBlendableScaleBy(this Transform target, Vector3 byValue, float duration)
        {
            Vector3 to = Vector3.zero;
            var t = DOTween.To(() => to, x =>
            {
                Vector3 diff = x - to;
                to = x;
                target.localScale += diff;
            }, byValue, duration);
            t.isBlendable = true;
            return t.SetTarget(target);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
