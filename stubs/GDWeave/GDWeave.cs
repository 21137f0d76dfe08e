// Stand-in for GDWeave, the game's mod loader: the mod's side of it, and scripts as text.
using System.Text;
using System.Text.RegularExpressions;
using GDWeave.Godot;
using GDWeave.Godot.Variants;
using GDWeave.Modding;
using Serilog;

namespace GDWeave;

public interface IMod : IDisposable;

public interface IModInterface
{
	ILogger Logger { get; }
	void RegisterScriptMod(IScriptMod scriptMod);
}

/// <summary>What the loader hands a mod: its logger, and the registry of its script mods.</summary>
public class ModInterface(ILogger logger) : IModInterface
{
	private readonly List<IScriptMod> scriptMods = [];

	public ILogger Logger => logger;

	public void RegisterScriptMod(IScriptMod scriptMod) => scriptMods.Add(scriptMod);

	/// <summary>Runs each script mod that wants this script on it in turn, as the game loads it.</summary>
	public IEnumerable<Token> Run(string path, IEnumerable<Token> tokens) =>
		scriptMods.Where(scriptMod => scriptMod.ShouldRun(path))
			.Aggregate(tokens, (current, scriptMod) => scriptMod.Modify(path, current));
}

/// <summary>Reads a script's text into tokens and writes tokens back as text.</summary>
public static class Script
{
	public static List<Token> Read(string text) =>
	[.. Regex.Matches(text, @"\n\t*|\d+|\w+|\S").Select(Token (match) => match.Value[0] switch
	{
		// The next line's indent goes with the line break, so that it is written back.
		'\n' => new Token(TokenType.Newline, match.Length - 1),
		var c when char.IsAsciiDigit(c) => new ConstantToken(new IntVariant(long.Parse(match.Value))),
		var c when Token.Symbols.Contains(c) => new Token((TokenType)Token.Symbols.IndexOf(c)),
		var c when char.IsLetter(c) || c == '_' => new IdentifierToken(match.Value),
		var c => throw new FormatException($"cannot read '{c}'"),
	})];

	public static string Write(IEnumerable<Token> tokens)
	{
		StringBuilder text = new();
		Token? last = null;
		foreach (var token in tokens)
		{
			// A space after a comma and between two words, so that the words stay apart.
			if (last?.Type == TokenType.Comma || last is IdentifierToken or ConstantToken && token is IdentifierToken or ConstantToken)
				text.Append(' ');
			text.Append(token);
			last = token;
		}
		return text.ToString();
	}
}
