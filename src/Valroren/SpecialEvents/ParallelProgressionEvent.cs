/*
 * Asset type for a parallel-progression event's config, creatable from the editor menu and adding
 * no members to `SpecialEventConfigBase`.
 */
using FendaDex;
using UnityEngine;

namespace Valroren.SpecialEvents
{
    [CreateAssetMenu(fileName = ("ParallelProgressionEvent"), menuName = ("SpecialEvents/Parallel Progression Event"))]
    public class ParallelProgressionEvent : SpecialEventConfigBase
    {

    }
}
