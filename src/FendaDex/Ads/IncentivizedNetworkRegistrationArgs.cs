/*
 * Event data listing incentivized ad network wrappers. The constructor and Networks are internal,
 * so only this assembly can create it or read the list.
 */
using System;
using System.Collections.Generic;
using FendaDex.Ads.Networks.Wrappers;

namespace FendaDex.Ads
{
	public class IncentivizedNetworkRegistrationArgs : EventArgs
	{
		internal IncentivizedNetworkRegistrationArgs(IEnumerable<IIncentivizedAdNetworkWrapper> networks)
		{
			Networks = networks;
		}

		internal IEnumerable<IIncentivizedAdNetworkWrapper> Networks { get; private set; }
	}
}
