/*
 * Empty base for events; listeners are keyed by each event's runtime type.
 */
namespace FendaDex.Events
{
    public class TPEvent
    {
    }
}
