/*
 * Wraps a ConcurrentDictionary to give a keyed store that several threads can read and write. The
 * indexer's setter adds or overwrites. GetKeys and GetValues copy the current keys or values into
 * new lists, so callers can change those lists without touching the store. Lookups differ on a
 * missing key: the indexer throws, GetValue returns null, and GetValueSafely also turns exceptions
 * into null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ELLEDEX.Framework.Common
{
    public class ConcurrentList<TKey, TValue> where TValue : class
    {
        private ConcurrentDictionary<TKey, TValue> dictionary = new ConcurrentDictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get
            {
                TValue item = default(TValue);
                if (this.dictionary.TryGetValue(key, out item))
                {
                    return item;
                }
                // A missing key throws a plain Exception whose message is a resource string
                // followed by the key.
                throw new Exception(ResourceStrings.GetString(-1410063353) + key);
            }
            set
            {
                // The update delegate ignores the old value, so a set always ends with the given
                // value stored, whether the key was new or not.
                this.dictionary.AddOrUpdate(key, value, (oldKey, oldValue) => value);
            }
        }

        public ConcurrentList()
        {
        }

        public bool ContainsKey(TKey key)
        {
            return this.dictionary.ContainsKey(key);
        }

        public void Remove(TKey key)
        {
            TValue item = default(TValue);
            // Removing an absent key does nothing and raises no error.
            this.dictionary.TryRemove(key, out item);
        }

        public List<TKey> GetKeys()
        {
            List<TKey> keys = new List<TKey>();
            foreach (TKey key in this.dictionary.Keys)
            {
                keys.Add(key);
            }
            return keys;
        }

        public List<TValue> GetValues()
        {
            List<TValue> values = new List<TValue>();
            foreach (TValue value in this.dictionary.Values)
            {
                values.Add(value);
            }
            return values;
        }

        public int GetCount()
        {
            // The count is a point-in-time figure that other threads can change right after it is
            // read.
            return this.dictionary.Count;
        }

        public void Clear()
        {
            this.dictionary.Clear();
        }

        public TValue GetValue(TKey key)
        {
            // Reads once, so a key that another thread removes meanwhile gives null, not a throw.
            TValue item = default(TValue);
            this.dictionary.TryGetValue(key, out item);
            return item;
        }

        /// <summary>
        /// Any exception from the lookup, such as for a null key, yields null instead.
        /// </summary>
        public TValue GetValueSafely(TKey key)
        {
            try
            {
                return this.GetValue(key);
            }
            catch
            {
                return default(TValue);
            }
        }
    }
}
