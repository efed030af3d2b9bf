/*
 * Keeps one stack of spare lists for each element type, in the nested generic Pool.
 * GetCollectionScope pops a list or makes a new one. Disposing the returned scope clears that list
 * and pushes it back. Use the scope in a using statement, and drop the list once it is disposed.
 */
using System.Collections.Generic;

namespace FrameworkNs.PoolNs
{
    /// <summary>
    /// Lends cleared lists, and takes each back when the scope that lent it is disposed.
    /// </summary>
    public static class CollectionPool
    {
        public static CollectionScope<T> GetCollectionScope<T>(out List<T> collection)
        {
            collection = Pool<T>.Lists.Count > 0 ? Pool<T>.Lists.Pop() : new List<T>();
            return new CollectionScope<T>(collection);
        }

        public readonly struct CollectionScope<T> : System.IDisposable
        {
            private readonly List<T> collection;

            internal CollectionScope(List<T> collection)
            {
                this.collection = collection;
            }

            /// <summary>
            /// Dispose only once: a second call pushes the same list again, and two later borrowers
            /// would then share it.
            /// </summary>
            public void Dispose()
            {
                collection.Clear();
                Pool<T>.Lists.Push(collection);
            }
        }

        private static class Pool<T>
        {
            internal static readonly Stack<List<T>> Lists = new();
        }
    }
}
