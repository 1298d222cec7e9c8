/*
 * Base for components backed by a SQLite file in Unity's persistent data folder. Awake opens or
 * creates the file named by DatabaseName, logs its path and then calls CreateDB, so subclasses can
 * already use the connection there. OnDestroy closes it.
 */
using System.IO;
using SQLite4Unity3d;
using UnityEngine;

namespace FendaDex.Persistence
{
    public abstract class TPDatabase : MonoBehaviour
    {
        private const string OPEN_LOG = "[TPDatabase] Opened {0}";

        protected SQLiteConnection connection;

        protected abstract string DatabaseName { get; }

        protected abstract void CreateDB();

        protected virtual void Awake()
        {
            // An existing connection is kept, so a repeated Awake doesn't open a second one.
            if (connection != null)
            {
                return;
            }

            string path = Path.Combine(Application.persistentDataPath, DatabaseName);
            connection = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
            FenleLix.Log(string.Format(OPEN_LOG, path));
            CreateDB();
        }

        protected virtual void OnDestroy()
        {
            if (connection != null)
            {
                connection.Close();
                connection = null;
            }
        }
    }
}
