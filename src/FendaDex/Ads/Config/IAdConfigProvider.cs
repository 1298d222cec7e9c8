/*
 * Source that delivers an AdConfig through a callback, possibly asynchronously.
 */
using System;

namespace FendaDex.Ads.Config
{
    internal interface IAdConfigProvider
    {
        void GetConfigAsync(Action<AdConfig> callback);
    }
}
