// Stands in for java.lang.Object (the base of Android's classes; a value it wraps is its ToString), java.io (File, IOException) and java.net (URISyntaxException).
using System;

namespace Java.Lang
{
    public class Object
    {
        readonly object io_value;
        public Object() { }
        internal Object(object value) { io_value = value; }
        public override string ToString() => io_value?.ToString() ?? base.ToString();
        public static implicit operator Object(Object[] value) => new Object(value);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        internal readonly string is_path;
        public File(string pathname) { is_path = pathname; }
        /// <summary>The absolute path with "." and ".." resolved.</summary>
        public string CanonicalPath => System.IO.Path.GetFullPath(is_path);
    }

    public class IOException : Exception
    {
        public IOException(string message) : base(message) { }
    }
}

namespace Java.Net
{
    public class URISyntaxException : Exception
    {
        public URISyntaxException(string message) : base(message) { }
    }
}
