// Plain stand-in of the Android host: the Java types (Java.Lang, Java.IO.File, Java.Nio.ByteBuffer)
// the Android head uses.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Does nothing in this stub, whereas disposing a real Java object releases its handle to
        /// the Java side.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        /// <summary>
        /// Same as AbsolutePath here; Java's canonical path also resolves symbolic links, which
        /// this stub does not.
        /// </summary>
        public string CanonicalPath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        public bool CreateNewFile()
        {
            if (Exists())
                return false;
            try
            {
                using (new System.IO.FileStream(Path, System.IO.FileMode.CreateNew)) { }
            }
            catch (System.IO.IOException e)
            {
                throw new IOException(e.Message);
            }
            return true;
        }

        public override string ToString() => Path;
    }
}

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        ByteBuffer(int capacity)
        {
            Array = new byte[capacity];
        }

        public static ByteBuffer Allocate(int capacity) => new ByteBuffer(capacity);

        public int Capacity() => Array.Length;

        internal byte[] Array { get; }
    }
}
