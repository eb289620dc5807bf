using System;

namespace Ozeki.Common
{
    /// <summary>
    /// This class is generic.
    /// </summary>
    /// <typeparam name="T">This is the type of the items used in the class.</typeparam>
    public class GenericEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Creates an instance of the inherited generic class.
        /// </summary>
        /// <param name="item">The item to use.</param>
        public GenericEventArgs(T item)
        {
            // Item is set only here. The reference cannot change afterwards, but handlers can
            // still mutate a mutable T.
            Item = item;
        }
        /// <summary>
        /// Get the item.
        /// </summary>
        public T Item { get; private set; }
    }
}
