/*
 * Disposable buffer of media bytes: data is put in, then taken out whole or by a given size.
 */
using System;

namespace Ozeki.Media {
    public interface IMediaBuffer : IDisposable {

        void Put(byte[] data);

        byte[] Get();

        byte[] Get(int dataSize);
    }
}
