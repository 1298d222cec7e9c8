/*
 * Rewrites saved mission ids in PlayerPrefs by looking each id up in a map from old to new id.
 * Apply100101Fixture builds its map with InitializeDictionary, and Apply110111Fixture builds one
 * inline. Each then runs the active-mission correction before the completed-mission one. Both
 * corrections read a comma-separated string from PlayerStatus, replace every id that is a key in
 * the map, leave other ids as they are, and write the rebuilt string back under its prefs key.
 */
using System.Collections.Generic;
using UnityEngine;
using Match3;
using FendaDex;

public class TreeFix {

    /// <summary>
    /// Builds a new map for ids 19 through 45, each mapped to itself plus 54, so 33 becomes 87 and
    /// 45 becomes 99. The results (73 to 99) are not keys, so applying the map a second time
    /// changes nothing.
    /// </summary>
    public static void InitializeDictionary(out Dictionary<int, int> treeFixture)
    {
        treeFixture = new Dictionary<int, int>();
        treeFixture[33] = 87;
        treeFixture[34] = 88;

        treeFixture[19] = 73;
        treeFixture[20] = 74;
        treeFixture[21] = 75;
        treeFixture[22] = 76;
        treeFixture[23] = 77;
        treeFixture[24] = 78;
        treeFixture[25] = 79;
        treeFixture[26] = 80;
        treeFixture[27] = 81;
        treeFixture[28] = 82;
        treeFixture[29] = 83;
        treeFixture[30] = 84;
        treeFixture[31] = 85;
        treeFixture[32] = 86;

        treeFixture[44] = 98;
        treeFixture[45] = 99;

        treeFixture[35] = 89;
        treeFixture[36] = 90;
        treeFixture[37] = 91;
        treeFixture[38] = 92;
        treeFixture[39] = 93;
        treeFixture[40] = 94;
        treeFixture[41] = 95;
        treeFixture[42] = 96;
        treeFixture[43] = 97;
    }

    /// <summary>
    /// Completed missions are a bare list of ids, so "20,50,44" is saved as "74,50,98". Each entry
    /// must parse as an integer.
    /// </summary>
    private static void CorrectCompletedMissions(Dictionary<int, int> treeFixture)
    {
        string completedMissions = PlayerStatus.GetCompletedMissions();
        string[] splitableMissions = completedMissions.Split(',');
        FendaDex.Utils.DebugLog("----->>>>", completedMissions);
        // Nothing is rewritten unless there are at least two entries, so an empty string or a
        // single id keeps its stored value.
        if (splitableMissions != null && splitableMissions.Length > 1)
        {
            string newString = string.Empty;
            for (int i = 0; i < splitableMissions.Length; i++)
            {
                int idx = int.Parse(splitableMissions[i]);
                if (treeFixture.ContainsKey(idx))
                {
                    idx = treeFixture[idx];
                }
                newString += idx;
                // The comma goes between entries only, so the rebuilt string has no trailing
                // separator.
                if (i != splitableMissions.Length - 1)
                {
                    newString += ",";
                }
            }
            FendaDex.Utils.DebugLog("----->>>>", newString);
            PlayerPrefs.SetString("completedMissions", newString);
        }
    }

    /// <summary>
    /// Active missions are "id=value" pairs, and only the id part is remapped, so "21=3,7=0"
    /// becomes "75=3,7=0". An empty stored string splits into one empty entry, whose parse fails,
    /// so an empty string is written back.
    /// </summary>
    private static void CorrectActiveMissions(Dictionary<int, int> treeFixture)
    {
        string activeMissions = PlayerStatus.GetActiveMissions();
        string[] splitableMissions = activeMissions.Split(',');
        FendaDex.Utils.DebugLog("----->>>>", activeMissions);
        if (splitableMissions != null && splitableMissions.Length > 0)
        {
            string[] innerSplitable;
            string newString = string.Empty;
            for (int i = 0; i < splitableMissions.Length; i++)
            {
                innerSplitable = splitableMissions[i].Split('=');
                int idx = 0;
                
                // A parse failure or an entry without '=' lands in the catch, which ends the loop;
                // only the pairs built before that entry are saved.
                try
                {
                    idx = int.Parse(innerSplitable[0]);
                    if (treeFixture.ContainsKey(idx))
                    {
                        idx = treeFixture[idx];
                    }
                    newString += idx + "=" + innerSplitable[1];
                    if (i != splitableMissions.Length - 1)
                    {
                        newString += ",";
                    }
                }
                catch
                {
                    FenleLix.Log("[TPFixture:] Treefix: No active missions. First time game opnened");
                    break;
                }
            }
            
            FendaDex.Utils.DebugLog("----->>>>", newString);
            PlayerPrefs.SetString("activeMissions", newString);
        }
    }

    /// <summary>
    /// The active list and the completed list live under separate keys, so the two corrections do
    /// not depend on each other.
    /// </summary>
    public static void Apply100101Fixture()
    {
        Dictionary<int, int> treeFixture;
        InitializeDictionary(out treeFixture);
        CorrectActiveMissions(treeFixture);
        CorrectCompletedMissions(treeFixture);
    }

    
     /// <summary>
     /// Maps ids 250 through 267 to themselves plus 19, so 260 becomes 279. The results 269 to 286
     /// are not keys, so a repeat run leaves the ids unchanged.
     /// </summary>
     public static void Apply110111Fixture()
    {
        Dictionary<int, int> treeFixture = new Dictionary<int, int>();
        
        treeFixture[250] = 269;
        treeFixture[251] = 270;
        treeFixture[252] = 271;
        treeFixture[253] = 272;
        treeFixture[254] = 273;
        treeFixture[255] = 274;
        treeFixture[256] = 275;
        treeFixture[257] = 276;
        treeFixture[258] = 277;
        treeFixture[259] = 278;
        treeFixture[260] = 279;
        treeFixture[261] = 280;
        treeFixture[262] = 281;
        treeFixture[263] = 282;
        treeFixture[264] = 283;
        treeFixture[265] = 284;
        treeFixture[266] = 285;
        treeFixture[267] = 286;
     
        CorrectActiveMissions(treeFixture);
        CorrectCompletedMissions(treeFixture);
    }
}
