/*
 * What set off a destruction: the player, a combo or a seahorse.
 */
namespace Match3
{
    public enum DestroyTriggerType
    {
        Player,
        Combo,
        Seahorse
    }
}
