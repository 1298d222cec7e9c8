/*
 * Animator state carrying a mission id, its icon and its ordered steps.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using RSG;
using FendaDex;

namespace Match3 
{	
	[Serializable]
	public class MissionState : StateMachineBehaviour
    {
		[HideInInspector] public int id = -1;
    	public Sprite icon;
		public List<MissionStep> steps;
    }
}
