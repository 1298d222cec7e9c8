/*
 * Describes a finished cloud restore as a four-parameter event: the save id, whether it was auto
 * or manual, which save was kept, and whether a user or the game chose it.
 */
namespace FendaDex.CloudSave
{
    using System;

    internal class TPCloudSaveRestoreSuccessAnalytics : TPAnalyticsEvent
    {
        public TPCloudSaveRestoreSuccessAnalytics(string cloudSaveID, bool autoTrigger, CloudSaveConflictSolution saveChosen, bool solvedByUser)
            : base(4)
        {
            AddParameter("cloud_save_id", cloudSaveID);
            // true gives "auto" and false gives "manual".
            AddParameter("trigger", autoTrigger ? "auto" : "manual");
            AddParameter("save_chosen", SaveChosenToString(saveChosen));
            AddParameter("solution_source", solvedByUser ? "user" : "game");
        }

        protected override string EventName
        {
            get { return "tp_cloud_restore"; }
        }

        /// <summary>
        /// Maps Cancel to "canceled", Local to "local" and Remote to "cloud"; any other value
        /// throws ArgumentOutOfRangeException out of the constructor.
        /// </summary>
        private static string SaveChosenToString(CloudSaveConflictSolution solution)
        {
            switch (solution)
            {
                case CloudSaveConflictSolution.Cancel:
                    return "canceled";
                case CloudSaveConflictSolution.Local:
                    return "local";
                case CloudSaveConflictSolution.Remote:
                    return "cloud";
                default:
                    throw new ArgumentOutOfRangeException("solution", solution, null);
            }
        }
    }
}
