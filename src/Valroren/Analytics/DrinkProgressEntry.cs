/*
 * Holds a drink's starting and latest distance to the nearest vanish point.
 */
namespace Valroren.Analytics {
    public class DrinkProgressEntry {
        public double CurrentDistance;
        public double InitialDistance;
    }
}
