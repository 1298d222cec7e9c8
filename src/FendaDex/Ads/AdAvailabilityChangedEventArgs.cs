/*
 * Immutable event data naming which ad context changed and whether an ad is now available for it.
 */
using System;

namespace FendaDex.Ads
{
    public class AdAvailabilityChangedEventArgs : EventArgs
    {
        public AdAvailabilityChangedEventArgs(AdContextKey contextKey, bool available)
        {
            ContextKey = contextKey;
            Available = available;
        }

        public AdContextKey ContextKey { get; private set; }

        public bool Available { get; private set; }
    }
}
