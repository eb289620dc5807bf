using System;
using System.Collections.Generic;

namespace Ozeki.Media.MediaHandlers
{
    /// <summary>
    /// Receives media data.
    /// </summary>
    public interface IMediaReceiver<TData, TFormat> : IDisposable where TData : EventArgs
    {
        /// <summary>
        /// The formats the receiver takes, best first.
        /// </summary>
        List<TFormat> ReceiveFormats { get; }

        event EventHandler ReceiveFormatsChanged;

        /// <summary>
        /// Called with each piece of data a connected sender sends.
        /// </summary>
        void OnDataReceived(object sender, TData data);
    }
}
