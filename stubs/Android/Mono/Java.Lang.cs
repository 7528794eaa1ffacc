// Stands in for Mono.Android: Java.Lang (the Java object base and the few Java helpers the Droid code calls).
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>The base of every Java-side object; here a plain .NET object with a made-up handle.</summary>
    public class Object : IJavaObject, IDisposable
    {
        private static long nextHandle;

        public Object()
        {
            this.Handle = new IntPtr(System.Threading.Interlocked.Increment(ref nextHandle));
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            this.Handle = handle;
        }

        public IntPtr Handle { get; private set; }

        /// <summary>View tags take ints: they are boxed into a Java Integer.</summary>
        public static implicit operator Object(int value)
        {
            return new Integer(value);
        }

        /// <summary>View tags take strings: they are boxed into a Java string.</summary>
        public static implicit operator Object(string value)
        {
            return value == null ? null : new JavaString(value);
        }

        public static explicit operator int(Object value)
        {
            return ((Integer)value).IntValue();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence
    {
        int Length();
    }

    /// <summary>A Java string (what a .NET string becomes when handed to Java).</summary>
    internal sealed class JavaString : Object, ICharSequence
    {
        private readonly string value;

        public JavaString(string value)
        {
            this.value = value ?? string.Empty;
        }

        public int Length()
        {
            return this.value.Length;
        }

        public override string ToString()
        {
            return this.value;
        }
    }

    public sealed class Integer : Object
    {
        private readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public int IntValue()
        {
            return this.value;
        }

        public override string ToString()
        {
            return this.value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public interface IRunnable
    {
        void Run();
    }

    public sealed class Runnable : Object, IRunnable
    {
        private readonly Action handler;

        public Runnable(Action handler)
        {
            this.handler = handler;
        }

        public void Run()
        {
            this.handler?.Invoke();
        }
    }

    /// <summary>Java's Throwable, a .NET exception here.</summary>
    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable()
        {
        }

        public Throwable(string message)
            : base(message)
        {
        }

        public IntPtr Handle => IntPtr.Zero;

        public void PrintStackTrace()
        {
            Console.Error.WriteLine(this.ToString());
        }

        public void Dispose()
        {
        }
    }

    public sealed class JavaSystem : Object
    {
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }

    public sealed class Math : Object
    {
        public static double Ceil(double a)
        {
            return System.Math.Ceiling(a);
        }
    }
}
