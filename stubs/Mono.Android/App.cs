// Stand-in for Android.App (Xamarin.Android): attributes, services, activities and notifications.
// Only what the app calls; the host's work is done plainly in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Service.Notification;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
    }

    public enum StartCommandResult { Sticky = 1 }

    public enum StartCommandFlags { }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
    }

    public class Activity : Context
    {
        readonly Dictionary<int, Android.Views.View> views = new Dictionary<int, Android.Views.View>();

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnDestroy() { }

        // Inflates the layout file that the id names: one widget per element with an android:id.
        public void SetContentView(int layoutResID)
        {
            views.Clear();
            foreach (var view in Resources.Inflate(layoutResID, this))
                views[view.Id] = view;
        }

        public T FindViewById<T>(int id) where T : Android.Views.View => views.TryGetValue(id, out var view) ? (T)view : null;
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    // Starts an activity as the system does.
    public class Instrumentation
    {
        public virtual void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);
        public virtual void CallActivityOnDestroy(Activity activity) => activity.OnDestroy();
    }

    [Flags]
    public enum PendingIntentFlags { CancelCurrent = 0x10000000 }

    public sealed class PendingIntent
    {
        /// <summary>
        /// Ignores every argument and launches nothing, unlike Android, where a tap on the
        /// notification would start the intent's activity.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }

    [Flags]
    public enum NotificationFlags { AutoCancel = 16 }

    public class Notification
    {
        public const string ExtraTitle = "android.title", ExtraText = "android.text";
        public NotificationFlags Flags;
        public PendingIntent ContentIntent;
        public Android.Net.Uri Sound;
        public int Icon, LedARGB, LedOnMS, LedOffMS;
        public Bundle Extras = new Bundle();

        public class Builder
        {
            readonly Notification notification = new Notification();
            public Builder(Context context) { }
            Builder Set(Action set) { set(); return this; }
            /// <summary>
            /// Sets the whole Flags value, so false clears every flag, whereas Android's builder
            /// clears only the auto-cancel bit.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => Set(() => notification.Flags = autoCancel ? NotificationFlags.AutoCancel : 0);
            public Builder SetContentIntent(PendingIntent intent) => Set(() => notification.ContentIntent = intent);
            public Builder SetSound(Android.Net.Uri sound) => Set(() => notification.Sound = sound);
            public Builder SetContentTitle(string title) => Set(() => notification.Extras.PutString(ExtraTitle, title));
            public Builder SetContentText(string text) => Set(() => notification.Extras.PutString(ExtraText, text));
            public Builder SetSmallIcon(int icon) => Set(() => notification.Icon = icon);
            public Builder SetLights(int argb, int onMs, int offMs) => Set(() => (notification.LedARGB, notification.LedOnMS, notification.LedOffMS) = (argb, onMs, offMs));
            public Notification Build() => notification;
        }
    }

    // The status bar: keeps the posted notifications by id and prints each one as it is posted.
    public class NotificationManager
    {
        readonly Dictionary<int, Notification> posted = new Dictionary<int, Notification>();

        /// <summary>
        /// Nothing plays a sound, lights an LED or shows a bar here: the notification is only kept
        /// and printed.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (posted)
                posted[id] = notification;
            Console.WriteLine($"notification {id}: {notification.Extras.GetString(Notification.ExtraTitle)}: {notification.Extras.GetString(Notification.ExtraText)}"
                + $" (sound: {(notification.Sound != null ? "yes" : "no")}, lights: {(notification.LedOnMS > 0 ? "yes" : "no")})");
        }

        public StatusBarNotification[] GetActiveNotifications()
        {
            lock (posted)
                return posted.Values.Select(n => new StatusBarNotification(n)).ToArray();
        }
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification
    {
        internal StatusBarNotification(Android.App.Notification notification) { Notification = notification; }
        public Android.App.Notification Notification { get; }
    }
}
