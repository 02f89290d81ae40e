using System;
using System.Collections.Concurrent;

namespace Ozeki
{
    /// <summary>
    /// A pair of values.
    /// </summary>
    public class OzTuple<T1, T2>
    {
        /// <summary>The first value.</summary>
        public T1 Item1 { get; private set; }

        /// <summary>The second value.</summary>
        public T2 Item2 { get; private set; }

        /// <summary>
        /// Creates the pair.
        /// </summary>
        public OzTuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }
}

namespace Ozeki.Common
{
    /// <summary>
    /// Event data carrying one item.
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        /// <summary>The item the event is about.</summary>
        public T Item { get; private set; }

        /// <summary>
        /// Creates the event data.
        /// </summary>
        public GenericEventArgs(T item)
        {
            Item = item;
        }
    }

    /// <summary>
    /// A concurrent dictionary that can also remove a key without returning its value.
    /// </summary>
    public class ConcurrentDictionaryEx<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
        /// <summary>
        /// Removes the key; true if it was there.
        /// </summary>
        public bool TryRemove(TKey key)
        {
            return TryRemove(key, out TValue _);
        }
    }

    /// <summary>
    /// A thread-safe store of reusable objects: released objects are kept for later use.
    /// </summary>
    public class ObjectPool<T> : ConcurrentBag<T>
    {
        /// <summary>
        /// Creates an empty pool.
        /// </summary>
        /// <param name="createItem">Makes a new item; the callers pass null and fill the pool themselves.</param>
        public ObjectPool(Func<T> createItem)
        {
        }

        /// <summary>
        /// Puts an object (back) into the pool.
        /// </summary>
        public void ReleaseReusable(T item)
        {
            Add(item);
        }
    }

    /// <summary>
    /// Facts about the operating system.
    /// </summary>
    public static class OSHelper
    {
        /// <summary>True when running on Linux.</summary>
        public static bool IsLinux => OperatingSystem.IsLinux();
    }
}

namespace Ozeki
{
    /// <summary>
    /// String helpers of the SDK.
    /// </summary>
    public static class ozStrings
    {
        private const string Letters = "abcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// A random text of lower-case letters of the length.
        /// </summary>
        public static string RandomString(int length)
        {
            char[] text = new char[length];
            for (int i = 0; i < length; i++)
            {
                text[i] = Letters[System.Security.Cryptography.RandomNumberGenerator.GetInt32(Letters.Length)];
            }
            return new string(text);
        }
    }
}

namespace Ozeki.Common
{
    /// <summary>
    /// Number helpers.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// The value kept between min and max.
        /// </summary>
        public static int Clamp(int value, int min, int max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
    }

    /// <summary>
    /// Makes IDs that are unique within the program.
    /// </summary>
    public static class UniqueIdGenerator
    {
        /// <summary>
        /// A new unique ID (32 hex digits).
        /// </summary>
        public static string GenerateId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
