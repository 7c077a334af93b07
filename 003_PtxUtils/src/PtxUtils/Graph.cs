using System;
using System.Collections;

namespace PtxUtils
{
	/// <summary>
	/// Graph encapsulates a set of nodes and edges.
	/// Each node contains some data.
	/// </summary>
	public class Graph
	{
		/// <summary>
		/// Ids are assigned in creation order and equal the index in nodes.
		/// </summary>
		public sealed class Node
		{
			internal Node(int id, object item)
			{
				Id = id;
				Item = item;
				Alive = true;
				liveEdgeCount = 0;
			}

			public readonly int Id;
			public readonly object Item;

			internal ArrayList edges;
			/// <summary>
			/// A node with no edges returns a fresh empty list, so adding to it does not attach an
			/// edge.
			/// </summary>
			public ArrayList Edges { get {return edges == null ? new ArrayList() : edges; } }

			public bool Alive { get; private set; }

			/// <summary>
			/// Counts neighbours that are still alive. Kill decrements this count on each
			/// neighbour.
			/// </summary>
			public int liveEdgeCount;
			public int LiveEdgeCount { get { return liveEdgeCount; } }

			public void Kill()
			{
				if (!Alive)
					return;
				if (edges != null)
					foreach (Node node in edges)
						node.liveEdgeCount -= 1;
				Alive = false;
			}
		}

		private sealed class Edge
		{
			public readonly int A;
			public readonly int B;

			public Edge(int a, int b)
			{
				A = a;
				B = b;
			}

			public override bool Equals(object obj)
			{
				Edge edge = obj as Edge;
				return edge != null && edge.A == A && edge.B == B;
			}

			public override int GetHashCode()
			{
				// An id at or above 65536 overlaps the other id's bits, which only affects
				// hashing; Equals still compares exactly.
				return (A << 16) | B;
			}
		}

		readonly ArrayList nodes;
		readonly Hashtable edges;
		readonly Hashtable itemToNode;

		public Graph()
		{
			nodes = new ArrayList();
			edges = new Hashtable();
			itemToNode = new Hashtable();
		}

		public Graph(int capacity)
		{
			nodes = new ArrayList(capacity);
			edges = new Hashtable(capacity);
			itemToNode = new Hashtable(capacity);
		}

		public int NodeCount
		{
			get { return nodes.Count; }
		}

		public Node LookupNode(object item)
		{
			return (Node) itemToNode[item];
		}

		/// <summary>
		/// Throws if id is not an existing node index.
		/// </summary>
		public Node this[int id]
		{
			get { return (Node) nodes[id]; }
		}

		/// <summary>
		/// Creates and registers a node for an unseen item, so reading through this indexer can
		/// grow the graph.
		/// </summary>
		public Node this[object item]
		{
			get
			{
				var node = (Node) itemToNode[item];
				if (node == null) {
					node = new Node(nodes.Count, item);
					nodes.Add(node);
					itemToNode[item] = node;
				}

				return node;
			}
		}

		/// <summary>
		/// Adds a new edge if it doesn't already exist.
		/// </summary>
		public void AddEdge(int id1, int id2)
		{
			// The ids are normalised so that (a,b) and (b,a) are the same undirected edge.
			int a = id1 > id2 ? id2 : id1;
			int b = id1 > id2 ? id1 : id2;
			var e = new Edge(a, b);
			if (edges.Contains(e))
				return;

			edges.Add(e, e);
			Node na = this[a];
			// An int argument selects the int indexer, so this is the node with that id.
			Node nb = this[b];

			if (na.edges == null)
				na.edges = new ArrayList(3);
			na.edges.Add(nb);
			na.liveEdgeCount += nb.Alive ? 1 : 0;

			if (nb.edges == null)
				nb.edges = new ArrayList(3);
			nb.edges.Add(na);
			nb.liveEdgeCount += na.Alive ? 1 : 0;
		}

		/// <summary>
		/// Adds a new edge if it doesn't already exist.
		/// </summary>
		public void AddEdge(object item1, object item2)
		{
			// Nodes for either item are created on demand before the edge is added.
			AddEdge(this[item1].Id, this[item2].Id);
		}
	}
}
