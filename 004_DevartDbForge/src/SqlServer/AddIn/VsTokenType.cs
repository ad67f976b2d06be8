using System.Runtime.InteropServices;

namespace Devart.DbForge.SqlServer.AddIn {

	/// <summary>
	/// COM-visible; the numeric values cross the COM boundary and must not change.
	/// </summary>
	[ComVisible(true)]
	public enum VsTokenType {
		/// <summary>
		/// TokenType Unknown.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// TokenType Text.
		/// </summary>
		Text = 1,

		/// <summary>
		/// TokenType Keyword.
		/// </summary>
		Keyword = 2,

		/// <summary>
		/// TokenType Identifier.
		/// </summary>
		Identifier = 3,

		/// <summary>
		/// TokenType String.
		/// </summary>
		String = 4,

		/// <summary>
		/// TokenType Literal.
		/// </summary>
		Literal = 5,

		/// <summary>
		/// TokenType Operator.
		/// </summary>
		Operator = 6,

		/// <summary>
		/// TokenType Delimiter.
		/// </summary>
		Delimiter = 7,

		/// <summary>
		/// TokenType WhiteSpace.
		/// </summary>
		WhiteSpace = 8,

		/// <summary>
		/// TokenType LineComment.
		/// </summary>
		LineComment = 9,

		/// <summary>
		/// TokenType Comment.
		/// </summary>
		Comment = 10,
	}
}
