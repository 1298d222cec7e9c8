using System;
using UnityEngine;

namespace ModularBundle {

    [CreateAssetMenu]
    public class BundleItemConfig : ScriptableObject {

        public string type;
		public Sprite icon;
		/// <summary>
		/// The method to get the functionality of the item.
		/// Action defines a method, <int> corresponds to the amount of the item.
		/// </summary>
		public Action<int> method;
    }
}
