using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PtxUtils
{
    /// <summary>
    /// Extension and helper methods for lists and collections.
    /// </summary>
    public static class ListUtils
    {
        /// <summary>
        /// Creates a range string: 1, 2, 3, 6, 7, 9 => "1-3, 6-7, 9"
        /// </summary>
        /// <param name="numList"></param>
        /// <param name="numToStringFunc"></param>
        /// <returns></returns>
        public static string CreateRangeString(IEnumerable<int> numList, Func<int, string> numToStringFunc)
        {
            // A maxNum of 0 means there is no limit on the number of ranges.
            return CreateRangeString(numList, 0, numToStringFunc);
        }

        /// <summary>
        /// Creates a range string: 1, 2, 3, 6, 7, 9 => "1-3, 6-7, 9"
        /// </summary>
        /// <param name="numList"></param>
        /// <param name="maxNum"></param>
        /// <param name="numToStringFunc"></param>
        /// <returns></returns>
        public static string CreateRangeString(IEnumerable<int> numList, int maxNum, Func<int, string> numToStringFunc)
        {
            // -1 marks "no value yet", so a list containing -1 is grouped wrongly.
            int last = -1;
            int first = -1;
            int count = 0;

            var sb = new StringBuilder();
            foreach (var i in numList.OrderBy(c => c))
            {
                if (first == -1)
                {
                    first = i;
                }
                else if (last != -1 && i != last + 1)
                {
                    if (first != last)
                        sb.Append(numToStringFunc(first)).Append('-').Append(numToStringFunc(last));
                    else
                        sb.Append(numToStringFunc(first));
                    count++;
                    // After maxNum ranges are written, "..." is appended and the rest is dropped.
                    // For example 1,3,5 with maxNum 2 gives "1, 3...".
                    if (maxNum > 0 && count >= maxNum)
                    {
                        sb.Append("...");
                        return sb.ToString();
                    }
                    sb.Append(", ");
                    first = i;
                }
                last = i;
            }

            if (first != -1)
            {
                if (last != -1 && first != last)
                    sb.Append(numToStringFunc(first)).Append('-').Append(numToStringFunc(last));
                else
                    sb.Append(numToStringFunc(first));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Compares two list objects to see if they contain exactly the same set of objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        public static bool ListsContainSameValues<T>(List<T> list1, List<T> list2)
        {
            if (list1 == null && list2 == null)
            {
                return true;
            }

            if (list1 == null || list2 == null)
            {
                return false;
            }

            // Duplicates are not counted. For example [1,1,2] and [1,2,2] compare as equal.
            return list1.Count == list2.Count && list2.TrueForAll(list1.Contains);
        }

        /// <summary>
        /// Inserts items into a list at the specified position 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tList"></param>
        /// <param name="index"></param>
        /// <param name="items"></param>
        public static void AddRange<T>(this List<T> tList, int index, IEnumerable<T> items)
        {
            // Reversing while inserting at the same index keeps the items in their original order.
            // ToArray first lets items be taken from tList itself.
            foreach (var item in items.ToArray().Reverse())
            {
                tList.Insert(index, item);
            }
        }

        /// <summary>
        /// Determines whether two collections are equal in their content.
        /// </summary>
        /// <typeparam name="T">The collection item type.</typeparam>
        /// <param name="first">The first collection.</param>
        /// <param name="second">The second collection.</param>
        /// <param name="comparer">The equality comparer to use.</param>
        /// <returns>True if both collections are equal, false otherwise.</returns>
        public static bool KeyedSetsEqual<T>(this ICollection<T> first, ICollection<T> second, IEqualityComparer<T> comparer = null)
        {
            if (first == null) {
                throw new ArgumentNullException("first");
            }
            if (second == null) {
                throw new ArgumentNullException("second");
            }
            // The same instance is always equal, so the Count and content checks are skipped.
            if (ReferenceEquals(first, second)) {
                return true;
            }
            if (first.Count != second.Count) {
                return false;
            }
            if (comparer != null)
                return first.All(i => second.Contains(i, comparer));
            // As with ListsContainSameValues, multiplicity is ignored.
            return first.All(second.Contains);
        }
    }
}
