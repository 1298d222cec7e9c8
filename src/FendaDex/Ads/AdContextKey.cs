/*
 * Identifies an ad placement by its string. Two keys are equal when their placements match, so
 * separately created keys work as dictionary keys; a null placement hashes to 0.
 */
namespace FendaDex.Ads
{
    public sealed class AdContextKey
    {
        public static readonly AdContextKey DefaultContext = new AdContextKey("default");

        public AdContextKey(string placement)
        {
            Placement = placement;
        }

        public string Placement { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as AdContextKey;
            return other != null && string.Equals(Placement, other.Placement);
        }

        public override int GetHashCode()
        {
            return Placement == null ? 0 : Placement.GetHashCode();
        }

        public override string ToString()
        {
            return Placement;
        }

        /// <summary>
        /// Uses object.Equals(object, object), which treats two nulls as equal and a single null as
        /// unequal before calling the override.
        /// </summary>
        public static bool operator ==(AdContextKey left, AdContextKey right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(AdContextKey left, AdContextKey right)
        {
            return !Equals(left, right);
        }
    }
}
