/*
 * A TabletItem subclass that adds nothing and uses the base slide-in unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using CityBuilding;
namespace Valroren.CityBuilding
{
    public class TabletAdItem : TabletItem
    {
    }
}
