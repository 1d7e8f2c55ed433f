// Stand-in for Dalamud: the console host. Loads a dev plug-in, then reads the lines a player would type, one a line.
using System;
using System.IO;
using Dalamud.Host;

if (args.Length == 0)
{
    Console.Error.WriteLine("Usage: dotnet run --project stubs/Dalamud -- <plug-in dll> [config folder]");
    return 1;
}

var configDirectory = args.Length > 1
    ? args[1]
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "pluginConfigs");
var host = new PluginHost(Console.Out, configDirectory);
host.Load(args[0]);
string? line;
while ((line = Console.ReadLine()) != null)
{
    if (!host.Execute(line))
        return 0;
}
host.Execute("quit");
return 0;
