// Stands in for the Java runtime base types (Java.Lang): the peer object base and Throwable.
namespace Java.Lang
{
    /// <summary>Base of bound objects and of listeners handed to bound code.</summary>
    public class Object : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>An error raised by bound code.</summary>
    public class Throwable : Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, Exception inner) : base(message, inner) { }
    }
}
