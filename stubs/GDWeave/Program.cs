// Stand-in for GDWeave, the game's mod loader: loads a mod folder, runs it on a script and prints
// the result. Usage: GDWeave <mod folder> <script file>
using System.Reflection;
using System.Text.Json;
using GDWeave;
using Serilog;

var folder = args[0];
var manifest = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "manifest.json"))).RootElement;
var assembly = Assembly.LoadFrom(Path.Combine(folder, manifest.GetProperty("AssemblyPath").GetString()!));
var host = new ModInterface(new LoggerConfiguration().WriteTo.Console().CreateLogger());
using var mod = (IMod)Activator.CreateInstance(assembly.GetTypes().Single(typeof(IMod).IsAssignableFrom), host)!;
// The game hands scripts over by path, so the full path is what ShouldRun sees.
Console.Write(Script.Write(host.Run(Path.GetFullPath(args[1]), Script.Read(File.ReadAllText(args[1])))));
