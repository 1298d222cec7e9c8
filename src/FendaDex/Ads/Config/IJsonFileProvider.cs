/*
 * Source of raw JSON text, passed to a callback instead of returned.
 */
using System;

namespace FendaDex.Ads.Config
{
    internal interface IJsonFileProvider
    {
        void GetJsonContent(Action<string> callback);
    }
}
