using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.Media.MediaHandlers
{
    /// <summary>
    /// Base class of the senders: SendMediaData raises MediaDataSent.
    /// </summary>
    public abstract class AbstractMediaSender<TData, TFormat> : DisposableClass, IMediaSender<TData, TFormat> where TData : EventArgs
    {
        public event EventHandler<TData> MediaDataSent;

        /// <summary>
        /// Sends a piece of media data to all receivers.
        /// </summary>
        protected void SendMediaData(TData data)
        {
            var ev = MediaDataSent;
            if (ev != null)
            {
                ev(this, data);
            }
        }

        /// <summary>
        /// Sets preferred media formats in order of preference.
        /// </summary>
        public virtual void SetPreferredSendFormats(List<TFormat> formats)
        {
        }
    }
}
