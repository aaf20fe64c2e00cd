/*
 * Serializable generic struct pairing an item with an int id and expansion flag.
 */
using System;

namespace Dorradex.Managers
{
    [Serializable]
    public struct PoolItem<T>
    {
        public T item;
        public int id;
        public bool shouldExpand;
    }
}
