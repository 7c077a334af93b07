using System.Collections.Generic;

namespace PtxUtils
{
    /// <summary>
    /// This is a dynamic programming solution to finding the
    /// longest common subsequence of two lists given an equality
    /// function.
    /// 
    /// The returned sequence has one entry for each item of the first list
    /// that is part of or precedes the match: the index of the matching item
    /// in the second list, or -1 where the first list's item has no match.
    /// </summary>
    public class LongestCommonSubsequenceFinder<AType, BType>
    {
        public delegate bool AreEqual(AType typeA, BType typeB);

        private List<AType> listA;
        private List<BType> listB;
        private AreEqual areEqual;

        private int[,] table;

        private List<int> result = new List<int>();

        /// <summary>
        /// The table has (|A|+1)·(|B|+1) entries, and backtracking recurses once per step, so very
        /// long lists can overflow the stack.
        /// </summary>
        public List<int> Find( List<AType> listA, List<BType> listB, AreEqual areEqual )
        {
            this.listA = listA;
            this.listB = listB;
            this.areEqual = areEqual;

            result = new List<int>();

            this.GetLCSTable();
            this.GetMatches(this.listA.Count-1, this.listB.Count-1);

            return result;
        }

        private void GetMatches( int aPosition, int bPosition )
        {
            // Once B is exhausted, each remaining leading item of A is recorded as unmatched.
            while (aPosition >= 0 && bPosition < 0) {
                result.Insert(0, -1);
                aPosition--;
            }

            if (aPosition < 0 || bPosition < 0)
                return;

            if (areEqual(this.listA[aPosition], this.listB[bPosition])) {
                result.Insert(0, bPosition);
                GetMatches(aPosition - 1, bPosition - 1);
            }else if (table[aPosition + 1, bPosition] >= table[aPosition, bPosition + 1]) {
                GetMatches(aPosition, bPosition - 1);
            } else {
                result.Insert(0, -1);
                GetMatches(aPosition - 1, bPosition);
            }
        }

        private void GetLCSTable()
        {
            // Row and column 0 stand for empty prefixes, so table[i,j] is the LCS length of A[..i)
            // and B[..j).
            this.table = new int[this.listA.Count+1,this.listB.Count+1];
            for (int i = 0; i < this.table.GetLength(0); i++) {
                this.table[i,0] = 0;
            }
            for (int j = 0; j < this.table.GetLength(1); j++) {
                this.table[0,j] = 0;
            }

            for (int i = 1; i < this.table.GetLength(0); i++) {
                for (int j = 1; j < this.table.GetLength(1); j++) {
                    if (this.areEqual(this.listA[i - 1], this.listB[j - 1])) {
                        this.table[i, j] = this.table[i - 1, j - 1] + 1;
                    } else {
                        this.table[i,j] = this.table[i, j - 1] > this.table[i - 1, j] ? this.table[i, j - 1] : this.table[i - 1, j];
                    }
                }
            }
        }
    }
}
