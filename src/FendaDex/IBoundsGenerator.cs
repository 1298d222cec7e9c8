/*
 * Contract for anything that can report a Unity Bounds box.
 */
using UnityEngine;

namespace FendaDex
{
    public interface IBoundsGenerator
    {
        Bounds GetBoundBox();
    }
}
