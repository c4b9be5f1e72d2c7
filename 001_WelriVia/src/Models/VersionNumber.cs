/*
 * Process-wide holder for a version string, which stays null until some code sets it.
 */
using System;
using Xamarin.Essentials;

namespace WelriVia.Models
{
    public static class VersionNumber
    {
        

        public static string Version
        {
            get;
            set;
        }
    }
}
