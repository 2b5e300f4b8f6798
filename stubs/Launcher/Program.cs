// Stand-in for Android's launcher and the device's screen. Starts RainAlarmActivity as the launcher
// would, prints the screen, then passes one action a line from standard input to the views through
// their own calls and prints the screen again. Notifications are printed as they are posted.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.Views;
using Android.Widget;
using RainAlarmAU;

const string actions = "actions: radar NAME | tap X Y | wifionly on|off | major on|off | wifi on|off | quit";
var activity = new RainAlarmActivity();
var instrumentation = new Instrumentation();
instrumentation.CallActivityOnCreate(activity, null);
PrintScreen();
Console.WriteLine(actions);

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    var words = line.Trim().Split(' ', 2);
    var argument = words.Length > 1 ? words[1].Trim() : "";
    switch (words[0])
    {
        case "radar":
            // The drop-down offers the adapter's names: select the one typed, as a touch on it would
            var radarName = activity.FindViewById<AutoCompleteTextView>(Resource.Id.radarName);
            radarName.Text = argument;
            radarName.ListSelection = Enumerable.Range(0, radarName.Adapter.Count)
                .FirstOrDefault(i => string.Equals(radarName.Adapter.GetItem(i).ToString(), argument, StringComparison.OrdinalIgnoreCase), -1);
            if (radarName.ListSelection < 0)
                Console.WriteLine("no radar is offered for \"" + argument + "\"");
            radarName.PerformCompletion();
            break;
        case "tap" when argument.Split(' ', StringSplitOptions.RemoveEmptyEntries) is [var x, var y] && float.TryParse(x, out var tapX) && float.TryParse(y, out var tapY):
            var radarImage = activity.FindViewById<ImageView>(Resource.Id.radarImage);
            radarImage.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, tapX, tapY, MetaKeyStates.None));
            radarImage.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, tapX, tapY, MetaKeyStates.None));
            break;
        case "wifionly" or "major" when argument is "on" or "off":
            activity.FindViewById<CheckBox>(words[0] == "wifionly" ? Resource.Id.wifiOnly : Resource.Id.majorRain).Checked = argument == "on";
            break;
        case "wifi" when argument is "on" or "off":
            ((WifiManager)activity.GetSystemService(Context.WifiService)).SetWifiEnabled(argument == "on");
            break;
        default:
            Console.WriteLine(actions);
            continue;
    }
    PrintScreen();
}
instrumentation.CallActivityOnDestroy(activity);
// The started service and its poll thread outlive the screen: leaving it ends the process, as Android would.
Environment.Exit(0);

void PrintScreen()
{
    Console.WriteLine("--- screen ---");
    foreach (var id in typeof(Resource.Id).GetFields())
    {
        var view = activity.FindViewById<View>((int)id.GetValue(null));
        Console.WriteLine(id.Name + ": " + view switch
        {
            CompoundButton button => (button.Checked ? "[x] " : "[ ] ") + button.Text,
            TextView text => text.Text,
            ImageView image when image.Drawable != null => $"image {image.Drawable.IntrinsicWidth}x{image.Drawable.IntrinsicHeight}",
            _ => "no image",
        });
    }
}
