/*
 * Contract with a single method that goes to the map.
 */
namespace Match3
{
    public interface IMatch3GoToMap
    {
        void GoToMap();
    }
}
