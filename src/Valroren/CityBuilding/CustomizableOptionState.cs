/*
 * Pairs a customizable option config with its price and bought flag.
 */
namespace Valroren.CityBuilding
{
    public struct CustomizableOptionState
    {
        public bool IsBought;
        public CustomizableOption Config;
        public int Price;
    }
}
