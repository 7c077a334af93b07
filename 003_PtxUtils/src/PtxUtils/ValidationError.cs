/*
 * Pairs a validation message with the XML node it concerns. On first use it builds a
 * slash-separated path from that node's element and attribute local names and caches it. Equality,
 * hashing and ToString all rely on that path together with the message.
 */
using System;
using System.Text;
using System.Xml.XPath;

namespace PtxUtils
{
	public class ValidationError
	{
		public readonly string Message;
		public readonly XPathNavigator Node;
		private string xpath;

		public ValidationError(string message, XPathNavigator node)
		{
			Message = message;
			Node = node;
		}


		public string XPath
		{
			get
			{
				// Without a Node the path stays null. Two node-less errors with the same message
				// are therefore equal.
				if (xpath != null || Node == null)
					return xpath;

				// The walk moves a clone, so Node keeps pointing at the node in error.
				var node = Node.Clone();
				var bldr = new StringBuilder();
				do
				{
					switch (node.NodeType)
					{
						case XPathNodeType.Element:
							// Prepending while walking up builds the path root first. For example,
							// attribute id on element b under a gives "/a/b/@id". Root and text
							// nodes add nothing, and no sibling index is written.
							bldr.Insert(0, "/" + node.LocalName);
							break;
						case XPathNodeType.Attribute:
							bldr.Insert(0, "/@" + node.LocalName);
							break;
					}
				} while(node.MoveToParent());
				xpath = bldr.ToString();
				return xpath;
			}
		}

		public override bool Equals(object obj)
		{
			// Equal errors have the same path and message.
			var other = obj as ValidationError;
			return other != null && other.XPath == XPath && other.Message == Message;
		}

		public override int GetHashCode()
		{
			// A null or empty path hashes like "", which keeps the hash consistent with Equals.
			return (!string.IsNullOrEmpty(XPath) ? XPath.GetHashCode() : "".GetHashCode()) ^ Message.GetHashCode();
		}

		public override string ToString()
		{
			return String.Format("{0}: {1}", XPath, Message);
		}
	}
}
