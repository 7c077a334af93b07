using System;
using System.Collections.Generic;
using System.Linq;

namespace PtxUtils
{
    public static class MergeUtils
    {
        public enum MergeOrderRules
        {
            Loose,
            Strict,
            Sorted
        }

        /// <summary>
        /// Three-way merge by key. Keys must be unique within each list unless mergeDuplicates is
        /// given, which folds a later duplicate into the first item kept for that key.
        /// </summary>
        public static List<T> MergeLists<K, T>(
            IList<T> mine,
            IList<T> theirs,
            IList<T> parent,
            Func<T, K> keyFinder,
            Func<T, T, T, T> merger,
            IComparer<K> keyComparer,
            bool itemEqualable,
            MergeOrderRules mergeOrderRule,
            Action<T, T> mergeDuplicates = null,
            bool deletesPreferredOverChanges = false)
        {
            var result = new List<T>();

            var myKeys = mine.Select(keyFinder).ToList();
            var theirKeys = theirs.Select(keyFinder).ToList();
            var parentKeys = parent.Select(keyFinder).ToList();
            var myIndex = IndexItems(myKeys, mine, mergeDuplicates);
            var theirIndex = IndexItems(theirKeys, theirs, mergeDuplicates);
            var parentIndex = IndexItems(parentKeys, parent, mergeDuplicates);

            // These two difference calculations are also used for action choice
            bool myOrderChanged = !myKeys.Where(parentIndex.ContainsKey).SequenceEqual(parentKeys.Where(myIndex.ContainsKey));
            bool theirOrderChanged = !theirKeys.Where(parentIndex.ContainsKey).SequenceEqual(parentKeys.Where(theirIndex.ContainsKey));
            bool myAndTheirOrderIdentical = myKeys.SequenceEqual(theirKeys);
            // True when a side has a key the parent lacks, meaning that side added an item.
            bool haveMyLocalChanges = myKeys.Exists(k => !parentIndex.ContainsKey(k));
            bool haveTheirLocalChanges = theirKeys.Exists(k => !parentIndex.ContainsKey(k));

            List<K> unionKeys;
            switch (mergeOrderRule)
            {
                // Loose keeps my order unless only their side reordered.
                case MergeOrderRules.Loose:
                    // The only permissible way to mix changes is the case where
                    // my changes have not affected relative ordering but their
                    // changes have
                    if (myOrderChanged || !theirOrderChanged)
                        unionKeys = OrderedUnion(myKeys, theirKeys);
                    else
                        unionKeys = OrderedUnion(theirKeys, myKeys);

                    break;
                case MergeOrderRules.Strict:
                    // Strict mode - can't do anything unless we can keep us both happy
                    if (myAndTheirOrderIdentical)
                    {
                        // Identical - go for it
                        unionKeys = new List<K>(myKeys);
                    }
                    else if (!myOrderChanged && !theirOrderChanged && !(haveMyLocalChanges && haveTheirLocalChanges))
                    {
                        // Neither side reordered and at most one side added items
                        unionKeys = OrderedUnion(myKeys, theirKeys);
                    }
                    else if (myOrderChanged && !theirOrderChanged && !haveMyLocalChanges && !haveTheirLocalChanges)
                    {
                        unionKeys = OrderedUnion(myKeys, theirKeys);
                    }
                    else if (!myOrderChanged && theirOrderChanged && !haveMyLocalChanges && !haveTheirLocalChanges)
                    {
                        unionKeys = OrderedUnion(theirKeys, myKeys);
                    }
                    else
                        throw new MergeOrderConflictException();

                    break;
                case MergeOrderRules.Sorted:
                    // Sorted ignores both list orders. Keys deleted on both sides drop out here
                    // because only mine and theirs are unioned.
                    unionKeys = myKeys.Union(theirKeys).OrderBy(k => k, keyComparer).ToList();
                    break;
                default:
                    throw new ArgumentException("Unknown merge order rule", "mergeOrderRule");
            }

            // unionKeys holds only keys present in mine or theirs, so a key removed on both sides
            // is never visited. A repeated key is visited once.
            foreach (K key in unionKeys.Distinct())
            {
                // Item is in both - use merger to create union
                if (myIndex.ContainsKey(key))
                {
                    if (theirIndex.ContainsKey(key))
                    {
                        if (itemEqualable && Equals(myIndex[key], theirIndex[key]))
                        {
                            result.Add(myIndex[key]);
                        }
                        else if (itemEqualable && parentIndex.ContainsKey(key) && Equals(parentIndex[key], theirIndex[key]))
                        {
                            result.Add(myIndex[key]);
                        }
                        else if (itemEqualable && parentIndex.ContainsKey(key) && Equals(parentIndex[key], myIndex[key]))
                        {
                            // If I havent changed my item, then take theirs
                            result.Add(theirIndex[key]);
                        }
                        else
                            result.Add(merger(myIndex[key], theirIndex[key], parentIndex.ContainsKey(key) ? parentIndex[key] : default(T)));
                    }
                    // Item changed locally (or new local) - preference to local changes
                    else if (!parentIndex.ContainsKey(key))
                    {
                        result.Add(myIndex[key]);
                    }
                    else if (!deletesPreferredOverChanges && (!itemEqualable || !Equals(parentIndex[key], myIndex[key])))
                    {
                        var merged = merger(myIndex[key], default(T), parentIndex[key]);
                        if (!Equals(merged, default(T)))
                            result.Add(merged);
                    }
                }
                // Item changed remotely (or new on their side)
                else if (!parentIndex.ContainsKey(key) && theirIndex.ContainsKey(key))
                {
                    result.Add(theirIndex[key]);
                }
                // Deleted locally, remote didn't delete
                // If it has been changed then don't delete it unless deletePreferred
                else if (!deletesPreferredOverChanges)
                {
                    if (!itemEqualable || !Equals(parentIndex[key], theirIndex[key]))
                    {
                        var merged = merger(default(T), theirIndex[key], parentIndex[key]);
                        if (!Equals(merged, default(T)))
                            result.Add(merged);
                    }
                }
                // Otherwise we've been signalled to prefer delete
            }

            return result;
        }

