using System;
using System.Collections.Generic;

namespace PtxUtils
{
    
    public static class DiffEngine
    {
        /// <summary>
        /// This function does all the work.
        /// It's based on the O(n(m+d)) Diff algorithm.
        /// The data that is compared can be any class that extends IEquatable
        /// </summary>
        /// <typeparam name="T">T must provide an Equals(T) implementation</typeparam>
        /// <param name="listA">A-collection</param>
        /// <param name="listB">B-collection</param>
        /// <returns>A "List" of Item objects where each object describes a modification in the List A (startA, deletedA) to get to List B (startB, insertedB).</returns>
        ///
        public static List<Item> Diff<T>(IList<T> listA, IList<T> listB)
            where T : IEquatable<T>
        {
            // put A and B to int lists for faster comparing
            Dictionary<T, int> hashedItems = new Dictionary<T, int>();
            int tok;
            int hashId = 0;

            int[] aOrd = new int[listA.Count];
            for (var i = 0; i < listA.Count; ++i)
            {
                if (hashedItems.TryGetValue(listA[i], out tok))
                {
                    aOrd[i] = tok;
                }
                else
                {
                    aOrd[i] = hashId;
                    hashedItems.Add(listA[i], hashId);
                    ++hashId;
                }
            }
            int[] bOrd = new int[listB.Count];
            for (var i = 0; i < listB.Count; ++i)
            {
                if (hashedItems.TryGetValue(listB[i], out tok))
                {
                    bOrd[i] = tok;
                }
                else
                {
                    bOrd[i] = hashId;
                    hashedItems.Add(listB[i], hashId);
                    ++hashId;
                }
            }

            // create DiffData instances
            DiffData dataA = new DiffData(aOrd);
            DiffData dataB = new DiffData(bOrd);

            // create downVector and upVector.
            int max = dataA.Length + dataB.Length + 1;
            int[] downVector = new int[2 * max + 2];
            int[] upVector = new int[2 * max + 2];

            LCS(dataA, 0, dataA.Length, dataB, 0, dataB.Length, downVector, upVector);
            return CreateDiffs(dataA, dataB);
        }

        private struct SMSRD
        {
            public readonly int x, y; public SMSRD(int x, int y) { this.x = x; this.y = y; }
        }


        // This class represents a range in A or B for the difference between A and B.
        public sealed class Item
        {
            public readonly int StartA; public readonly int StartB;
            public readonly int deletedA; public readonly int insertedB;

            public Item(int startA, int startB, int deletedA, int insertedB)
            {
                StartA = startA;
                StartB = startB;
                this.deletedA = deletedA;
                this.insertedB = insertedB;
            }
        }


        /// <summary>
        /// Finds the middle snake of the current box. Its start point (x,y) splits the problem into
        /// two smaller boxes for LCS.
        /// </summary>
        private static SMSRD SMS(DiffData DataA, int LowerA, int UpperA, DiffData DataB, int LowerB, int UpperB, int[] DownVector, int[] UpVector)
        {
            // Forward and backward furthest reaching path
            int max = DataA.Length + DataB.Length + 1;
            // The vectors cover the vector space -max .. max (see comment in original papers)
            int downK = LowerA - LowerB;
            int upK = UpperA - UpperB;
            int delta = (UpperA - LowerA) - (UpperB - LowerB);
            // When delta is odd, the forward and reverse paths can only meet during a forward
            // step; when it is even, only during a reverse step.
            bool oddDelta = (delta & 1) != 0;
            // The vectors in the publication accepts negative indexes. the vectors implemented here are 0-based
            // and are access using a specific offset: UpOffset UpVector and DownOffset for DownVektor
            int downOffset = max - downK;
            int upOffset = max - upK;

            // the maximum number of steps that the algorithm can use.
            int maxD = ((UpperA - LowerA + UpperB - LowerB) / 2) + 1;

            // Seed values so that the D=0 step starts at LowerA on the forward side and at UpperA
            // on the reverse side.
            DownVector[downOffset + downK + 1] = LowerA;
            UpVector[upOffset + upK - 1] = UpperA;

            for (int D = 0; D <= maxD; D++)
            {
                // Extend the forward path.
                for (int k = downK - D; k <= downK + D; k += 2)
                {
                    // find the only or better starting point
                    int x;
                    if (k == downK - D)
                    {
                        x = DownVector[downOffset + k + 1]; // down
                    }
                    else
                    {
                        x = DownVector[downOffset + k - 1] + 1; // a step to the right
                        if ((k < downK + D) && (DownVector[downOffset + k + 1] >= x))
                            x = DownVector[downOffset + k + 1]; // down
                    }
                    int y = x - k;

                    // find the end of the furthest reaching forward D-path in diagonal k.
                    while ((x < UpperA) && (y < UpperB) && (DataA.data[x] == DataB.data[y]))
                    {
                        x++; y++;
                    }
                    DownVector[downOffset + k] = x;

                    // overlap ?
                    if (oddDelta && (upK - D < k) && (k < upK + D))
                    {
                        if (UpVector[upOffset + k] <= DownVector[downOffset + k])
                        {
                            SMSRD ret = new SMSRD(DownVector[downOffset + k], DownVector[downOffset + k] - k);
                            return (ret);
                        }// if
                    }// if
                }// for k

                // Extend the reverse path.
                for (int k = upK - D; k <= upK + D; k += 2)
                {
                    // find the only or better starting point
                    int x;
                    if (k == upK + D)
                    {
                        x = UpVector[upOffset + k - 1]; // up
                    }
                    else
                    {
                        x = UpVector[upOffset + k + 1] - 1; // left
                        if ((k > upK - D) && (UpVector[upOffset + k - 1] < x))
                            x = UpVector[upOffset + k - 1]; // up
                    } // if
                    int y = x - k;

                    while ((x > LowerA) && (y > LowerB) && (DataA.data[x - 1] == DataB.data[y - 1]))
                    {
                        x--; y--; // diagonal
                    }
                    UpVector[upOffset + k] = x;

                    // overlap ?
                    if (!oddDelta && (downK - D <= k) && (k <= downK + D))
                    {
                        if (UpVector[upOffset + k] <= DownVector[downOffset + k])
                        {
                            SMSRD ret = new SMSRD(DownVector[downOffset + k], DownVector[downOffset + k] - k);
                            return (ret);
                        }// if
                    }// if

                }// for k

            } // for D

            // A meeting point always exists within maxD steps, so reaching this line means the
            // inputs broke an assumption.
            throw new ApplicationException("the algorithm should never come here.");
        }


