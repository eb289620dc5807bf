/*
 * Declares three internal contracts: a counted call holder that can be cleared, a check for
 * whether something is cleared, and add, remove and find for items of type T.
 */
using System;

namespace Ozeki.Common
{
    internal interface ICallContainerChecker
    {
        int Count { get; }

        void Clear();
    }


    internal interface IContainerChecker
    {
        Boolean IsCleared();
    }


    internal interface IContainer<T>
    {
        void AddItem(T item);

        void RemoveItem(T item);

        T Find(T item);
    }

}
