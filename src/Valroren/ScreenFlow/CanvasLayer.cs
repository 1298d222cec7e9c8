/*
 * Layers take implicit values 0 to 2 in declared order.
 */
namespace Valroren.ScreenFlow
{
    public enum CanvasLayer
    {
        DEFAULT,
        POPUP,
        OVERLAY
    }
}
