// Stand-in for the Java runtime types of Xamarin.Android (Java.Lang, Java.IO, Java.Util), over .NET.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }

    public sealed class Class : Object
    {
        public Type Type { get; private set; }
        public static Class FromType(Type type) => new Class { Type = type };
    }
}

namespace Java.IO
{
    public interface ISerializable { }

    public class File : Java.Lang.Object, ISerializable
    {
        readonly string path;
        public File(string pathname) { path = pathname; }
        public File(string parent, string child) { path = System.IO.Path.Combine(parent, child); }
        public File(File parent, string child) : this(parent.path, child) { }

        public string AbsolutePath => System.IO.Path.GetFullPath(path);
        public bool Exists() => System.IO.File.Exists(path) || System.IO.Directory.Exists(path);

        public bool Mkdirs()
        {
            if (Exists()) return false;
            System.IO.Directory.CreateDirectory(path);
            return true;
        }

        public bool CreateNewFile()
        {
            if (Exists()) return false;
            System.IO.File.WriteAllBytes(path, new byte[0]);
            return true;
        }

        public override string ToString() => path;
    }
}

namespace Java.Util
{
    public class ArrayList : Java.Lang.Object, Java.IO.ISerializable
    {
        readonly List<Java.Lang.Object> items = new List<Java.Lang.Object>();
        public bool Add(Java.Lang.Object item) { items.Add(item); return true; }
        public int Size() => items.Count;
        public Java.Lang.Object Get(int index) => items[index];
    }
}
