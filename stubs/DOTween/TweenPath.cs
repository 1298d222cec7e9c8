// Stand-in for DOTween's path plug-in (DG.Tweening): linear and Catmull-Rom paths, walked at constant speed.
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Samples the curve into a cumulative length table (resolution samples per Catmull-Rom
    /// section, one per straight section), so that GetPoint can walk it at constant speed.
    /// CubicBezier paths are joined with straight lines here, while DOTween reads the two points
    /// after each waypoint as bezier control points.
    /// </summary>
    internal sealed class TweenPath
    {
        readonly PathType type;
        readonly Vector3[] wps;
        readonly Vector3 startControl;
        readonly Vector3 endControl;
        readonly float[] times;
        readonly float[] lengths;
        readonly float length;

        internal TweenPath(PathType type, Vector3[] wps, int resolution)
        {
            this.type = type;
            this.wps = wps;
            int sections = wps.Length - 1;
            if (sections < 1)
            {
                times = new float[0];
                lengths = new float[0];
                return;
            }
            startControl = wps.Length > 1 ? wps[1] : wps[0];
            endControl = wps.Length > 1 ? wps[wps.Length - 2] : wps[0];
            int samples = type == PathType.CatmullRom ? sections * resolution : sections;
            times = new float[samples + 1];
            lengths = new float[samples + 1];
            Vector3 previous = PointAt(0f);
            for (int i = 1; i <= samples; i++)
            {
                float t = (float)i / samples;
                Vector3 p = PointAt(t);
                length += (p - previous).magnitude;
                times[i] = t;
                lengths[i] = length;
                previous = p;
            }
        }

        internal Vector3 GetPoint(float perc)
        {
            if (wps.Length == 0) return Vector3.zero;
            if (wps.Length == 1 || length <= 0f) return wps[wps.Length - 1];
            if (perc <= 0f) return wps[0];
            if (perc >= 1f) return wps[wps.Length - 1];
            float targetLength = length * perc;
            float t0 = 0f;
            float l0 = 0f;
            float t1 = 1f;
            float l1 = length;
            for (int i = 1; i < lengths.Length; i++)
            {
                if (lengths[i] >= targetLength)
                {
                    t0 = times[i - 1];
                    l0 = lengths[i - 1];
                    t1 = times[i];
                    l1 = lengths[i];
                    break;
                }
            }
            float t = l1 > l0 ? t0 + (targetLength - l0) / (l1 - l0) * (t1 - t0) : t1;
            return PointAt(t);
        }

        Vector3 PointAt(float perc)
        {
            int sections = wps.Length - 1;
            int section = (int)System.Math.Floor(perc * sections);
            if (section > sections - 1) section = sections - 1;
            if (section < 0) section = 0;
            float u = perc * sections - section;
            Vector3 b = wps[section];
            Vector3 c = wps[section + 1];
            if (type != PathType.CatmullRom) return b + (c - b) * u;
            Vector3 a = section == 0 ? startControl : wps[section - 1];
            Vector3 d = section + 2 > wps.Length - 1 ? endControl : wps[section + 2];
            return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u)
                + (2f * a - 5f * b + 4f * c - d) * (u * u)
                + (-a + c) * u
                + 2f * b);
        }
    }
}
