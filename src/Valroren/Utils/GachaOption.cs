/*
 * Serializable option name with an integer draw weight.
 */
using UnityEngine;

namespace Valroren.Utils
{
    [System.Serializable]
    public class GachaOption
    {
        public string option;
        public int weight;
    }
}
