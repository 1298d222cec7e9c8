// Stand-in for the studio's DLC server (plain, in process): metadata and asset bundles of the packages in data/Server/DLC/<store>/<dlc>/, at the host data/Server/DLC/Server.json names; $GAME_DATA_DIR/DLCServer.json may set "reachable": false.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace FendaDex.Server
{
    internal static class DLCServer
    {
        const string MetadataPath = "/dlc/v1/dlcs/";
        const string BundlePath = "/dlc/v1/bundles/";

        static string Folder { get { return Path.Combine(Application.dataPath, "Server", "DLC"); } }

        static JObject Setting(string file)
        {
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        internal static void Register()
        {
            var host = (string)Setting(Path.Combine(Folder, "Server.json"))["host"];
            if (!string.IsNullOrEmpty(host)) WebServers.Register(host, request => Answer(request, host));
        }

        static bool Reachable()
        {
            var setting = Setting(Path.Combine(Folder, "Server.json"));
            setting.Merge(Setting(Path.Combine(Application.persistentDataPath, "DLCServer.json")));
            return setting["reachable"] == null || (bool)setting["reachable"];
        }

        static WebResponseData Answer(WebRequestData request, string host)
        {
            if (!Reachable()) return null;
            Debug.Log("[DLCServer] " + request.method + " " + request.path + request.query);
            if (request.method != "GET") return new WebResponseData(405, "");
            if (request.path.StartsWith(MetadataPath) && request.path.EndsWith("/download"))
            {
                var dlc = request.path.Substring(MetadataPath.Length, request.path.Length - MetadataPath.Length - "/download".Length);
                string store;
                request.QueryParameters().TryGetValue("store", out store);
                var bundle = Pack(store, dlc);
                if (bundle == null) return WebResponseData.Json(404, "{\"error\": \"no dlc " + dlc + "\"}");
                var metadata = new JObject
                {
                    ["dlc_name"] = dlc,
                    ["url"] = "https://" + host + BundlePath + store + "/" + dlc,
                    ["content_type"] = "assetbundle",
                    ["content_id"] = BitConverter.ToString(MD5.HashData(bundle)).Replace("-", "").ToLowerInvariant(),
                    ["dlc_size"] = bundle.Length,
                    ["raw_size"] = Directory.GetFiles(Path.Combine(Folder, store, dlc), "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length),
                    ["integrity"] = Convert.ToBase64String(SHA256.HashData(bundle)),
                    ["integrity_algorithm"] = "sha256"
                };
                return WebResponseData.Json(200, metadata.ToString(Newtonsoft.Json.Formatting.None));
            }
            if (request.path.StartsWith(BundlePath))
            {
                var parts = request.path.Substring(BundlePath.Length).Split('/');
                var bundle = parts.Length == 2 ? Pack(parts[0], parts[1]) : null;
                return bundle == null ? new WebResponseData(404, "") : new WebResponseData(200, bundle);
            }
            return new WebResponseData(404, "");
        }

        static byte[] Pack(string store, string dlc)
        {
            if (string.IsNullOrEmpty(store) || string.IsNullOrEmpty(dlc) || dlc.Contains("..") || store.Contains("..")) return null;
            var folder = Path.Combine(Folder, store, dlc);
            if (!Directory.Exists(folder)) return null;
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                {
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var entry = zip.CreateEntry(Path.GetRelativePath(folder, file).Replace('\\', '/'));
                        entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
                        using (var stream = entry.Open()) stream.Write(File.ReadAllBytes(file));
                    }
                }
                return memory.ToArray();
            }
        }
    }
}
