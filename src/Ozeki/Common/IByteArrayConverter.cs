/*
 * Declares a two-way conversion between a value of type T and a byte array.
 */
namespace Ozeki.Common {
    public interface IByteArrayConverter<T> {

        T ByteArrayToObject(byte[] array);

        byte[] GetBytes(T obj);
    }
}
