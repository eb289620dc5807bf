/*
 * Holds a lock on the given sync object for a whole enumeration: the constructor enters the
 * monitor, Dispose exits it, and Current, MoveNext and Reset pass straight through to the wrapped
 * enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;


namespace Ozeki.Common.Concurrent
{
    internal class ConcurrentEnumerator<T> : IEnumerator<T>
    {
        private IEnumerator<T> enumerator;
        private Object sync;

        public ConcurrentEnumerator(IEnumerator<T> enumerator, Object sync)
        {
            this.sync = sync;
            // The lock is taken here, so Dispose must run on the same thread, as foreach does;
            // never disposing leaves the lock held.
            Monitor.Enter(sync);
            this.enumerator = enumerator;
        }

        public T Current
        {
            get { return enumerator.Current; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public void Dispose()
        {
            Monitor.Exit(sync);
        }

        public bool MoveNext()
        {
            return enumerator.MoveNext();
        }

        public void Reset()
        {
            enumerator.Reset();
        }
    }
}
