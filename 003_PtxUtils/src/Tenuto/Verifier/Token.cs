using Tenuto.Grammar;

namespace Tenuto.Verifier
{
	/// <summary> Token object takes care of the transition of the state. This might
	/// look odd, since the reader has a lot of trnasition methods
	/// (e.g., <code> startElement </code>). It implements the AST-traversing part of
	/// the algorithm suggested in Appendix I of the specification.
	/// 
	/// 
	/// </summary>
	public interface Token
	{
		/// <summary>
		/// The overloads dispatch on the expression type; text gets its own method because it takes
		/// no expression.
		/// </summary>
		bool Accepts(ListExp exp);
		bool Accepts(ElementExp exp);
		bool Accepts(AttributeExp exp);
		bool Accepts(DataExp exp);
		bool Accepts(ValueExp exp);
		bool AcceptsText();
	}
}
