using System;

namespace Ozeki.Common
{
    /// <summary>
    /// This class provides basic support for garbage collection by implementing Dispose.
    /// <example>
    /// To make a class composed of DisposableClass instances over 1 MB disposable you have the following options:
    /// 1. Inherit from DisposableClass when implementing the class.
    /// 2. Call DisposableClass's constructor from the constructor of the inheriting class.
    /// 3. Override Dispose(bool disposing), call the base implementation and free the instance variables.
    /// 4. If you are using the disposable class within a method (not storing it in an instance variable),
    /// be sure to encapsulate it inside a using statement.
    /// </example>
    /// </summary>
    public class DisposableClass : IDisposable
    {
        /// <summary>
        /// Initializes an instance of the DisposableClass class.
        /// </summary>
        public DisposableClass()
        {
            // ID comes from GetHashCode, which a subclass may override. Hash codes can repeat, so
            // IDs need not be unique.
            ID = GetHashCode().ToString();
        }
        /// <summary>
        /// Get the ID off the DisposableClass.
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// Implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) runs first and the finalizer is then suppressed, so Dispose(false)
            // never runs afterwards. Nothing here prevents repeated calls, so overrides must
            // tolerate a second Dispose.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the resources managed by this class.
        /// If you inherit from this class, override this method and call the base implementation.
        /// </summary>
        /// <param name="disposing">
        /// True to release unmanaged resources, timers, network connections or file streams.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {

        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~DisposableClass()
        {
            // Runs only when Dispose was never called. With false, overrides must leave other
            // managed objects alone, because they may already be finalized.
            Dispose(false);
        }
    }
}
