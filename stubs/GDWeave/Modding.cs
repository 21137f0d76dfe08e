// Stand-in for GDWeave, the game's mod loader: what a script mod is.
using GDWeave.Godot;

namespace GDWeave.Modding;

public interface IScriptMod
{
	bool ShouldRun(string path);
	IEnumerable<Token> Modify(string path, IEnumerable<Token> tokens);
}
