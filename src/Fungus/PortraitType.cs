/*
 * The two portrait kinds a character can use: Sprite and Spine.
 */
namespace Fungus
{
    public enum PortraitType
    {
        Sprite,
        Spine
    }
}
