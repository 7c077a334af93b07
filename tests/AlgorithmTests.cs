/*
 * Xunit tests that pin down the library's algorithms with small inputs whose expected values can
 * be traced by hand. They cover the diff engine and the longest-common-subsequence finder, the
 * three-way list merge with its order, delete and duplicate rules, a variable-length hidden Markov
 * model, a graph with killable nodes, a best-items sorter and the list helpers. All the merge
 * tests go through one helper. It parses a compact "key=value" spec for each side and renders the
 * merged list back in that same form, so expectations read as plain strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PtxUtils.Tests
{
	public class DiffAndLcsTests
	{
		[Fact]
		public void Diff_GivesEditScript()
		{
			var a = "a b c d e".Split(' ');
			var b = "a x c d f g".Split(' ');
			var items = DiffEngine.Diff(a, b);
			// Each item is StartA,StartB,deletedA,insertedB. "b" at index 1 is replaced by "x" at
			// index 1, giving 1,1,1,1. "c d" match. "e" at index 4 is replaced by "f g" at index
			// 4, giving 4,4,1,2.
			Assert.Equal(new[] { "1,1,1,1", "4,4,1,2" },
				items.Select(i => $"{i.StartA},{i.StartB},{i.deletedA},{i.insertedB}"));
			// Identical sequences give no edit items at all. An empty A gives one item that
			// inserts all six words of b.
			Assert.Empty(DiffEngine.Diff(a, a));
			var all = Assert.Single(DiffEngine.Diff(new string[0], b));
			Assert.Equal(6, all.insertedB);
		}

		[Fact]
		public void Lcs_MatchesAndMinusOneEntries()
		{
			var finder = new LongestCommonSubsequenceFinder<char, string>();
			var result = finder.Find("abcde".ToList(), new List<string> { "x", "b", "d", "e" },
				(c, s) => c.ToString() == s);
			// For each item of A, Find gives the index of its match in B, or -1. "a" has no match;
			// "b" matches index 1; "c" has none; "d" matches 2; "e" matches 3.
			Assert.Equal(new[] { -1, 1, -1, 2, 3 }, result);
			// Items of A after the last match are not listed.
			Assert.Equal(new[] { -1, 0 }, finder.Find("ab".ToList(), new List<string> { "b", "z" }, (c, s) => c.ToString() == s).Take(2));
		}
	}

	public class MergeTests
	{
		/// <summary>
		/// Equals compares both Key and Value, so a merged item equals an expected one only when
		/// the value also agrees. The hash uses Key alone, which still matches for equal items.
		/// </summary>
		private class Item
		{
			public string Key;
			public string Value;
			public override bool Equals(object obj) => obj is Item i && i.Key == Key && i.Value == Value;
			public override int GetHashCode() => Key.GetHashCode();
			/// <summary>
			/// Renders an item as key=value, so an item with no value shows as "a=" in the expected
			/// strings.
			/// </summary>
			public override string ToString() => Key + "=" + Value;
		}

		/// <summary>
		/// Empty entries are dropped, so "" gives an empty list (used as an empty parent). A bare
		/// "a" gets Value "".
		/// </summary>
		private static List<Item> Items(string spec) =>
			spec.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(s => s.Split('=')).Select(p => new Item { Key = p[0], Value = p.Length > 1 ? p[1] : "" }).ToList();

		private static string Merge(string mine, string theirs, string parent, MergeUtils.MergeOrderRules rule,
			bool deletesPreferred = false, Action<Item, Item> mergeDuplicates = null)
		{
			// The merge lambda is called for an item changed on both sides, or changed on one side
			// and deleted on the other. It takes mine ?? theirs for the key because either side
			// may be null there. Keys are compared ordinally.
			var result = MergeUtils.MergeLists<string, Item>(Items(mine), Items(theirs), Items(parent), i => i.Key,
				(m, t, p) => new Item { Key = (m ?? t).Key, Value = "merged" }, StringComparer.Ordinal, true, rule,
				mergeDuplicates, deletesPreferred);
			return string.Join(" ", result);
		}

		[Fact]
		public void MergeLists_CombinesBothSidesChanges()
		{
			// Mine added d and theirs changed b to 2, so both changes land: a= b=2 c= d=.
			Assert.Equal("a= b=2 c= d=", Merge("a b c d", "a b=2 c", "a b c", MergeUtils.MergeOrderRules.Loose));
			// Only mine changed a, so a=1 is taken as is. Both changed b differently, so the merge
			// lambda gives b=merged.
			Assert.Equal("a=1 b=merged", Merge("a=1 b=x", "a b=y", "a b", MergeUtils.MergeOrderRules.Loose));
		}

		[Fact]
		public void MergeLists_OrderRules()
		{
			// Loose keeps their order when only they reordered.
			Assert.Equal("c= a= b=", Merge("a b c", "c a b", "a b c", MergeUtils.MergeOrderRules.Loose));
			// Strict also accepts a reorder made by one side only.
			Assert.Equal("c= a= b=", Merge("a b c", "c a b", "a b c", MergeUtils.MergeOrderRules.Strict));
			// Both reordered differently: Strict refuses, Loose keeps mine.
			Assert.Equal("b= a= c=", Merge("b a c", "c a b", "a b c", MergeUtils.MergeOrderRules.Loose));
			Assert.Throws<MergeOrderConflictException>(() => Merge("b a c", "c a b", "a b c", MergeUtils.MergeOrderRules.Strict));
			// Both added items: Strict refuses unless the orders are identical.
			Assert.Throws<MergeOrderConflictException>(() => Merge("a x b", "a b y", "a b", MergeUtils.MergeOrderRules.Strict));
			// Additions made identically on both sides pass Strict.
			Assert.Equal("a= x= b=", Merge("a x b", "a x b", "a b", MergeUtils.MergeOrderRules.Strict));
			// With an empty parent, Sorted gives the union of both sides ordered by key under the
			// ordinal comparer.
			Assert.Equal("a= b= c= d=", Merge("d b", "c a", "", MergeUtils.MergeOrderRules.Sorted));
		}

		[Fact]
		public void MergeLists_DeletesAgainstChanges()
		{
			// I deleted b, they changed it: the change is merged back unless deletes are preferred.
			Assert.Equal("a= b=merged", Merge("a", "a b=2", "a b", MergeUtils.MergeOrderRules.Loose));
			// The last argument prefers deletes, so the changed b is dropped instead of merged
			// back.
			Assert.Equal("a=", Merge("a", "a b=2", "a b", MergeUtils.MergeOrderRules.Loose, true));
			// A delete against an unchanged item wins.
			Assert.Equal("a=", Merge("a", "a b", "a b", MergeUtils.MergeOrderRules.Loose));
			// Theirs deleted a while mine changed it. The lambda runs with a null theirs, and a
			// keeps its place before b.
			Assert.Equal("a=merged b=", Merge("a=2 b", "b", "a b", MergeUtils.MergeOrderRules.Loose));
		}

		[Fact]
		public void MergeLists_Duplicates()
		{
			// A key repeated in one list throws when no duplicate handler is given.
			Assert.Throws<MergeDuplicateKeyException>(() => Merge("a a", "a", "a", MergeUtils.MergeOrderRules.Loose));
			var folded = new List<string>();
			// With a handler, the first a=1 is kept and the later a=2 is handed over as the second
			// argument, which folded records.
			Assert.Equal("a=1", Merge("a=1 a=2", "a=1", "a", MergeUtils.MergeOrderRules.Loose, false, (first, later) => folded.Add(later.Value)));
			Assert.Equal(new[] { "2" }, folded);
			// A repeated key is merged once, and what follows its first place is kept.
			Assert.Equal("a=1", Merge("a=1 a=2", "a=1 a=2", "a", MergeUtils.MergeOrderRules.Strict, false, (first, later) => { }));
			Assert.Equal("a= z=", Merge("a", "a z z", "a", MergeUtils.MergeOrderRules.Loose, false, (first, later) => { }));
			Assert.Equal("a= z=", Merge("b a", "a z a", "a b", MergeUtils.MergeOrderRules.Loose, false, (first, later) => { }));
		}
	}

	/// <summary>
	/// Row i of the first array plus End[i] sums to 1, as in 0.6 + 0.2 + 0.2, and each row of the
	/// second array sums to 1.
	/// </summary>
	public class VarLenHmmTests
	{
		// Two states; state 0 mostly emits output 0, state 1 mostly output 1; all outputs one input long.
		private static VarLenHMM Model() => new VarLenHMM(
			new[,] { { 0.6, 0.2 }, { 0.2, 0.6 } },
			new[,] { { 0.9, 0.1 }, { 0.2, 0.8 } },
			new[] { 1, 1 },
			new[] { 0.5, 0.5 },
			new[] { 0.2, 0.2 });

		/// <summary>
		/// Wraps each output in a one-element array, matching the model's output length of 1.
		/// </summary>
		private static int[][] Seq(params int[] outputs) => outputs.Select(o => new[] { o }).ToArray();

		[Fact]
		public void FindBestSeq_GivesMostLikelyStatesAndProbability()
		{
			var hmm = Model();
			var p = hmm.FindBestSeq(Seq(0, 0, 1), out var states, out var outputs);
			// Path 0,0,1 wins. Staying in state 0 for the last step would give 0.6 * 0.1 instead
			// of 0.2 * 0.8.
			Assert.Equal(new[] { 0, 0, 1 }, states);
			Assert.Equal(new[] { 0, 0, 1 }, outputs);
			// 0.5*0.9 * 0.6*0.9 * 0.2*0.8 * end 0.2
			Assert.Equal(0.5 * 0.9 * 0.6 * 0.9 * 0.2 * 0.8 * 0.2, p, 12);
		}

		[Fact]
		public void CalcProb_SumsAllPaths()
		{
			var hmm = Model();
			double expected = 0;
			// Sums all four two-state paths by brute force: start, emit, transition, emit, end.
			// CalcProb must give this total to 12 digits.
			for (var x0 = 0; x0 < 2; x0++)
				for (var x1 = 0; x1 < 2; x1++)
					expected += hmm.Start[x0] * hmm.B[x0, 0] * hmm.A[x0, x1] * hmm.B[x1, 1] * hmm.End[x1];
			Assert.Equal(expected, hmm.CalcProb(Seq(0, 1)), 12);
		}

		[Fact]
		public void Train_MovesProbabilitiesTowardTheData()
		{
			var hmm = Model();
			var data = Seq(1, 1, 1, 1);
			var before = hmm.CalcProb(data);
			hmm.Train(new List<int[][]> { data }, new List<int[][]> { data });
			Assert.True(hmm.CalcProb(data) > before);
			// Training on a sequence of only output 1 raises its probability and pushes the start
			// probability of state 1, which favours output 1, above 0.5.
			Assert.True(hmm.Start[1] > 0.5);
		}

		[Fact]
		public void Setup_NormalizesRowsWithEnd()
		{
			var hmm = new VarLenHMM();
			// Raw weights are normalised row by row. A row 3 plus End 1 gives 0.75 and 0.25; B row
			// 1,3 gives 0.25 and 0.75; a single start weight of 2 gives 1.0.
			hmm.Setup(2, 1, new[,] { { 3.0 } }, new[,] { { 1.0, 3.0 } }, new[] { 1, 1 }, new[] { 2.0 }, new[] { 1.0 });
			Assert.Equal(0.75, hmm.A[0, 0]);
			Assert.Equal(0.25, hmm.End[0]);
			Assert.Equal(0.75, hmm.B[0, 1]);
			Assert.Equal(1.0, hmm.Start[0]);
			// With one state, every generated state is 0.
			Assert.All(hmm.GenerateStateSeq(), s => Assert.Equal(0, s));
		}
	}

	public class GraphAndSortTests
	{
		[Fact]
		public void Graph_NodesEdgesAndKill()
		{
			var graph = new Graph();
			graph.AddEdge("a", "b");
			graph.AddEdge("b", "a");
			graph.AddEdge("b", "c");
			// AddEdge by name creates nodes on first use, so three names give three nodes.
			Assert.Equal(3, graph.NodeCount);
			var b = graph.LookupNode("b");
			Assert.Same(b, graph[b.Id]);
			Assert.Equal(2, b.Edges.Count);
			Assert.Equal(2, b.LiveEdgeCount);
			// Killing a node twice is harmless. Afterwards, b's edge to the dead a no longer
			// counts as live.
			graph.LookupNode("a").Kill();
			graph.LookupNode("a").Kill();
			Assert.Equal(1, b.LiveEdgeCount);
			Assert.Null(graph.LookupNode("d"));
			// An edge to a dead node is not live.
			graph.AddEdge(graph.LookupNode("a").Id, graph.LookupNode("c").Id);
			// c keeps its one live edge with b. The new edge touches the dead a, so it adds
			// nothing live, and adding an edge by Id creates no node.
			Assert.Equal(1, graph.LookupNode("c").LiveEdgeCount);
			Assert.Equal(3, graph.NodeCount);
		}

		private class Scored : IComparable<Scored>
		{
			public int Score;
			public string Name;
			/// <summary>
			/// Orders by Score alone, so Name is only there to tell ties apart.
			/// </summary>
			public int CompareTo(Scored other) => Score.CompareTo(other.Score);
		}

		[Fact]
		public void BestItemsSorter_KeepsBestInOrderAndEarlierTies()
		{
			var sorter = new BestItemsSorter<Scored>(3);
			foreach (var (score, name) in new[] { (1, "a"), (5, "b"), (3, "c"), (5, "d"), (2, "e"), (3, "f") })
				sorter.AddIfBetter(new Scored { Score = score, Name = name });
			// With room for three, the scores 5, 5 and 3 win. Among ties the earlier item stays
			// ahead: b before d, and c keeps its place over the later f.
			Assert.Equal(new[] { "b", "d", "c" }, sorter.BestItems.Select(s => s.Name));
		}

		[Fact]
		public void ListUtils_Helpers()
		{
			// Input is sorted first, then consecutive runs collapse: 1,2,3 becomes 1-3.
			Assert.Equal("1-3, 6-7, 9", ListUtils.CreateRangeString(new[] { 9, 1, 2, 3, 6, 7 }, i => i.ToString()));
			// A limit of 2 shows two entries and then "..." for the rest.
			Assert.Equal("1, 3...", ListUtils.CreateRangeString(new[] { 1, 3, 5 }, 2, i => i.ToString()));
			Assert.Equal("", ListUtils.CreateRangeString(new int[0], i => i.ToString()));
			Assert.True(ListUtils.ListsContainSameValues(new List<int> { 1, 2 }, new List<int> { 2, 1 }));
			Assert.False(ListUtils.ListsContainSameValues(new List<int> { 1 }, null));
			var list = new List<int> { 1, 4 };
			// This AddRange overload inserts at index 1, between 1 and 4.
			list.AddRange(1, new[] { 2, 3 });
			Assert.Equal(new[] { 1, 2, 3, 4 }, list);
			// The comparer makes key matching case-insensitive, and order does not matter.
			Assert.True(new[] { "a", "B" }.KeyedSetsEqual(new[] { "b", "A" }, StringComparer.OrdinalIgnoreCase));
			Assert.False(new[] { "a" }.KeyedSetsEqual(new[] { "b" }));
			Assert.Throws<ArgumentNullException>(() => ListUtils.KeyedSetsEqual(null, new string[0]));
		}
	}
}
