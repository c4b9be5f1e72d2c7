// Plain stand-in of the device side of Xamarin.Essentials: SecureStorage. A device encrypts each
// value with a key held in its keystore; here each value is a file in the app's private folder.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static string PathOf(string key) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".securestorage", key);

        public static Task<string> GetAsync(string key)
        {
            var path = PathOf(key);
            return Task.FromResult(File.Exists(path) ? File.ReadAllText(path) : null);
        }

        public static Task SetAsync(string key, string value)
        {
            var path = PathOf(key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var path = PathOf(key);
            if (!File.Exists(path))
                return false;
            File.Delete(path);
            return true;
        }
    }
}
