// Stand-in for SQLite4Unity3d's SQLiteConnection, handed on to sqlite-net-pcl's SQLite.SQLiteConnection (it makes sqlite-net honour the SQLite4Unity3d attributes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;

namespace SQLite4Unity3d
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1,
        ReadWrite = 2,
        Create = 4,
        NoMutex = 0x8000,
        FullMutex = 0x10000,
        SharedCache = 0x20000,
        PrivateCache = 0x40000
    }

    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        public SQLiteConnection(string databasePath, bool storeDateTimeAsTicks = false)
            : base(databasePath, storeDateTimeAsTicks)
        {
        }

        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = false)
            : base(databasePath, (SQLite.SQLiteOpenFlags)(int)openFlags, storeDateTimeAsTicks)
        {
        }

        public int CreateTable<T>()
        {
            Prepare(typeof(T));
            return base.CreateTable<T>() == CreateTableResult.Created ? 1 : 0;
        }

        public new TableQuery<T> Table<T>() where T : new()
        {
            Prepare(typeof(T));
            return base.Table<T>();
        }

        public new List<T> Query<T>(string query, params object[] args) where T : new()
        {
            Prepare(typeof(T));
            return base.Query<T>(query, args);
        }

        public new int Insert(object obj)
        {
            PrepareFor(obj);
            return base.Insert(obj);
        }

        public new int InsertAll(IEnumerable objects, bool runInTransaction = true)
        {
            var list = objects.Cast<object>().ToList();
            foreach (var obj in list)
            {
                PrepareFor(obj);
            }
            return base.InsertAll(list, runInTransaction);
        }

        public new int InsertOrReplace(object obj)
        {
            PrepareFor(obj);
            return base.InsertOrReplace(obj);
        }

        public new int Update(object obj)
        {
            PrepareFor(obj);
            return base.Update(obj);
        }

        public new int Delete(object objectToDelete)
        {
            PrepareFor(objectToDelete);
            return base.Delete(objectToDelete);
        }

        public new int Delete<T>(object primaryKey)
        {
            Prepare(typeof(T));
            return base.Delete<T>(primaryKey);
        }

        public new int DeleteAll<T>()
        {
            Prepare(typeof(T));
            return base.DeleteAll<T>();
        }

        void PrepareFor(object obj)
        {
            if (obj != null)
            {
                Prepare(obj.GetType());
            }
        }

        // sqlite-net finds [PrimaryKey], [AutoIncrement], [NotNull] and [Column] by exact attribute type, so a mapping of a
        // type that carries the SQLite4Unity3d ones is completed here once, before sqlite-net uses it (mappings are shared).
        static readonly object sync = new object();
        static readonly HashSet<TableMapping> prepared = new HashSet<TableMapping>();

        void Prepare(Type type)
        {
            var map = GetMapping(type);
            lock (sync)
            {
                if (prepared.Contains(map))
                {
                    return;
                }
                Complete(map);
                prepared.Add(map);
            }
        }

        static void Complete(TableMapping map)
        {
            foreach (var column in map.Columns)
            {
                var member = (MemberInfo)map.MappedType.GetProperty(column.PropertyName, BindingFlags.Public | BindingFlags.Instance)
                    ?? map.MappedType.GetField(column.PropertyName, BindingFlags.Public | BindingFlags.Instance);
                if (member == null)
                {
                    continue;
                }
                var name = member.GetCustomAttributes(typeof(ColumnAttribute), true).Cast<ColumnAttribute>().FirstOrDefault();
                if (name != null && !string.IsNullOrEmpty(name.Name))
                {
                    SetProperty(column, "Name", name.Name);
                }
                bool pk = member.IsDefined(typeof(PrimaryKeyAttribute), true);
                if (pk)
                {
                    SetProperty(column, "IsPK", true);
                }
                if (member.IsDefined(typeof(AutoIncrementAttribute), true))
                {
                    bool guid = column.ColumnType == typeof(Guid);
                    SetProperty(column, "IsAutoGuid", guid);
                    SetProperty(column, "IsAutoInc", !guid);
                }
                if (pk || member.IsDefined(typeof(NotNullAttribute), true))
                {
                    SetProperty(column, "IsNullable", false);
                }
            }
            TableMapping.Column key = null;
            TableMapping.Column autoKey = null;
            foreach (var column in map.Columns)
            {
                if (column.IsAutoInc && column.IsPK)
                {
                    autoKey = column;
                }
                if (column.IsPK)
                {
                    key = column;
                }
            }
            SetProperty(map, "PK", key);
            SetField(map, "_autoPk", autoKey);
            SetProperty(map, "HasAutoIncPK", autoKey != null);
            SetProperty(map, "GetByPrimaryKeySql", key != null
                ? string.Format("select * from \"{0}\" where \"{1}\" = ?", map.TableName, key.Name)
                : string.Format("select * from \"{0}\" limit 1", map.TableName));
            SetField(map, "_insertColumns", map.Columns.Where(c => !c.IsAutoInc).ToArray());
            SetField(map, "_insertOrReplaceColumns", map.Columns.ToArray());
        }

        static void SetProperty(object target, string property, object value)
        {
            SetField(target, "<" + property + ">k__BackingField", value);
        }

        static void SetField(object target, string field, object value)
        {
            var info = target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
            if (info == null)
            {
                // SQLite4Unity3d reads its own attributes itself, but this stub writes into
                // sqlite-net-pcl's private members by name. If the sqlite-net-pcl in use lacks one
                // of those members, any CreateTable, Table, Query, Insert, Update or Delete call
                // on a type that is not yet prepared throws here. The mapping is only marked
                // prepared after Complete succeeds, so every later call on that type throws again.
                throw new InvalidOperationException("SQLite4Unity3d stand-in: sqlite-net's " + target.GetType().Name + " has no field " + field + " (sqlite-net-pcl version changed?)");
            }
            info.SetValue(target, value);
        }
    }
}
