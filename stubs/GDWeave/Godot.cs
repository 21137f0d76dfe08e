// Stand-in for GDWeave, the game's mod loader: the tokens of a game script.
using GDWeave.Godot.Variants;

namespace GDWeave.Godot;

public enum TokenType
{
	ParenthesisOpen, ParenthesisClose, BracketOpen, BracketClose, CurlyBracketOpen, CurlyBracketClose,
	Comma, Period, Colon, OpAssign, Newline, Identifier, Constant,
}

/// <param name="indent">For a line break, the tabs that start the next line.</param>
public class Token(TokenType type, int indent = 0)
{
	/// <summary>The text of the first token types, in their order.</summary>
	internal const string Symbols = "()[]{},.:=";

	public TokenType Type => type;

	public override string ToString() =>
		type == TokenType.Newline ? "\n" + new string('\t', indent) : Symbols[(int)type].ToString();
}

public class IdentifierToken(string name) : Token(TokenType.Identifier)
{
	public string Name => name;

	public override string ToString() => name;
}

public class ConstantToken(Variant value) : Token(TokenType.Constant)
{
	public override string ToString() => value.ToString()!;
}
