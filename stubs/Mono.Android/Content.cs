// Stand-in for Android.Content and Android.Content.Res (Xamarin.Android): contexts, intents, service
// start and bind, and the app's resources. Each service class runs as one object in this process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearTop = 0x04000000, SingleTop = 0x20000000 }

    [Flags]
    public enum Bind { AutoCreate = 1 }

    public sealed class ComponentName
    {
        internal ComponentName(Type type) { Type = type; }
        internal Type Type { get; }
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type) { Component = new ComponentName(type); }
        public ComponentName Component { get; }
        public ActivityFlags Flags { get; private set; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public class Context
    {
        public const string ConnectivityService = "connectivity", NotificationService = "notification", WifiService = "wifi";

        static readonly Dictionary<string, object> systemServices = new Dictionary<string, object>
        {
            [ConnectivityService] = new Android.Net.ConnectivityManager(),
            [NotificationService] = new Android.App.NotificationManager(),
            [WifiService] = new Android.Net.Wifi.WifiManager(),
        };
        static readonly Dictionary<Type, App.Service> services = new Dictionary<Type, App.Service>();
        static readonly HashSet<IServiceConnection> connections = new HashSet<IServiceConnection>();
        static int lastStartId;

        public Resources Resources => new Resources(GetType().Assembly);

        /// <summary>
        /// A name that is not in the table throws KeyNotFoundException here, whereas Android
        /// returns null.
        /// </summary>
        public object GetSystemService(string name) => systemServices[name];

        static App.Service Running(Intent intent)
        {
            if (!services.TryGetValue(intent.Component.Type, out var service))
                services[intent.Component.Type] = service = (App.Service)Activator.CreateInstance(intent.Component.Type);
            return service;
        }

        public ComponentName StartService(Intent service)
        {
            // OnStartCommand runs synchronously on the caller's thread, whereas Android delivers
            // it later on the main thread.
            Running(service).OnStartCommand(service, 0, ++lastStartId);
            return service.Component;
        }

        public bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            var binder = Running(service).OnBind(service);
            connections.Add(conn);
            // The connection is told before BindService returns, whereas Android calls
            // OnServiceConnected later, from the main thread.
            conn.OnServiceConnected(service.Component, binder);
            return true;
        }

        public void UnbindService(IServiceConnection conn)
        {
            if (!connections.Remove(conn))
                throw new ArgumentException("Service not registered: " + conn);
        }
    }
}

namespace Android.Content.Res
{
    // Looks resource ids up in the app's generated Resource class; layouts are the files that the
    // build copies beside the app, under Resources/layout.
    public class Resources
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Type resource;

        internal Resources(Assembly app) { resource = app.GetTypes().Single(t => t.Name == "Resource" && !t.IsNested); }

        /// <summary>
        /// defPackage is ignored, and a name that is not found throws, whereas Android returns 0.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            (int)resource.GetNestedTypes().Single(t => t.Name.Equals(defType, StringComparison.OrdinalIgnoreCase)).GetField(name).GetValue(null);

        internal IEnumerable<Android.Views.View> Inflate(int layoutResID, Context context)
        {
            var name = resource.GetNestedType("Layout").GetFields().Single(f => (int)f.GetValue(null) == layoutResID).Name;
            foreach (var element in XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml")).DescendantsAndSelf())
            {
                var id = (string)element.Attribute(android + "id");
                if (id == null)
                    continue;
                var view = (Android.Views.View)Activator.CreateInstance(typeof(Resources).Assembly.GetType("Android.Widget." + element.Name.LocalName), context);
                view.Id = GetIdentifier(id.Substring(id.IndexOf('/') + 1), "id", null);
                if (view is Android.Widget.TextView textView)
                    textView.Text = (string)element.Attribute(android + "text") ?? "";
                yield return view;
            }
        }
    }
}
