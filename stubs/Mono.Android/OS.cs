// Stand-in for Android.OS (Xamarin.Android): bundles and binders, as plain objects in this process.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.GetValueOrDefault(key);
    }

    public interface IBinder { }

    public class Binder : IBinder { }
}
