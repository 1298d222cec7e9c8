using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataDir;

        protected GameTest()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "valroren-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            Engine.Reset();
            ForgetSingletons();
        }

        static void ForgetSingletons()
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var type in typeof(FendaDex.TPApp).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition) continue;
                foreach (var field in type.GetFields(flags))
                {
                    if (field.IsLiteral || field.IsInitOnly || field.FieldType != type) continue;
                    field.SetValue(null, null);
                }
            }
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