        /// <summary>
        /// Throws if the key and item counts differ, and throws MergeDuplicateKeyException on a
        /// repeated key when there is no mergeDuplicates callback.
        /// </summary>
        private static Dictionary<K, T> IndexItems<K, T>(IList<K> keys, IList<T> items, Action<T, T> mergeDuplicates = null)
        {
            Dictionary<K, T> dict = new Dictionary<K, T>(keys.Count);
            if (items.Count != keys.Count)
                throw new ArgumentException("Items and keys must be same size");

            for (int i = 0; i < items.Count; ++i)
            {
                if (dict.ContainsKey(keys[i]))
                {
                    if (mergeDuplicates == null)
                        throw new MergeDuplicateKeyException { Item1 = items[i], Item2 = dict[keys[i]] };
                    mergeDuplicates(dict[keys[i]], items[i]);
                }
                else
                    dict[keys[i]] = items[i];
            }

            return dict;
        }

        /// <summary>
        /// Follows aKeys' order and slots each run of b-only keys right after the preceding shared
        /// key. Example: a=[x,y], b=[w,x,z,y] gives [w,x,z,y].
        /// </summary>
        private static List<T> OrderedUnion<T>(List<T> aKeys, List<T> bKeys)
        {
            Dictionary<T, int> aIndex = new Dictionary<T, int>(aKeys.Count);
            Dictionary<T, int> bIndex = new Dictionary<T, int>(bKeys.Count);
            for (int i = 0; i < aKeys.Count; ++i)
                aIndex[aKeys[i]] = i;
            // A repeated key is placed at its first position, where its item is kept.
            for (int i = bKeys.Count - 1; i >= 0; --i)
                bIndex[bKeys[i]] = i;


            // Start with everything up to the first matching key in bKeys
            List<T> union = bKeys.TakeWhile(k => !aIndex.ContainsKey(k)).ToList();
            // Now go through aKeys
            foreach (var key in aKeys)
            {
                // List.Contains makes this quadratic in the number of keys.
                if (!union.Contains(key))
                {
                    union.Add(key);
                    int bIdx;
                    // If this is in bKeys, add everything up to next key in aKeys
                    if (bIndex.TryGetValue(key, out bIdx))
                    {
                        ++bIdx;
                        // Stops at the next key that is also in aKeys, because the loop over aKeys
                        // places that key itself.
                        while (bIdx < bKeys.Count && !aIndex.ContainsKey(bKeys[bIdx]))
                        {
                            union.Add(bKeys[bIdx]);
                            ++bIdx;
                        }
                    }
                }
            }

            return union;
        }
    }

    [Serializable]
    public class MergeException : Exception
    {
        public MergeException() { }
    }

    [Serializable]
    public class MergeDuplicateKeyException : MergeException
    {
        public MergeDuplicateKeyException() { }

        public object Item1;
        public object Item2;
    }

    [Serializable]
    public class MergeOrderConflictException : MergeException
    {
        public MergeOrderConflictException() { }
    }
}
