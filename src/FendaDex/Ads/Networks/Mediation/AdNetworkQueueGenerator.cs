using System;
using System.Collections.Generic;
using System.Linq;
using FendaDex.Ads.Config;
using FendaDex.GarroNor;

namespace FendaDex.Ads.Networks.Mediation
{
	/// <summary>
	/// Class generates a order of ad networks from which ad will be requested by <see cref="AdMediationController"/>
	/// </summary>
	/// <remarks>
	/// 	<para>
	/// 		Algorithm for generating an order of ad networks which will be used to serve ad is as follows:
	/// 		<list type="number">
	/// 			<item>One ad network is randomly selected (called "lottery ad network") based on the probability corresponding to the weight of each network.</item>
	/// 			<item>A list of backfill ad networks is prepared (those which have any backfill value inside their <see cref="FendaDex.Ads.Config.ProbabilityConfig"/>).</item>
	/// 			<item>An ad network queue is prepared, which holds:
	/// 				<list type="bullet">
	/// 					<item>The lottery ad network in the first place.</item>
	/// 					<item>Backfill ad networks by priority, as follows:
	/// 						<list type="bullet">
	/// 							<item>If lottery ad network is also a backfill ad network, it's priority is preserved. That means that is will appear in the list traditionally, in a place, it was assigned.</item>
	/// 							<item>Backfill ad networks, that are not lottery ad networks are placed after the lottery ad network in an order ascending from lower priority value (the lower the value, the higher the priority).</item>
	/// 						</list>
	/// 					</item>
	/// 				</list>
	/// 			</item>
	/// 		</list>
	/// 	</para>
	/// </remarks>
	internal class AdNetworkQueueGenerator : IQueueGenerator
	{
		private const string ERROR_INVALID_NETWORK_PATTERN =
			"Invalid network config. The network {0} must have either positive weight (is was {1}) or positive backfill (it was {2}).";

		private List<string> backfill;
		private WeightedRandom<string> networkWeightedRandom;

		/// <summary>
		/// Init must run before GetOrder. Validate throws for a null map or for a network with
		/// neither a positive weight nor a positive backfill.
		/// </summary>
		public void Init(IDictionary<string, ProbabilityConfig> configsByAdNetwork)
		{
			Validate(configsByAdNetwork);

			var weights = configsByAdNetwork.ToDictionary(pair => pair.Key, pair => pair.Value.Weight);
			networkWeightedRandom = new WeightedRandom<string>(weights);

			backfill = GenerateBackfillList(configsByAdNetwork);
		}

		public List<string> GetOrder()
		{
			// If the lottery yields null or empty, the order holds only backfill networks.
			string selectedAdNetwork = LotteryAdNetwork();

			var order = new List<string>();
			if(!string.IsNullOrEmpty(selectedAdNetwork))
			{
				order.Add(selectedAdNetwork);
			}

			// The lottery network is always first and is removed from the backfill list, so it
			// appears once. With weights A:3 and B:1 and backfill B=1 and C=2, picking B gives [B,
			// C] and picking A gives [A, B, C].
			var remainingNetworkIds = backfill.Where(adNetworkId => !adNetworkId.EqualsOrdinal(selectedAdNetwork));

			order.AddRange(remainingNetworkIds);

			return order;
		}

		private static void Validate(IDictionary<string, ProbabilityConfig> weightsByAdNetwork)
		{
			weightsByAdNetwork.ThrowIfNull("weightsByAdNetwork");
			foreach (var pair in weightsByAdNetwork)
			{
				string network = pair.Key;
				ProbabilityConfig probabilityConfig = pair.Value;

				// A network with zero weight is still valid when it has a positive backfill, and
				// it then appears only as backfill.
				if(probabilityConfig.Weight > 0 || probabilityConfig.Backfill > 0)
				{
					continue;
				}

				string errorMessage = ERROR_INVALID_NETWORK_PATTERN.FormatInvariant(network, probabilityConfig.Weight, probabilityConfig.Backfill);
				throw new ArgumentException(errorMessage, "weightsByAdNetwork");
			}
		}

		private string LotteryAdNetwork()
		{
			return networkWeightedRandom.GetItem(-1);
		}

		private static List<string> GenerateBackfillList(IDictionary<string, ProbabilityConfig> probabilityConfigs)
		{
			// A lower backfill value comes earlier. OrderBy is stable, so ties keep the
			// dictionary's enumeration order.
			var backfills = probabilityConfigs.Where(backfillWeight => backfillWeight.Value.Backfill > 0)
				.OrderBy(backfillWeight => backfillWeight.Value.Backfill)
				.Select(pair => pair.Key)
				.ToList();

			return backfills;
		}
	}
}
