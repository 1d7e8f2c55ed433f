// Stand-in for Dalamud's plug-in loader and services, for a console host: it loads a dev plug-in, fills its
// [PluginService] properties, and takes the lines a player would type (commands, chat, clicks) one at a time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dalamud.Bindings.ImGui;
using Dalamud.Configuration;
using Dalamud.Game.Command;
using Dalamud.Game.Text;
using Dalamud.Game.Text.SeStringHandling;
using Dalamud.Interface;
using Dalamud.Interface.Textures.TextureWraps;
using Dalamud.IoC;
using Dalamud.Plugin;
using Dalamud.Plugin.Services;
using Newtonsoft.Json;

namespace Dalamud.Host;

public sealed class PluginHost
{
    private readonly TextWriter output;
    private readonly string configDirectory;
    private readonly CommandManager commandManager;
    private readonly ChatGui chatGui;
    private readonly ClientState clientState = new();
    private PluginInterface? pluginInterface;
    private IDalamudPlugin? plugin;

    /// <param name="output">Where chat, the log and each drawn frame are written.</param>
    /// <param name="configDirectory">The folder that holds one saved config file per plug-in.</param>
    public PluginHost(TextWriter output, string configDirectory)
    {
        this.output = output;
        this.configDirectory = configDirectory;
        commandManager = new CommandManager(output);
        chatGui = new ChatGui(output);
    }

    /// <summary>
    /// Loads the plug-in as a dev plug-in: only with its manifest (the dll's name, .json) beside it. Fills the static
    /// [PluginService] properties by type, then constructs the plug-in, logged in.
    /// </summary>
    public void Load(string dllPath)
    {
        var manifestPath = Path.ChangeExtension(Path.GetFullPath(dllPath), ".json");
        if (!File.Exists(manifestPath))
            throw new FileNotFoundException("A dev plug-in is loaded only with its manifest beside it.", manifestPath);

        var assembly = Assembly.LoadFrom(Path.GetFullPath(dllPath));
        var pluginType = assembly.GetTypes().Single(t => typeof(IDalamudPlugin).IsAssignableFrom(t) && !t.IsAbstract);
        pluginInterface = new PluginInterface(assembly, configDirectory);
        var services = new object[]
        {
            pluginInterface, new TextureProvider(), commandManager, clientState, new DataManager(), new PluginLog(output), chatGui,
        };
        foreach (var property in pluginType.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (property.IsDefined(typeof(PluginServiceAttribute)))
                property.SetValue(null, services.First(property.PropertyType.IsInstanceOfType));
        }

        ImGui.Reset();
        clientState.IsLoggedIn = true;
        // Only a parameterless constructor is called here, while Dalamud can also pass services to
        // the plug-in's constructor parameters.
        plugin = (IDalamudPlugin)Activator.CreateInstance(pluginType)!;
    }

