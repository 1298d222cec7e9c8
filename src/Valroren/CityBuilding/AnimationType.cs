/*
 * Two animation kinds, scale and translate, in the city-building namespace.
 */
namespace Valroren.CityBuilding
{
    public enum AnimationType
    {
        SCALE,
        TRANSLATE
    }
}
