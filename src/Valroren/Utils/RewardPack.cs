/*
 * Serializable reward pack with an id and a list of items. GetItensDictionary merges the items by
 * type, summing their amounts into a new dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valroren.Utils
{
    [System.Serializable]
    public class RewardPack
    {
        public string rewardPackId;
        public List<RewardItem> itens;

        public Dictionary<RewardType, RewardItem> GetItensDictionary() {
            Dictionary<RewardType, RewardItem> dict = new Dictionary<RewardType, RewardItem>();

            foreach(RewardItem item in itens) {
                if (!dict.ContainsKey(item.type)) {
                    // Copies the first item of each type, so the summing below never changes the
                    // items in the list.
                    RewardItem cloneItem = new RewardItem();
                    cloneItem.type = item.type;
                    cloneItem.amount = item.amount;
                    dict.Add(cloneItem.type, cloneItem);
                }
                else {
                    // Later items of the same type add to the copy: Coins 5 and Coins 3 give one
                    // Coins 8.
                    dict[item.type].amount += item.amount;
                }
            }

            return dict;
        }
    }
}
