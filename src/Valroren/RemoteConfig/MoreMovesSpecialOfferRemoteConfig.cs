/*
 * Holds two remote values for the more-moves special offer, both read as doubles.
 */
using System;

namespace Valroren.RemoteConfig
{
    [Serializable()]
    public class MoreMovesSpecialOfferRemoteConfig : GenericRemoteConfig<MoreMovesSpecialOfferRemoteConfig>
    {
        public double numberOfTries;
        public double discountPercentage;
    }
}
