using System;
using System.Collections.Generic;

using UnityEngine;
using AutoCore;

using Match3;
using FendaDex;

namespace Valroren.CityBuilding
{
    /// <summary>
    /// Reads the mission progress saved in the player status.
    /// </summary>
    public class MissionPersistence : IMissionPersistence
    {
        /// <summary>
        /// Retrieves all mission IDs that have been completed previously.
        /// </summary>
        /// <returns></returns>
        public List<int> GetCompletedMissions()
        {
            // Stored as comma-separated ids, e.g. "3,7,12" gives [3, 7, 12]. Each entry must be a
            // plain integer, because int.Parse throws on anything else, including an empty entry.
            string missionIdsString = PlayerStatus.GetCompletedMissions();
            if (string.IsNullOrEmpty(missionIdsString))
            {
                return new List<int>();
            }

            string[] missionIdsSplit = missionIdsString.Split(new char[] { ',' });
            List<int> missionIds = new List<int>(missionIdsSplit.Length);
            if (missionIdsSplit.Length > 0)
            {
                foreach (string missionIdSplit in missionIdsSplit)
                {
                    int missionId = int.Parse(missionIdSplit);
                    missionIds.Add(missionId);
                }
            }

            return missionIds;
        }

        /// <summary>
        /// Retrieves missions that the user is working on.
        /// </summary>
        /// <returns></returns>
        public List<MissionStatus> GetActiveMissions()
        {
            // Stored as comma-separated "id=completed/total" entries, e.g. "12=2/5,14=0/3". A
            // malformed entry is logged and skipped instead of failing the whole list.
            string savedMissionsString = PlayerStatus.GetActiveMissions();

            if (string.IsNullOrEmpty(savedMissionsString))
            {
                return new List<MissionStatus>();
            }

            //parse saved strings into structured data.
            string[] singleMissionInfo = savedMissionsString.Split(new char[] { ',' });
            List<MissionStatus> savedState = new List<MissionStatus>(singleMissionInfo.Length);

            if (singleMissionInfo.Length == 0)
            {
                FenleLix.LogError("MissionPersistence: No current active missions!");
                return savedState;
            }

            //Step 2: Parse ALL the missions information string.
            foreach (string missionInfo in singleMissionInfo)
            {
                MissionStatus status;
                if (!TryParseMissionStatus(missionInfo, out status))
                {
                    continue;
                }

                savedState.Add(status);
            }

            return savedState;
        }

        //Try to parse a missions info string into the status of the mission
        private static bool TryParseMissionStatus(string missionInfoString, out MissionStatus status)
        {
            // 1. Split the mission information string into its ID and its mission progress data
            string[] missionInfo = missionInfoString.Split(new char[] { '=' });
            //1a. Skip if is not properly formatted
            status = new MissionStatus();
            // Needs an "=". "12" alone is rejected, and in "12=2/5=x" pieces after the second are
            // ignored.
            if (missionInfo.Length <= 1)
            {
                FenleLix.LogError(string.Format("MissionPersistence: Mission info not properly formmated! {0}", missionInfoString));

                return false;
            }
            // A non-numeric id throws instead of returning false.
            status.id = int.Parse(missionInfo[0]);

            // 2. Load the saved progress data.
            string[] missionStepInfo = missionInfo[1].Split(new char[] { '/' });

            //*one progress bar entry
            if (missionStepInfo.Length < 2)
            {
                FenleLix.LogError(string.Format("MissionPersistence: Mission info not properly formmated! {0}", missionInfoString));
                return false;
            }

            // E.g. "2/5" gives completedSteps 2 and totalSteps 5. Pieces after the second "/" are
            // ignored, and non-numeric values throw.
            status.completedSteps = int.Parse(missionStepInfo[0]);
            status.totalSteps = int.Parse(missionStepInfo[1]);

            return true;
        }
    }
}
