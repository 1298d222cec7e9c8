// Stand-in for Fabric Crashlytics (plain): it logs what it is given.
using UnityEngine;

namespace Fabric.Crashlytics
{
    public class Crashlytics
    {
        /// <summary>
        /// Only logs here, unlike Crashlytics, which records a non-fatal report.
        /// </summary>
        public static void RecordCustomException(string name, string reason, string stackTraceString)
        {
            Debug.Log("[Crashlytics] custom exception " + name + ": " + reason + "\n" + stackTraceString);
        }
    }
}
