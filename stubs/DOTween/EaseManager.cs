// Stand-in for DOTween's EaseManager (DG.Tweening): the library's easing curves, evaluated the same way.
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal static class EaseManager
    {
        const float PiOver2 = (float)(Math.PI * 0.5);
        const float TwoPi = (float)(Math.PI * 2);

        internal static float Evaluate(Ease easeType, EaseFunction customEase, float time, float duration, float overshootOrAmplitude, float period)
        {
            if (duration <= 0f) return 1f;
            switch (easeType)
            {
                case Ease.Linear:
                    return time / duration;
                case Ease.InSine:
                    return -(float)Math.Cos(time / duration * PiOver2) + 1f;
                case Ease.OutSine:
                    return (float)Math.Sin(time / duration * PiOver2);
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * time / duration) - 1f);
                case Ease.InQuad:
                    time /= duration;
                    return time * time;
                case Ease.OutQuad:
                    time /= duration;
                    return -time * (time - 2f);
                case Ease.InOutQuad:
                    time /= duration * 0.5f;
                    if (time < 1f) return 0.5f * time * time;
                    time -= 1f;
                    return -0.5f * (time * (time - 2f) - 1f);
                case Ease.InCubic:
                    time /= duration;
                    return time * time * time;
                case Ease.OutCubic:
                    time = time / duration - 1f;
                    return time * time * time + 1f;
                case Ease.InOutCubic:
                    time /= duration * 0.5f;
                    if (time < 1f) return 0.5f * time * time * time;
                    time -= 2f;
                    return 0.5f * (time * time * time + 2f);
                case Ease.InQuart:
                    time /= duration;
                    return time * time * time * time;
                case Ease.OutQuart:
                    time = time / duration - 1f;
                    return -(time * time * time * time - 1f);
                case Ease.InOutQuart:
                    time /= duration * 0.5f;
                    if (time < 1f) return 0.5f * time * time * time * time;
                    time -= 2f;
                    return -0.5f * (time * time * time * time - 2f);
                case Ease.InQuint:
                    time /= duration;
                    return time * time * time * time * time;
                case Ease.OutQuint:
                    time = time / duration - 1f;
                    return time * time * time * time * time + 1f;
                case Ease.InOutQuint:
                    time /= duration * 0.5f;
                    if (time < 1f) return 0.5f * time * time * time * time * time;
                    time -= 2f;
                    return 0.5f * (time * time * time * time * time + 2f);
                case Ease.InExpo:
                    return time == 0f ? 0f : (float)Math.Pow(2, 10 * (time / duration - 1f));
                case Ease.OutExpo:
                    if (time == duration) return 1f;
                    return -(float)Math.Pow(2, -10 * time / duration) + 1f;
                case Ease.InOutExpo:
                    if (time == 0f) return 0f;
                    if (time == duration) return 1f;
                    time /= duration * 0.5f;
                    if (time < 1f) return 0.5f * (float)Math.Pow(2, 10 * (time - 1f));
                    time -= 1f;
                    return 0.5f * (-(float)Math.Pow(2, -10 * time) + 2f);
                case Ease.InCirc:
                    time /= duration;
                    return -((float)Math.Sqrt(1f - time * time) - 1f);
                case Ease.OutCirc:
                    time = time / duration - 1f;
                    return (float)Math.Sqrt(1f - time * time);
                case Ease.InOutCirc:
                    time /= duration * 0.5f;
                    if (time < 1f) return -0.5f * ((float)Math.Sqrt(1f - time * time) - 1f);
                    time -= 2f;
                    return 0.5f * ((float)Math.Sqrt(1f - time * time) + 1f);
                case Ease.InElastic:
                    return InElastic(time, duration, overshootOrAmplitude, period);
                case Ease.OutElastic:
                    return OutElastic(time, duration, overshootOrAmplitude, period);
                case Ease.InOutElastic:
                    return InOutElastic(time, duration, overshootOrAmplitude, period);
                case Ease.InBack:
                    time /= duration;
                    return time * time * ((overshootOrAmplitude + 1f) * time - overshootOrAmplitude);
                case Ease.OutBack:
                    time = time / duration - 1f;
                    return time * time * ((overshootOrAmplitude + 1f) * time + overshootOrAmplitude) + 1f;
                case Ease.InOutBack:
                    time /= duration * 0.5f;
                    overshootOrAmplitude *= 1.525f;
                    if (time < 1f) return 0.5f * (time * time * ((overshootOrAmplitude + 1f) * time - overshootOrAmplitude));
                    time -= 2f;
                    return 0.5f * (time * time * ((overshootOrAmplitude + 1f) * time + overshootOrAmplitude) + 2f);
                case Ease.InBounce:
                    return BounceIn(time, duration);
                case Ease.OutBounce:
                    return BounceOut(time, duration);
                case Ease.InOutBounce:
                    if (time < duration * 0.5f) return BounceIn(time * 2f, duration) * 0.5f;
                    return BounceOut(time * 2f - duration, duration) * 0.5f + 0.5f;
                // In this stub the four flash eases give plain linear progress. DOTween computes
                // flashing curves for them and uses the overshoot as the flash count.
                case Ease.Flash:
                case Ease.InFlash:
                case Ease.OutFlash:
                case Ease.InOutFlash:
                    return time / duration;
                case Ease.INTERNAL_Zero:
                    return 1f;
                case Ease.INTERNAL_Custom:
                    return customEase != null ? customEase(time, duration, overshootOrAmplitude, period) : time / duration;
                default:
                    time /= duration;
                    return -time * (time - 2f);
            }
        }

        static float InElastic(float time, float duration, float amplitude, float period)
        {
            if (time == 0f) return 0f;
            time /= duration;
            if (time == 1f) return 1f;
            if (period == 0f) period = duration * 0.3f;
            float s;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                s = period / 4f;
            }
            else
            {
                s = period / TwoPi * (float)Math.Asin(1f / amplitude);
            }
            time -= 1f;
            return -(amplitude * (float)Math.Pow(2, 10 * time) * (float)Math.Sin((time * duration - s) * TwoPi / period));
        }

        static float OutElastic(float time, float duration, float amplitude, float period)
        {
            if (time == 0f) return 0f;
            time /= duration;
            if (time == 1f) return 1f;
            if (period == 0f) period = duration * 0.3f;
            float s;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                s = period / 4f;
            }
            else
            {
                s = period / TwoPi * (float)Math.Asin(1f / amplitude);
            }
            return amplitude * (float)Math.Pow(2, -10 * time) * (float)Math.Sin((time * duration - s) * TwoPi / period) + 1f;
        }

        static float InOutElastic(float time, float duration, float amplitude, float period)
        {
            if (time == 0f) return 0f;
            time /= duration * 0.5f;
            if (time == 2f) return 1f;
            if (period == 0f) period = duration * (0.3f * 1.5f);
            float s;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                s = period / 4f;
            }
            else
            {
                s = period / TwoPi * (float)Math.Asin(1f / amplitude);
            }
            time -= 1f;
            if (time < 0f) return -0.5f * (amplitude * (float)Math.Pow(2, 10 * time) * (float)Math.Sin((time * duration - s) * TwoPi / period));
            return amplitude * (float)Math.Pow(2, -10 * time) * (float)Math.Sin((time * duration - s) * TwoPi / period) * 0.5f + 1f;
        }

        static float BounceIn(float time, float duration)
        {
            return 1f - BounceOut(duration - time, duration);
        }

        static float BounceOut(float time, float duration)
        {
            time /= duration;
            if (time < 1f / 2.75f) return 7.5625f * time * time;
            if (time < 2f / 2.75f)
            {
                time -= 1.5f / 2.75f;
                return 7.5625f * time * time + 0.75f;
            }
            if (time < 2.5f / 2.75f)
            {
                time -= 2.25f / 2.75f;
                return 7.5625f * time * time + 0.9375f;
            }
            time -= 2.625f / 2.75f;
            return 7.5625f * time * time + 0.984375f;
        }

        internal static EaseFunction FromCurve(AnimationCurve curve)
        {
            if (curve == null || curve.keys == null || curve.keys.Length == 0) return null;
            return (time, duration, overshootOrAmplitude, period) =>
            {
                float curveLength = curve.keys[curve.keys.Length - 1].time;
                float timePerc = time / duration;
                return curve.Evaluate(timePerc * curveLength);
            };
        }
    }
}
