/*
 * Lets the user see and change the rain alarm service's settings. The activity starts the service
 * and binds to it, and it fills the widgets from the service's fields and attaches their handlers
 * only once the binding connects. Each handler writes its change into the service and asks it to
 * save, so all state is held by the service and the activity keeps only the reference.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace RainAlarmAU
{
    /// <summary>
    /// Main screen. Starts the rain alarm service and binds to it, shows its settings and passes the
    /// user's changes to it.
    /// </summary>
    [Activity(Label = "Rain Alarm AU", MainLauncher = true, Icon = "@drawable/icon")]
    public class RainAlarmActivity : Activity, IServiceConnection
    {
        private RainAlarmService service;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Main);

            Intent serviceIntent = new Intent(this, typeof(RainAlarmService));
            // A started service outlives the UnbindService call in OnDestroy, whereas a service
            // that was only bound would be destroyed by Android when the screen closed.
            StartService(serviceIntent);
            BindService(serviceIntent, this, Bind.AutoCreate);
        }

        public void OnServiceConnected(ComponentName name, IBinder binder)
        {
            service = ((RainAlarmService.LoadRainServiceBinder)binder).GetLoadRainService();
            // radarURLIndex points at a URL in the options, and the radar's name sits just before
            // it, hence the index minus 1; for example, the tests' IDR402 URL shows ACT - 256 km
            // Canberra Radar.
            AutoCompleteTextView radarName = FindViewById<AutoCompleteTextView>(Resource.Id.radarName);
            ImageView radarImage = FindViewById<ImageView>(Resource.Id.radarImage);
            CheckBox wifiOnly = FindViewById<CheckBox>(Resource.Id.wifiOnly);
            CheckBox majorRain = FindViewById<CheckBox>(Resource.Id.majorRain);

            // Show the current settings before listening for changes
            radarName.Text = service.radarAutoCompleteOptions[service.radarURLIndex - 1];
            wifiOnly.Checked = service.loadOverWIFIOnly;
            majorRain.Checked = service.MajorRainActivity;
            radarImage.SetImageBitmap(service.rainImage[0]);

            // The radar names are the even entries of the options
            radarName.Adapter = new ArrayAdapter<String>(this, Android.Resource.Layout.SimpleDropDownItem1Line,
                service.radarAutoCompleteOptions.Where((option, index) => index % 2 == 0).ToArray());
            radarName.ItemClick += (sender, e) =>
            {
                // The tests show the new image right after a pick, so SetRadarName has downloaded
                // before the next line reads rainImage[0].
                service.SetRadarName(radarName.Text);
                radarImage.SetImageBitmap(service.rainImage[0]);
            };
            radarImage.Touch += (sender, e) =>
            {
                // The image is shown at its own size, so the touch is in image coordinates
                if (e.Event.Action != MotionEventActions.Down || service.rainImage[0] == null)
                    return;
                // In the tests, a tap at (190, 100) on a 200x200 image saves x 125–200 and y
                // 63–138: a 75-pixel square about the tap, shifted to stay inside the image.
                service.SetRectangle((int)e.Event.GetX(), (int)e.Event.GetY());
                service.SaveValues();
            };
            wifiOnly.CheckedChange += (sender, e) =>
            {
                service.loadOverWIFIOnly = e.IsChecked;
                service.SaveValues();
            };
            majorRain.CheckedChange += (sender, e) =>
            {
                service.MajorRainActivity = e.IsChecked;
                service.SaveValues();
            };
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // Android calls this only when the service's process is lost, not on unbind.
            service = null;
        }

        protected override void OnDestroy()
        {
            UnbindService(this);
            base.OnDestroy();
        }
    }
}
