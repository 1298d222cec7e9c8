/*
 * Animator state pairing a narrative id with its Fungus action object.
 */
using System;

using UnityEngine;

using RSG;
using FendaDex;

namespace Match3 
{
	[Serializable]
	public class NarrativeState : StateMachineBehaviour
    {
		[HideInInspector] public int id = -1;
    	public GameObject fungusAction;
    }
}
