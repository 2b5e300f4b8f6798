// Stand-in for Android.Net, Android.Net.Wifi and Android.Media (Xamarin.Android): the device's
// Wi-Fi, which is connected until something turns it off, and the default ringtones.
namespace Android.Net
{
    public class Uri
    {
        readonly string uriString;
        internal Uri(string uriString) { this.uriString = uriString; }
        public override string ToString() => uriString;
    }

    public enum ConnectivityType { Wifi = 1 }

    public class NetworkInfo
    {
        internal NetworkInfo(bool isConnected) { IsConnected = isConnected; }
        public bool IsConnected { get; }
    }

    public class ConnectivityManager
    {
        /// <summary>
        /// Ignores the type it is asked for and reports the Wi-Fi switch.
        /// </summary>
        public NetworkInfo GetNetworkInfo(ConnectivityType networkType) => new NetworkInfo(Wifi.WifiManager.enabled);
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager
    {
        internal static volatile bool enabled = true;
        public bool SetWifiEnabled(bool enabled) { WifiManager.enabled = enabled; return true; }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }

    public class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => new Android.Net.Uri("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
    }
}
