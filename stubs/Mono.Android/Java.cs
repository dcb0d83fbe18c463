// Stand-in for the Java types of Mono.Android that the app uses: Java.Lang.Object with the
// conversions the code relies on, and Java.Util.HashMap. A converted value keeps its .NET value.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Runtime
{
    public interface IJavaObject
    {
        IntPtr Handle { get; }
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }

    public static class ResourceIdManager
    {
        // The app's ids are already final here, as in an application's own Resource class.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        readonly object _Value;

        public Object()
        {
            _Value = this;
        }

        Object(object value)
        {
            _Value = value;
        }

        public IntPtr Handle => IntPtr.Zero;

        // The .NET value a converted Object stands for; the Object itself otherwise.
        public static object ToNet(Object value)
        {
            return value?._Value;
        }

        public static Object FromNet(object value)
        {
            return value == null ? null : value as Object ?? new Object(value);
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return _Value == this ? GetType().FullName : _Value is bool b ? (b ? "true" : "false") : _Value.ToString();
        }

        public static implicit operator Object(string value) => FromNet(value);
        public static implicit operator Object(bool value) => FromNet(value);
        public static implicit operator Object(int value) => FromNet(value);
        public static explicit operator bool(Object value) => Convert.ToBoolean(value._Value);
    }
}

namespace Java.Util
{
    public class HashMap : Java.Lang.Object
    {
        readonly Dictionary<string, Java.Lang.Object> _Map = new Dictionary<string, Java.Lang.Object>();

        public Java.Lang.Object Put(Java.Lang.Object key, Java.Lang.Object value)
        {
            _Map.TryGetValue(key.ToString(), out Java.Lang.Object old);
            _Map[key.ToString()] = value;
            return old;
        }

        public Java.Lang.Object Get(Java.Lang.Object key)
        {
            _Map.TryGetValue(key.ToString(), out Java.Lang.Object value);
            return value;
        }

        public ICollection<string> KeySet()
        {
            return _Map.Keys;
        }
    }
}
