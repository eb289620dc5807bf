using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Media.MediaHandlers
{
    /// <summary>
    /// Base class of the receivers: data from the senders goes to the protected OnDataReceived.
    /// </summary>
    public abstract class AbstractMediaReceiver<TData, TFormat> : DisposableClass, IMediaReceiver<TData, TFormat> where TData : EventArgs
    {
        public List<TFormat> ReceiveFormats { get; private set; }

        public event EventHandler ReceiveFormatsChanged;

        void IMediaReceiver<TData, TFormat>.OnDataReceived(object sender, TData data)
        {
            OnDataReceived(sender, data);
        }

        protected abstract void OnDataReceived(object sender, TData data);

        /// <summary>
        /// Replaces the receive formats, then tells the subscribers.
        /// </summary>
        protected void SetReceiveFormats(params TFormat[] formats)
        {
            ReceiveFormats = formats.ToList();
            var ev = ReceiveFormatsChanged;
            if (ev != null)
            {
                ev(this, EventArgs.Empty);
            }
        }
    }
}
