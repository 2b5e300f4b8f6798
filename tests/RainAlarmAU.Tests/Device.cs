using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RainAlarmAU.Tests
{
    // The app as Android runs it, in this process: one service, whose poll thread starts with the
    // first launch. The radar website is stubs/RadarServer, reached as the HTTP proxy. Each test has
    // a personal folder of its own.
    public abstract class Device
    {
        protected static readonly string RadarFolder = Directory.CreateTempSubdirectory().FullName;
        protected static readonly RainAlarmService Options = new RainAlarmService();
        protected string folder;

        static Device()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            var server = new[] { RadarFolder, port };
            new Thread(() => Assembly.Load("RadarServer").EntryPoint.Invoke(null, new object[] { server })) { IsBackground = true }.Start();
            for (int tries = 0; ; tries++)
            {
                try { new TcpClient("127.0.0.1", int.Parse(port)).Dispose(); break; }
                catch (SocketException) when (tries < 100) { Thread.Sleep(100); }
            }
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);

            // The first launch starts the poll thread, which polls the default radar (never served
            // here) at once and then sleeps six minutes: wait for that poll to be over.
            new Device.First().Launch();
            if (!SpinWait.SpinUntil(() => Posted()?.Extras.GetString(Notification.ExtraText).StartsWith("Couldn't load") == true, 30000))
                throw new TimeoutException("The service's poll thread did not poll");
        }

        class First : Device { }

        // A new personal folder, holding the settings that the given service saves.
        protected void NewPersonalFolder(Action<RainAlarmService> saved = null)
        {
            folder = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", folder);
            if (saved == null)
                return;
            var settings = new RainAlarmService();
            saved(settings);
            settings.SaveValues();
        }

        // Starts RainAlarmActivity as the launcher does, with the settings saved before.
        protected RainAlarmActivity Launch(Action<RainAlarmService> saved = null)
        {
            NewPersonalFolder(saved ?? (settings => { }));
            var activity = new RainAlarmActivity();
            new Instrumentation().CallActivityOnCreate(activity, null);
            return activity;
        }

        protected string Saved(string name) => File.ReadAllText(System.IO.Path.Combine(folder, name));

        protected static int UrlIndex(string file) => Array.IndexOf(Options.radarAutoCompleteOptions, "http://www.bom.gov.au/radar/" + file);

        protected static void Serve(string file, byte[] image) => File.WriteAllBytes(System.IO.Path.Combine(RadarFolder, file), image);

        // A radar image: a background, with rain drawn in the given areas.
        protected static byte[] Radar(int width, int height, SKColor background, params SKRectI[] rain)
        {
            using (var bitmap = new SKBitmap(width, height))
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = SKColors.Blue })
            {
                canvas.Clear(background);
                foreach (var area in rain)
                    canvas.DrawRect(area, paint);
                return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            }
        }

        protected static Bitmap Decode(byte[] image) => BitmapFactory.DecodeByteArray(image, 0, image.Length);

        protected static Notification Posted() =>
            ((NotificationManager)Application.Context.GetSystemService(Context.NotificationService)).GetActiveNotifications().SingleOrDefault()?.Notification;

        // Types the name and picks it in the drop-down.
        protected static void Pick(RainAlarmActivity activity, string name)
        {
            var radarName = activity.FindViewById<AutoCompleteTextView>(Resource.Id.radarName);
            radarName.Text = name;
            radarName.ListSelection = Enumerable.Range(0, radarName.Adapter.Count).Single(i => radarName.Adapter.GetItem(i).ToString() == name);
            radarName.PerformCompletion();
        }

        protected static string Shown(RainAlarmActivity activity)
        {
            var image = activity.FindViewById<ImageView>(Resource.Id.radarImage).Drawable;
            return image == null ? "no image" : image.IntrinsicWidth + "x" + image.IntrinsicHeight;
        }
    }
}
