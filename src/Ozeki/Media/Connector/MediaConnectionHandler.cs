using Ozeki.Common;
using Ozeki.Common.Concurrent;

namespace Ozeki.Media.Connector
{
    /// <summary>
    /// Joins one sender to its receivers; the subclasses deliver the sender's data to each.
    /// </summary>
    internal abstract class MediaConnectionHandler<TSender, TReceiver> : DisposableClass
    {
        protected readonly TSender mediaSender;
        protected readonly ConcurrentHashSet<TReceiver> mediaReceivers = new ConcurrentHashSet<TReceiver>();

        protected MediaConnectionHandler(TSender mediaSender)
        {
            this.mediaSender = mediaSender;
        }

        public int ReceiverCount
        {
            get { return mediaReceivers.Count; }
        }

        /// <summary>
        /// False when the receiver is there already.
        /// </summary>
        public virtual bool AddReceiver(TReceiver receiver)
        {
            return mediaReceivers.TryAdd(receiver);
        }

        /// <summary>
        /// False when the receiver is not there.
        /// </summary>
        public virtual bool RemoveReceiver(TReceiver receiver)
        {
            return mediaReceivers.TryRemove(receiver);
        }

        public bool Contains(TReceiver receiver)
        {
            return mediaReceivers.Contains(receiver);
        }
    }
}
