/*
 * Rewrites the token stream of any script whose path contains /Singletons/SteamNetwork.gd.
 * ShouldRun turns backslashes into slashes first, so either path separator matches. Modify copies
 * tokens into a new list. At each connectP2P( call whose last argument is an empty array literal,
 * it splices the tokens from Options in place of that literal. Every other token passes through
 * unchanged, and one log line reports how many calls were patched or skipped.
 */
using GDWeave;
using GDWeave.Godot;
using GDWeave.Godot.Variants;
using GDWeave.Modding;
using Serilog;

namespace JoinCrashFix;

public class Mod : IMod
{
	/// <summary>
	/// The mod's logger is handed to the script mod, so its results show in this mod's log.
	/// </summary>
	public Mod(IModInterface modInterface) =>
		modInterface.RegisterScriptMod(new ConnectOptionsFix(modInterface.Logger));

	public void Dispose() { }
}

public class ConnectOptionsFix(ILogger logger) : IScriptMod
{
	/// <summary>Number of entries written into the options array.</summary>
	private const int OptionCount = 8;

	private const long TimeoutInitial = 24;
	private const long TypeInt32 = 1;
	private const long TimeoutMs = 10_000;

	public bool ShouldRun(string path) =>
		path.Replace('\\', '/').Contains("/Singletons/SteamNetwork.gd");

	public IEnumerable<Token> Modify(string path, IEnumerable<Token> tokens)
	{
		List<Token> tokens_list = [.. tokens];
		// Each patch swaps 2 tokens for 65: two outer brackets, 8 entries of 7 tokens and 7
		// commas. That is 63 more per patch, so a second patch grows the list past this starting
		// size.
		List<Token> modified = new(tokens_list.Count + 64);

		int patched = 0;
		int skipped = 0;
		for (int i = 0; i < tokens_list.Count; i++)
		{
			if (tokens_list[i] is IdentifierToken { Name: "connectP2P" }
				&& i + 1 < tokens_list.Count
				&& tokens_list[i + 1].Type == TokenType.ParenthesisOpen)
			{
				// Find the call's closing paren and its last top-level comma.
				int lastComma = -1;
				int parenClose = -1;
				// One depth counter covers all bracket kinds. It reaches 1 at the call's own '(',
				// so only commas between top-level arguments are recorded, not those inside nested
				// arrays or calls.
				int depth = 0;
				bool done = false;
				for (int j = i + 1; j < tokens_list.Count && !done; j++)
				{
					switch (tokens_list[j].Type)
					{
						case TokenType.ParenthesisOpen:
						case TokenType.BracketOpen:
						case TokenType.CurlyBracketOpen:
							depth++;
							break;
						case TokenType.ParenthesisClose:
						case TokenType.BracketClose:
						case TokenType.CurlyBracketClose:
							depth--;
							// Returning to depth 0 marks the closer that matches the call's
							// opening paren.
							if (depth == 0)
							{
								parenClose = j;
								done = true;
							}
							break;
						case TokenType.Comma when depth == 1:
							lastComma = j;
							break;
						case TokenType.Newline when depth == 0:
							done = true;
							break;
					}
				}
				// Only calls whose last argument is an empty array literal `[]` are patched;
				// anything else is left alone.
				bool isEmptyArrayLiteral = parenClose - lastComma == 3
					&& tokens_list[lastComma + 1].Type == TokenType.BracketOpen
					&& tokens_list[lastComma + 2].Type == TokenType.BracketClose;
				// For connectP2P(id, []) the tokens after the last comma are '[', ']' and ')', so
				// parenClose - lastComma is 3.
				if (parenClose <= 0 || lastComma <= 0 || !isEmptyArrayLiteral)
				{
					skipped++;
					// Only the identifier is copied here. The loop then moves on one token, so the
					// rest of the call is copied unchanged.
					modified.Add(tokens_list[i]);
					continue;
				}

				// Keep the call's text as-is up to the last comma.
				for (int j = i; j <= lastComma; j++)
					modified.Add(tokens_list[j]);
				// The filled options array replaces `[]`.
				modified.AddRange(Options());
				// The call's original `)` closes it again after the new array.
				modified.Add(tokens_list[parenClose]);
				// Resume outputting after the original `)`.
				i = parenClose;
				patched++;
				continue;
			}
			modified.Add(tokens_list[i]);
		}

		// The warning also covers scripts that contain no connectP2P call at all.
		if (patched > 0)
			logger.Information("[JoinCrashFix] connectP2P now gets {Count} valid options ({Patched} place(s) patched) in {Path}",
				OptionCount, patched, path);
		else
			logger.Warning("[JoinCrashFix] could not find Steam.connectP2P(..., []) in {Path} ({Skipped} other call(s) left alone): " +
				"the game or another mod changed it, so the join crash fix is NOT active", path, skipped);

		return modified;
	}

	/// <summary>An array of <see cref="OptionCount"/> entries, each `[24, 1, 10000]`.</summary>
	private static IEnumerable<Token> Options()
	{
		yield return new Token(TokenType.BracketOpen); // outer array
		// Commas go only between entries, so the array gets 8 entries and 7 separators.
		for (int i = 0; i < OptionCount; i++)
		{
			if (i > 0) yield return new Token(TokenType.Comma);
			yield return new Token(TokenType.BracketOpen); // entry
			yield return new ConstantToken(new IntVariant(TimeoutInitial));
			yield return new Token(TokenType.Comma);
			yield return new ConstantToken(new IntVariant(TypeInt32));
			yield return new Token(TokenType.Comma);
			yield return new ConstantToken(new IntVariant(TimeoutMs));
			yield return new Token(TokenType.BracketClose);
		}
		yield return new Token(TokenType.BracketClose); // outer array
	}
}
