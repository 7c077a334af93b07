/*
 * Keeps up to MaxSize items in a list ordered from greatest to least by CompareTo, so BestItems[0]
 * is the best and the last entry is the worst kept. A new item gets in while there is room, or
 * when it beats the current last entry.
 */
using System;
using System.Collections.Generic;

namespace PtxUtils
{
    /// <summary>
    /// Sorts items T to get best MaxSize items ordered by T comparator.
    /// </summary>
    public class BestItemsSorter<T> where T : IComparable<T>
    {
        public int MaxSize { get; private set; }
        public List<T> BestItems { get; private set; }

        public BestItemsSorter(int maxSize)
        {
            MaxSize = maxSize;
            BestItems = new List<T>(maxSize);
        }

        public void AddIfBetter(T item)
        {
            if (BestItems.Count < MaxSize)
            {
                AddInOrder(item);
            }
            else if (BetterThanWorst(item))
            {
                // Dropping the worst entry frees one slot, so the recursive call takes the Count <
                // MaxSize branch and inserts in order.
                BestItems.RemoveAt(MaxSize - 1);
                AddIfBetter(item);
            }
        }

        private bool BetterThanWorst(T item)
        {
            return item.CompareTo(BestItems[MaxSize - 1]) > 0;
        }

        private void AddInOrder(T item)
        {
            if (BestItems.Count > 0)
            {
                for (int i = 0; i < BestItems.Count; i++)
                {
                    // Strict greater-than puts a new item after any equal ones; e.g. adding 5 to
                    // [9, 5, 2] gives [9, 5, 5, 2].
                    if (item.CompareTo(BestItems[i]) > 0)
                    {
                        BestItems.Insert(i, item);
                        return;
                    }
                }
            }
            BestItems.Add(item);
        }
    }
}
