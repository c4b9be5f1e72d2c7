// Plain stand-in of the device side of Xamarin.Essentials: Preferences, kept in memory for the
// life of the process.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static bool ContainsKey(string key)
        {
            lock (values)
                return values.ContainsKey(key);
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);

        // Like the device's store, setting a null string removes the key.
        public static void Set(string key, string value)
        {
            lock (values)
            {
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
            }
        }

        public static void Set(string key, bool value)
        {
            lock (values)
                values[key] = value;
        }

        // Empties the store, e.g. between tests that start the app afresh.
        public static void Clear()
        {
            lock (values)
                values.Clear();
        }

        static T Read<T>(string key, T defaultValue)
        {
            lock (values)
            {
                if (values.TryGetValue(key, out var value) && value is T typed)
                    return typed;
                return defaultValue;
            }
        }
    }
}
