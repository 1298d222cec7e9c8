/*
 * One mission step: its Fungus action object, a cost (default 1) and a description.
 */
using System;

using UnityEngine;

using RSG;
using FendaDex;

namespace Match3 
{
	[Serializable]
	public class MissionStep
	{
		public GameObject fungusAction;
		public int cost = 1;
		public string description = "default description";
	}
}
