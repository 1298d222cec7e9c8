/*
 * Builds a path inside Unity's persistent data folder and rejects a null or empty file name.
 */
using System.IO;
using UnityEngine;

namespace FendaDex.Persistence
{
    public static class TPFile
    {
        public static string GetPersistentFilePath(string fileName)
        {
            fileName.ThrowIfNullOrEmpty("fileName");
            return Path.Combine(Application.persistentDataPath, fileName);
        }
    }
}
