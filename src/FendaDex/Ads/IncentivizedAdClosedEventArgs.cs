/*
 * Event data for a closed incentivized ad: the ad context and whether the user should be rewarded.
 */
using System;
using FendaDex.Ads.Networks.Wrappers;

namespace FendaDex.Ads
{
	public class IncentivizedAdClosedEventArgs : EventArgs
	{
		public IncentivizedAdClosedEventArgs(AdContextKey context, bool success)
		{
			Context = context;
			// The success flag from the closing network becomes GiveReward.
			GiveReward = success;
		}

		public AdContextKey Context { get; private set; }

		public bool GiveReward { get; private set; }
	}
}
