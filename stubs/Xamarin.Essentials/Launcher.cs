// Plain stand-in of the device side of Xamarin.Essentials: Launcher. No other app opens the URI:
// it is recorded and printed instead.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        // Every URI opened, in order.
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(Uri uri)
        {
            var text = uri.ToString();
            lock (Opened)
                Opened.Add(text);
            Console.WriteLine("URI " + text);
            return Task.CompletedTask;
        }
    }
}
