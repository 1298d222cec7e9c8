/*
 * Serializable settings that pair a credit type with a float value: one class keys the value by
 * type, the other by name.
 */
using System;

namespace FendaDex.Shop
{
	[Serializable]
	public class TPCheaterConfigMaxDelta
	{
		public TPCreditType type;
		public float value_;
	}

	[Serializable]
	public class TPCheaterConfigMaxDeltaPerSession
	{
		public TPCreditType name;
		public float value_;
	}
}
