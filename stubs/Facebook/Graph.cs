// Stand-in for the Facebook Graph data of the local test user (sign-in: plain): its friends and the requests sent to it come from data/Server/Facebook.json; the requests it deletes are kept per $GAME_DATA_DIR in Facebook/deleted_requests.json.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// Re-reads the server file on each call. PendingRequests hides the deleted ids, and Sync
    /// reloads that list only when persistentDataPath changes or the Engine.OnReset handler clears
    /// the cached path. DeleteRequest refuses an id that is not pending.
    /// </summary>
    internal static class FacebookGraphData
    {
        static string dataPath;
        static List<string> deleted;

        static FacebookGraphData()
        {
            Engine.OnReset += () => dataPath = null;
        }

        static string ServerFile
        {
            get { return Path.Combine(Application.dataPath, "Server", "Facebook.json"); }
        }

        static string DeletedFile
        {
            get { return Path.Combine(Application.persistentDataPath, "Facebook", "deleted_requests.json"); }
        }

        internal static List<JObject> Friends()
        {
            return Section("friends");
        }

        internal static JObject Friend(string id)
        {
            return Friends().FirstOrDefault(f => (string)f["id"] == id);
        }

        internal static List<JObject> PendingRequests()
        {
            Sync();
            return Section("requests").Where(r => !deleted.Contains((string)r["id"])).ToList();
        }

        internal static bool DeleteRequest(string id)
        {
            if (!PendingRequests().Any(r => (string)r["id"] == id))
            {
                return false;
            }
            deleted.Add(id);
            Directory.CreateDirectory(Path.GetDirectoryName(DeletedFile));
            File.WriteAllText(DeletedFile, new JArray(deleted).ToString());
            return true;
        }

        static List<JObject> Section(string name)
        {
            if (!File.Exists(ServerFile))
            {
                return new List<JObject>();
            }
            var section = JObject.Parse(File.ReadAllText(ServerFile))[name] as JArray;
            return section == null ? new List<JObject>() : section.OfType<JObject>().ToList();
        }

        static void Sync()
        {
            var path = Application.persistentDataPath;
            if (path == dataPath)
            {
                return;
            }
            dataPath = path;
            deleted = File.Exists(DeletedFile)
                ? JArray.Parse(File.ReadAllText(DeletedFile)).Select(t => (string)t).ToList()
                : new List<string>();
        }
    }
}
