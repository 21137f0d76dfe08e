// Stand-in for GDWeave, the game's mod loader: the values that constant tokens hold.
namespace GDWeave.Godot.Variants;

public abstract class Variant;

public class IntVariant(long value) : Variant
{
	public override string ToString() => value.ToString();
}