    /// <summary>
    /// Runs one typed line. Every line but chat and quit then draws one frame and writes it.
    /// Returns false for quit, which disposes the plug-in.
    /// </summary>
    public bool Execute(string line)
    {
        line = line.Trim();
        var space = line.IndexOf(' ');
        var verb = space < 0 ? line : line[..space];
        var rest = space < 0 ? string.Empty : line[(space + 1)..].Trim();
        switch (verb)
        {
            case "":
                return true;
            case "quit":
                plugin?.Dispose();
                plugin = null;
                return false;
            case "chat":
                Chat(rest);
                return true;
            case "frame":
                break;
            case "click":
                ImGui.QueueClick(rest);
                break;
            case "type":
                var labelEnd = rest.IndexOf(' ');
                ImGui.QueueText(labelEnd < 0 ? rest : rest[..labelEnd], labelEnd < 0 ? string.Empty : rest[(labelEnd + 1)..]);
                break;
            case "move":
                var parts = rest.Split(' ');
                if (parts.Length < 3
                    || !float.TryParse(parts[^2], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                    || !float.TryParse(parts[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                {
                    output.WriteLine("Usage: move <window> <x> <y>");
                    return true;
                }
                ImGui.QueueMove(string.Join(' ', parts[..^2]), new Vector2(x, y));
                break;
            case "main":
                pluginInterface?.UiBuilder.RaiseOpenMainUi();
                break;
            case "settings":
                pluginInterface?.UiBuilder.RaiseOpenConfigUi();
                break;
            case "login":
            case "logout":
                clientState.IsLoggedIn = verb == "login";
                break;
            default:
                if (!verb.StartsWith('/'))
                {
                    output.WriteLine($"Unknown line: {line}");
                    return true;
                }
                commandManager.Run(verb, rest);
                break;
        }

        pluginInterface?.UiBuilder.RaiseDraw();
        var frame = ImGui.EndFrame();
        output.WriteLine(frame.Count == 0 ? "(nothing drawn)" : string.Join(Environment.NewLine, frame));
        return true;
    }

    /// <summary>Raises ChatMessage for a typed incoming message: "channel sender: text".</summary>
    private void Chat(string rest)
    {
        var space = rest.IndexOf(' ');
        var colon = rest.IndexOf(':');
        if (space < 0 || colon < space || !Enum.TryParse<XivChatType>(rest[..space], true, out var type))
        {
            output.WriteLine($"Usage: chat <channel> <sender>: <text>; channels: {string.Join(", ", Enum.GetNames<XivChatType>())}");
            return;
        }
        chatGui.Receive(type, rest[(space + 1)..colon].Trim(), rest[(colon + 1)..].Trim());
    }
}

/// <summary>Keeps each plug-in's config as JSON with type names, so what was saved comes back as the same type, exactly.</summary>
internal sealed class PluginInterface : IDalamudPluginInterface
{
    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        TypeNameHandling = TypeNameHandling.Objects,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        Formatting = Formatting.Indented,
    };

    private readonly string configPath;

    public PluginInterface(Assembly assembly, string configDirectory)
    {
        Manifest = new PluginManifest(assembly.GetName().Version);
        configPath = Path.Combine(configDirectory, assembly.GetName().Name + ".json");
    }

    public UiBuilder UiBuilder { get; } = new();

    public IPluginManifest Manifest { get; }

    public IPluginConfiguration? GetPluginConfig() =>
        File.Exists(configPath) ? JsonConvert.DeserializeObject<IPluginConfiguration>(File.ReadAllText(configPath), JsonSettings) : null;

    public void SavePluginConfig(IPluginConfiguration? currentConfig)
    {
        if (currentConfig == null)
            return;
        Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);
        File.WriteAllText(configPath, JsonConvert.SerializeObject(currentConfig, JsonSettings));
    }
}

internal sealed record PluginManifest(Version? AssemblyVersion) : IPluginManifest;

/// <summary>No renderer stands behind this: a texture is only a handle.</summary>
internal sealed class TextureProvider : ITextureProvider
{
    private static int lastHandle;

    /// <summary>
    /// The bytes are never read, so any array, even one that is not an image, gives a wrap with a
    /// new handle, whereas Dalamud decodes the image and fails on data it cannot read.
    /// </summary>
    public Task<IDalamudTextureWrap> CreateFromImageAsync(byte[] bytes, string? debugName = null) =>
        Task.FromResult<IDalamudTextureWrap>(new TextureWrap(Interlocked.Increment(ref lastHandle)));

    private sealed record TextureWrap(nint Handle) : IDalamudTextureWrap
    {
        /// <summary>
        /// Nothing is freed here, unlike Dalamud's wrap, which releases its texture on Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

internal sealed class CommandManager : ICommandManager
{
    private readonly Dictionary<string, CommandInfo> handlers = new();
    private readonly TextWriter output;

    public CommandManager(TextWriter output) => this.output = output;

    public bool AddHandler(string command, CommandInfo info) => handlers.TryAdd(command, info);

    public bool RemoveHandler(string command) => handlers.Remove(command);

    public void Run(string command, string arguments)
    {
        if (handlers.TryGetValue(command, out var info))
            info.Handler(command, arguments);
        else
            output.WriteLine($"Unknown command: {command}");
    }
}

internal sealed class ChatGui : IChatGui
{
    private readonly TextWriter output;

    public ChatGui(TextWriter output) => this.output = output;

    public event IChatGui.OnMessageDelegate? ChatMessage;

    public void Receive(XivChatType type, string sender, string message)
    {
        var senderString = new SeString(sender);
        var messageString = new SeString(message);
        var isHandled = false;
        // The incoming message itself is never written to the output, and isHandled is not read
        // after the handlers run, whereas in the game a message a handler marks as handled is kept
        // out of the chat log.
        ChatMessage?.Invoke(type, (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ref senderString, ref messageString, ref isHandled);
    }

    /// <summary>
    /// tagColor is ignored here, and the tag is written in brackets as plain text, with no colour.
    /// </summary>
    public void Print(string message, string? messageTag = null, ushort? tagColor = null) =>
        output.WriteLine(messageTag == null ? message : $"[{messageTag}] {message}");

    public void PrintError(string message, string? messageTag = null, ushort? tagColor = null) =>
        Print("Error: " + message, messageTag);
}

internal sealed class ClientState : IClientState
{
    public bool IsLoggedIn { get; set; }
}

internal sealed class DataManager : IDataManager
{
}

internal sealed class PluginLog : IPluginLog
{
    private readonly TextWriter output;

    public PluginLog(TextWriter output) => this.output = output;

    public void Information(string messageTemplate) => output.WriteLine($"[INF] {messageTemplate}");

    public void Error(string messageTemplate) => output.WriteLine($"[ERR] {messageTemplate}");

    public void Error(Exception? exception, string messageTemplate) =>
        Error(exception == null ? messageTemplate : $"{messageTemplate}: {exception.Message}");
}
