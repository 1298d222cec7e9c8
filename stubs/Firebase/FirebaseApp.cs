// Stand-in for Firebase's app core (plain): FirebaseApp, AppOptions and FirebaseException; apps are kept by name, nothing leaves the process.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase
{
    /// <summary>
    /// Only AppId and ApiKey are kept in this stub, whereas Firebase's AppOptions carries further
    /// settings such as ProjectId.
    /// </summary>
    public sealed class AppOptions
    {
        public string AppId { get; set; }
        public string ApiKey { get; set; }
    }

    public sealed class FirebaseApp
    {
        const string DefaultName = "__FIRAPP_DEFAULT";
        static readonly Dictionary<string, FirebaseApp> apps = new Dictionary<string, FirebaseApp>();

        FirebaseApp(string name, AppOptions options)
        {
            Name = name;
            Options = options ?? new AppOptions();
        }

        public string Name { get; private set; }

        public AppOptions Options { get; private set; }

        public static FirebaseApp DefaultInstance
        {
            get
            {
                lock (apps)
                {
                    FirebaseApp app;
                    if (!apps.TryGetValue(DefaultName, out app))
                    {
                        app = new FirebaseApp(DefaultName, new AppOptions());
                        apps[DefaultName] = app;
                    }
                    return app;
                }
            }
        }

        public static FirebaseApp Create(AppOptions options, string name)
        {
            lock (apps)
            {
                FirebaseApp app;
                if (apps.TryGetValue(name, out app))
                {
                    app.Options = options ?? new AppOptions();
                }
                else
                {
                    app = new FirebaseApp(name, options);
                    apps[name] = app;
                }
                Debug.Log("[Firebase] app '" + name + "' created (AppId " + app.Options.AppId + ")");
                return app;
            }
        }
    }

    public class FirebaseException : Exception
    {
        public FirebaseException()
        {
        }

        public FirebaseException(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public FirebaseException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
