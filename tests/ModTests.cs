// The mod's jobs, run on scripts as the loader runs it.
using GDWeave;
using JoinCrashFix;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace JoinCrashFix.Tests;

/// <summary>
/// Implements ILogEventSink so that the mod's logger writes its events into this test's own list.
/// </summary>
public class ModTests : ILogEventSink
{
	private const string GamePath = "res://Scenes/Singletons/SteamNetwork.gd";
	private readonly List<LogEvent> events = [];

	void ILogEventSink.Emit(LogEvent logEvent) => events.Add(logEvent);

	private string Load(string path, string script)
	{
		var host = new ModInterface(new LoggerConfiguration().WriteTo.Sink(this).CreateLogger());
		// Script.Write enumerates the lazy Run result inside this using scope, so every Modify
		// call happens before the mod is disposed.
		using var mod = new Mod(host);
		return Script.Write(host.Run(path, Script.Read(script)));
	}

	/// <summary>
	/// Assert.Single fails unless exactly one event has this level, then returns that event's
	/// property as rendered text, such as "2".
	/// </summary>
	private string Logged(LogEventLevel level, string property) =>
		Assert.Single(events, e => e.Level == level).Properties[property].ToString();

	[Fact]
	public void PatchesEveryEmptyOptionsArray()
	{
		var options = "[" + string.Join(", ", Enumerable.Repeat("[24, 1, 10000]", 8)) + "]";
		// The [] nested inside f(a, []) is expected to stay as it is, so two arrays are patched.
		var script = "func _join(id):\n\tSteam.connectP2P(id, 0, [])\n\tSteam.connectP2P(f(a, []), [])\n";

		Assert.Equal($"func _join(id):\n\tSteam.connectP2P(id, 0, {options})\n\tSteam.connectP2P(f(a, []), {options})\n",
			Load(GamePath, script));
		Assert.Equal("2", Logged(LogEventLevel.Information, "Patched"));
		Assert.Equal("8", Logged(LogEventLevel.Information, "Count"));
	}

	[Theory]
	[InlineData(@"C:\game\Scenes\Singletons\SteamNetwork.gd", true)]
	[InlineData("res://Scenes/Singletons/Network.gd", false)]
	public void RunsOnlyOnTheNetworkScript(string path, bool patched)
	{
		const string script = "Steam.connectP2P(id, [])";

		Assert.Equal(!patched, Load(path, script) == script);
		// On the other path, not even a warning is logged.
		Assert.Equal(patched ? 1 : 0, events.Count);
	}

	[Theory]
	[InlineData("Steam.connectP2P(id, options)\nSteam.connectP2P(id, [1])\nSteam.connectP2P([])", "3")]
	[InlineData("func _ready():\n\tpass", "0")]
	public void LeavesOtherCallsAlone(string script, string skipped)
	{
		Assert.Equal(script, Load(GamePath, script));
		// The script without calls still logs one warning, with "0" skipped.
		Assert.Equal(skipped, Logged(LogEventLevel.Warning, "Skipped"));
	}
}
