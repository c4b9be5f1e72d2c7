// Plain stand-in of the device side of Xamarin.Essentials: DeviceInfo and DevicePlatform, with
// fixed values for an Android phone.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Model => "Stand-in device";

        public static string Manufacturer => "Stand-in";

        public static string VersionString => "13";

        /// <summary>
        /// Always Android here, whereas Xamarin.Essentials reports the platform the app actually
        /// runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();

        public override string ToString() => name ?? string.Empty;
    }
}