        /// <summary>
        /// This is the divide-and-conquer implementation of the longest common-subsequence (LCS) 
        /// algorithm.
        /// The published algorithm passes recursively parts of the A and B sequences.
        /// To avoid copying these arrays the lower and upper bounds are passed while the sequences stay constant.
        /// </summary>
        /// <param name="DataA">sequence A</param>
        /// <param name="LowerA">lower bound of the actual range in DataA</param>
        /// <param name="UpperA">upper bound of the actual range in DataA (exclusive)</param>
        /// <param name="DataB">sequence B</param>
        /// <param name="LowerB">lower bound of the actual range in DataB</param>
        /// <param name="UpperB">upper bound of the actual range in DataB (exclusive)</param>
        /// <param name="DownVector">a vector for the (0,0) to (x,y) search. Passed as a parameter for speed reasons.</param>
        /// <param name="UpVector">a vector for the (u,v) to (N,M) search. Passed as a parameter for speed reasons.</param>
        private static void LCS(DiffData DataA, int LowerA, int UpperA, DiffData DataB, int LowerB, int UpperB, int[] DownVector, int[] UpVector)
        {
            // Fast walk through equal lines at the start
            while (LowerA < UpperA && LowerB < UpperB && DataA.data[LowerA] == DataB.data[LowerB])
            {
                LowerA++; LowerB++;
            }

            // Fast walk through equal lines at the end
            while (LowerA < UpperA && LowerB < UpperB && DataA.data[UpperA - 1] == DataB.data[UpperB - 1])
            {
                --UpperA; --UpperB;
            }

            // When one side is empty, everything left on the other side is inserted or deleted.
            if (LowerA == UpperA)
            {
                // mark as inserted lines.
                while (LowerB < UpperB)
                    DataB.modified[LowerB++] = true;

            }
            else if (LowerB == UpperB)
            {
                // mark as deleted lines.
                while (LowerA < UpperA)
                    DataA.modified[LowerA++] = true;
            }
            else
            {
                // Find the middle snake and length of an optimal path for A and B
                SMSRD smsrd = SMS(DataA, LowerA, UpperA, DataB, LowerB, UpperB, DownVector, UpVector);

                // The path is from LowerX to (x,y) and (x,y) to UpperX
                LCS(DataA, LowerA, smsrd.x, DataB, LowerB, smsrd.y, DownVector, UpVector);
                LCS(DataA, smsrd.x, UpperA, DataB, smsrd.y, UpperB, DownVector, UpVector);
            }
        }

        /// <summary>
        /// Scan the tables of which lines are inserted and deleted,
        /// producing an edit script in forward order.
        /// </summary>
        private static List<Item> CreateDiffs(DiffData dataA, DiffData dataB)
        {
            List<Item> a = new List<Item>();

            int lineA = 0;
            int lineB = 0;
            while (lineA < dataA.Length || lineB < dataB.Length)
            {
                if ((lineA < dataA.Length) && (!dataA.modified[lineA])
                  && (lineB < dataB.Length) && (!dataB.modified[lineB]))
                {
                    // equal lines
                    lineA++;
                    lineB++;

                }
                else
                {
                    // maybe deleted and/or inserted lines
                    int startA = lineA;
                    int startB = lineB;

                    // Once B is exhausted, the rest of A counts as deleted even if not marked, and
                    // the loop below does the same for B.
                    while (lineA < dataA.Length && (lineB >= dataB.Length || dataA.modified[lineA]))
                        lineA++;

                    while (lineB < dataB.Length && (lineA >= dataA.Length || dataB.modified[lineB]))
                        lineB++;

                    if ((startA < lineA) || (startB < lineB))
                    {
                        // store a new difference-item
                        a.Add(new Item(startA, startB, lineA - startA, lineB - startB));
                    }
                }
            }

            return a;
        }
    }



    /// <summary>Data on one input file being compared.
    /// </summary>  
    internal sealed class DiffData
    {
        /// <summary>Number of elements (lines).</summary>
        internal readonly int Length;

        /// <summary>Buffer of numbers that will be compared.</summary>
        internal readonly int[] data;

        internal readonly bool[] modified;

        internal DiffData(int[] initData)
        {
            data = initData;
            Length = initData.Length;
            // Two spare slots beyond Length. Only indices below Length are ever written.
            modified = new bool[Length + 2];
        }
    }
}
