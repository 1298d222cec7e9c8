/*
 * Holds a serializable bundle offer with a priority, a duration and trigger conditions, and
 * decides whether it may be shown by checking those conditions through
 * ModularBundleTriggers.ValidateTrigger. IsAvailable gives the answer. DebugOffer repeats the same
 * check while logging each trigger's result. The IComparable implementation lets offers be sorted
 * by priority.
 */
using System.Collections.Generic;

[System.Serializable]
public class BundleOffer: System.IComparable
{
    public int priority;
    public float duration;
    public ModularBundle.ModularBundleConfig bundle;
    
    /// <summary>
    /// Each dictionary is one condition made of alternative key/value triggers, and every condition
    /// in the array must hold.
    /// </summary>
    public Dictionary<string, string>[] triggers;

    //Method checks the trigger supplied from the bundle config against the trigger for the checkpoint
    //If they match, the bundle will be shown.
    public bool IsAvailable()
    {
        // A condition passes as soon as one of its triggers validates, so it is OR within a
        // dictionary and AND across the array. An empty dictionary never passes and makes the
        // offer unavailable, while an empty array returns true.
        foreach (var conditions in triggers)
        {
            bool conditionSatisfied = false;
            foreach (var keyValue in conditions)
            {

                // The pair is copied to locals because KeyValuePair properties cannot be passed by
                // ref.
                string key = keyValue.Key;
                string value = keyValue.Value;

                conditionSatisfied = ModularBundle.ModularBundleTriggers.ValidateTrigger(ref key, ref value);
                
                if(conditionSatisfied)
                {
                    break;
                }
            }
            if(!conditionSatisfied)
            {//if one of the conditions isn't met, the bundle won't show
                return false;
            }
        }
        return true;
    }

    public List<string> DebugOffer()
    {
        List<string> debugLogs = new List<string>();
        debugLogs.Add("Logs for bundle...");

        int conditionIndex = 0;
        bool validBundle = true;
        foreach (var conditions in triggers)
        {
            debugLogs.Add(string.Format("Checking condition {0}", conditionIndex));

            bool conditionSatisfied = false;
            int triggerIndex = 0;
            // This is kept apart from conditionSatisfied, which later triggers overwrite. With
            // triggers [fail, OK, fail], conditionSatisfied ends false but satisfied is true,
            // matching what IsAvailable decides.
            bool satisfied = false; //at least one of the conditions is satisfied

            //checks if key/value is true
            foreach (var keyValue in conditions)
            {
                string key = keyValue.Key;
                string value = keyValue.Value;

                string validTrigger = string.Format("Checking trigger {0}...{1} {2}", triggerIndex, key, value);

                conditionSatisfied = ModularBundle.ModularBundleTriggers.ValidateTrigger(ref key, ref value);
                if (conditionSatisfied)
                {
                    validTrigger += " - OK!";
                    satisfied = true;
                }
                else
                {
                    validTrigger += " - NOT SATISFIED";
                }
                debugLogs.Add(validTrigger);

                triggerIndex++;
            }

            if (!satisfied)
            {
                validBundle = false;
                debugLogs.Add(string.Format("Condition {0} not satisfied", conditionIndex));
            }

            conditionIndex++;
        }

        if (!validBundle)
        {
            debugLogs.Add("Bundle not valid to show");
        }

        return debugLogs;
    }

    /// <summary>
    /// Offers sort by ascending priority, and a null or non-BundleOffer argument sorts before this
    /// offer.
    /// </summary>
    int System.IComparable.CompareTo(object obj)
    {
        BundleOffer iobj = obj as BundleOffer;

        if (iobj == null)
        {
            return 1;
        }
        else
        {
            return priority.CompareTo(iobj.priority);
        }
    }
}
