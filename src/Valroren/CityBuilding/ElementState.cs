/*
 * Pairs a map element config with its persisted state row.
 */
namespace Valroren.CityBuilding
{
    public class ElementState
    {
        public MapElementConfig Config;
        public Persistence.MapElementState SerializedState;
    }
}
