// Plain stand-in of the Android host: Android.Content, Android.Content.Res and Android.Content.PM.
using System;
using System.IO;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        Res.Resources.Theme _theme;

        public virtual Res.Resources.Theme Theme => _theme ?? (_theme = new Res.Resources.Theme());

        public virtual Context ApplicationContext => Android.App.Application.Context;

        // App-specific files on the external storage; here a folder beside the app's own files.
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "external-files");
            if (!string.IsNullOrEmpty(type))
                dir = Path.Combine(dir, type);
            // Creates the folder and never returns null, unlike Android, which returns null when
            // shared storage is unavailable.
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }

    public class ContextWrapper : Context
    {
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public class Theme : Java.Lang.Object
        {
            /// <summary>
            /// The array knows only its length and holds no attribute values, unlike Android, which
            /// reads the values from the theme.
            /// </summary>
            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(attrs?.Length ?? 0);
        }
    }

    public class TypedArray : Java.Lang.Object
    {
        internal TypedArray(int length)
        {
            Length = length;
        }

        public int Length { get; }

        public void Recycle()
        {
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Mcc = 0x1,
        Mnc = 0x2,
        Locale = 0x4,
        Touchscreen = 0x8,
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Navigation = 0x40,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
        LayoutDirection = 0x2000,
        FontScale = 0x40000000,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}
