/*
 * Turns JSON ad configuration text into an AdConfig. TPObjectSerializer first fills the private
 * JsonConfigFile and NetworkConfig types, and then one list of networks is read twice. The first
 * pass builds a per-network parameter map whose values are all strings, and the second builds a
 * mediation config with one default context that maps each network name to its weight and backfill
 * priority. Null text, or a null deserialization result, gives null instead of an AdConfig. For
 * example, a network named "a" with weight 3 and backfill priority 1 appears in the default
 * context as "a" with ProbabilityConfig(3, 1).
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FendaDex.Persistence;

namespace FendaDex.Ads.Config.Json
{
	internal class JsonFileAdConfigParser
	{
		public static AdConfig Parse(string jsonAdConfig)
		{
			if(jsonAdConfig == null)
			{
				return null;
			}

			JsonConfigFile config = TPObjectSerializer.Instance.DeserializeFromJson<JsonConfigFile>(jsonAdConfig);

			return Parse(config);
		}

		private static AdConfig Parse(JsonConfigFile jsonConfig)
		{
			if(jsonConfig == null)
			{
				return null;
			}

			Dictionary<string, Dictionary<string, string>> networkSpecificParameters = ParseNetworkSpecificParameters(jsonConfig.Networks);
			AdMediationConfig mediation = new AdMediationConfig(ParseContextConfig(jsonConfig.Networks));

			return new AdConfig(networkSpecificParameters, mediation);
		}

		/// <summary>
		/// Only AdContextKey.DefaultContext is filled, and it is present even when configs is null,
		/// with an empty weight map. Dictionary.Add throws ArgumentException when two networks
		/// share a name.
		/// </summary>
		private static Dictionary<AdContextKey, AdContextConfig> ParseContextConfig(IEnumerable<NetworkConfig> configs)
		{
			Dictionary<AdContextKey, AdContextConfig> contextConfigMap = new Dictionary<AdContextKey, AdContextConfig>();

			Dictionary<string, ProbabilityConfig> adNetworkWeights = new Dictionary<string, ProbabilityConfig>();

			foreach (NetworkConfig cfg in configs ?? Enumerable.Empty<NetworkConfig>())
			{
				ProbabilityConfig probabilityConfig = new ProbabilityConfig(cfg.IncentivizedInterstitialWeight,
					cfg.IncentivizedInterstitialBackfillPriority);
				
				adNetworkWeights.Add(cfg.Name, probabilityConfig);
			}

			AdContextConfig defaultContextConfig = new AdContextConfig(adNetworkWeights);
			contextConfigMap.Add(AdContextKey.DefaultContext, defaultContextConfig);

			return contextConfigMap;
		}

		private static Dictionary<string, Dictionary<string, string>> ParseNetworkSpecificParameters(
			ICollection<NetworkConfig> jsonNetworkConfigs)
		{
			// Unlike ParseContextConfig, this returns null rather than an empty map when there are
			// no networks, so AdConfig can receive null here.
			if(jsonNetworkConfigs == null || jsonNetworkConfigs.Count == 0)
			{
				return null;
			}

			// String values are kept as they are, and any other value is re-serialized to JSON
			// text. Duplicate network names make ToDictionary throw.
			return jsonNetworkConfigs.ToDictionary(n => n.Name, n => n.SpecificConfig.ToDictionary(x => x.Key,
	               x => (x.Value as string) ?? TPObjectSerializer.Instance.SerializeToJson(x.Value)));
		}

		[Serializable]
		class JsonConfigFile
		{
			[TPSerializeName("networks")]
			public List<NetworkConfig> Networks;
		}

		[Serializable]
		class NetworkConfig
		{
			[TPSerializeName("name")]
			public string Name;

			[TPSerializeName("networkParams")]
			public Dictionary<string, object> SpecificConfig;
			
			[TPSerializeName("incentivizedInterstitialWeight")]
			public int IncentivizedInterstitialWeight;

			/// <summary>
			/// The initializer is int.MaxValue, and backfill is ordered ascending with lower values
			/// first, so this value sorts after any smaller priority.
			/// </summary>
			[TPSerializeName("incentivizedInterstitialBackfillPriority")]
			public int IncentivizedInterstitialBackfillPriority = int.MaxValue;
		}
	}
}
