/*
 * Loads the ad config through the file provider once, then caches the parsed result and hands it
 * to every later request.
 */
using System;
using UnityEngine;

namespace FendaDex.Ads.Config.Json
{
	internal class JsonFileAdConfigProvider : IAdConfigProvider
	{
		private AdConfig cachedConfig;
		private IJsonFileProvider fileProvider;

		public JsonFileAdConfigProvider(IJsonFileProvider fileProvider)
		{
			this.fileProvider = fileProvider;
		}

		public void GetConfigAsync(Action<AdConfig> callback)
		{
			callback.ThrowIfNull("callback");

			if(cachedConfig != null)
			{
				// A cached config goes through TPTimer with zero delay instead of being passed to
				// the callback directly.
				TPTimer.RunWithDelay(0f, () => callback(cachedConfig));
			}
			else
			{
				fileProvider.GetJsonContent(fileContent =>
				{
					// A null parse result leaves the cache empty, so the next call reads the file
					// again.
					cachedConfig = JsonFileAdConfigParser.Parse(fileContent);
					callback(cachedConfig);
				});
			}
		}
	}
}
