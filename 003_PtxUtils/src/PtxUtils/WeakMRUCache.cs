/*
 * Caches values by key: every added value is tracked by a weak reference, and up to `size` of the
 * most recently used ones are also held strongly in a list, most recent first, so the garbage
 * collector cannot reclaim them. Get looks in the strong list, then in the weak map, and only then
 * calls the supplied factory, registering its result. All public members lock one shared object,
 * and Get records the key being built so that a factory calling Get for that same key throws
 * instead of recursing.
 */
using System;
using System.Collections.Generic;

namespace PtxUtils
{
    /// <summary>
    /// Dictionary combining a Most Recently Used (MRU) cache with weak references.
    /// </summary>
    public sealed class WeakMRUCache<TKey,TValue> where TValue : class
    {
        private readonly List<KeyValuePair<TKey,TValue>> strong = new List<KeyValuePair<TKey,TValue>>();
        private readonly Dictionary<TKey,WeakReference> weak = new Dictionary<TKey,WeakReference>();
        private readonly int size;
        private readonly Object syncHandle = new Object();
        /// <summary>
        /// Holds the key whose factory is running; compared with Object.Equals, so a key equal to
        /// it, not just the same instance, counts as reentry.
        /// </summary>
        private object currentlyActiveKey; // null when no key is loading

        /// <param name="size">
        /// Strong (MRU) references to keep. If 0, just keep weak references.
        /// </param>
        public WeakMRUCache(int size)
        {
            this.size = size;
        }

        public TValue Get(TKey key, Func<TKey,TValue> func)
        {
            if (key == null) throw new ArgumentNullException("key");
            lock (syncHandle)
            {
                if (Object.Equals(currentlyActiveKey, key))
                    throw new InvalidOperationException(
                        String.Format("Reentrant Get for key {0}", key));

                // A hit is moved to the front, so the least recently used entry sits at the end
                // and Add trims it first. Example with size 2: [A,B], Get(B) gives [B,A], then
                // Add(C) gives [C,B].
                for (int i = 0; i < strong.Count; i++)
                {
                    if (strong[i].Key.Equals(key))
                    {
                        KeyValuePair<TKey,TValue> kvp = strong[i];
                        if (i > 0)
                        {
                            strong.RemoveAt(i);
                            strong.Insert(0, kvp);
                        }
                        return kvp.Value;
                    }
                }

                TValue result = null;

                // A value found only through its weak reference is returned but not put back into
                // the strong list.
                CheckWeakCache(key, ref result);

                // A null func makes Get a pure lookup that returns null on a miss.
                if (result == null && func != null)
                {
                    try
                    {
                        currentlyActiveKey = key;
                        result = func(key);

                        // The factory may already have added this key itself, and Add would then
                        // throw on the duplicate dictionary key.
                        if (!CheckWeakCache(key, ref result)) Add(key, result);
                    }
                    finally { currentlyActiveKey = null; }
                }
                
                return result;
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (syncHandle)
            {
                // Dictionary.Add throws if the key is present, even when its target was collected
                // but the entry was not yet pruned.
                weak.Add(key, new WeakReference(value));
                
                if (size > 0)
                {
                    strong.Insert(0, new KeyValuePair<TKey,TValue>(key, value));

                    // Drops the oldest entries beyond size, at the end of the list.
                    if (strong.Count > size)
                        strong.RemoveRange(size, strong.Count - size);
                }
            }
        }

        public IEnumerable<KeyValuePair<TKey,TValue>> Entries
        {
            get
            {
                lock (syncHandle)
                {
                    foreach (KeyValuePair<TKey,WeakReference> kvp in weak)
                    {
                        object target = kvp.Value.Target;
                        if (target == null) continue;

                        yield return new KeyValuePair<TKey,TValue>(kvp.Key, target as TValue);
                    }
                }
            }
        }

        public void RemoveKey(TKey key)
        {
            lock (syncHandle)
            {
                foreach (KeyValuePair<TKey,TValue> kvp in strong)
                {
                    if (kvp.Key.Equals(key))
                    {
                        // The break is required, because the foreach enumerator throws once the
                        // list is modified.
                        strong.Remove(kvp);
                        break;
                    }
                }

                weak.Remove(key);
            }
        }

        public void Clear()
        {
            lock (syncHandle)
            {
                strong.Clear();
                weak.Clear();
            }
        }

        /// <returns>true if found</returns>
        private bool CheckWeakCache(TKey key, ref TValue value)
        {
            WeakReference wr;
            if (!weak.TryGetValue(key, out wr)) return false;

            object target = wr.Target;
            if (target == null)
            {
                // Dead references are pruned only here, when their key is looked up.
                weak.Remove(key);
            }
            else 
            {
                value = (TValue) target;
                return true;
            }
            
            return false;
        }
    }
}
