// Stand-in for Dalamud's plug-in API: only the types and members that the plug-in calls, written from its callers.
using System;
using System.Threading.Tasks;
using Dalamud.Configuration;
using Dalamud.Game.Command;
using Dalamud.Game.Text;
using Dalamud.Game.Text.SeStringHandling;
using Dalamud.Interface;
using Dalamud.Interface.Textures.TextureWraps;

namespace Dalamud.IoC
{
    /// <summary>Marks a static property that the host fills with the service of its type before the plug-in is constructed.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PluginServiceAttribute : Attribute
    {
    }
}

namespace Dalamud.Configuration
{
    public interface IPluginConfiguration
    {
        int Version { get; set; }
    }
}

namespace Dalamud.Game.Text
{
    /// <summary>The chat channels that the plug-in names.</summary>
    public enum XivChatType
    {
        /// <summary>
        /// The members here get the default values 0, 1, 2 and so on in listed order, whereas
        /// Dalamud's XivChatType gives each channel an explicit value, so any cast to or from a
        /// number gives different results with this stub.
        /// </summary>
        Say,
        Shout,
        TellIncoming,
        Party,
        Alliance,
        Ls1,
        Ls2,
        Ls3,
        Ls4,
        Ls5,
        Ls6,
        Ls7,
        Ls8,
        FreeCompany,
        Yell,
        CrossLinkShell1,
        CrossLinkShell2,
        CrossLinkShell3,
        CrossLinkShell4,
        CrossLinkShell5,
        CrossLinkShell6,
        CrossLinkShell7,
        CrossLinkShell8,
    }
}

namespace Dalamud.Game.Text.SeStringHandling
{
    /// <summary>A chat string; the stand-in holds plain text only.</summary>
    public class SeString
    {
        public SeString(string textValue) => TextValue = textValue;

        public string TextValue { get; }
    }
}

namespace Dalamud.Game.Command
{
    public class CommandInfo
    {
        public delegate void HandlerDelegate(string command, string arguments);

        public CommandInfo(HandlerDelegate handler) => Handler = handler;

        public HandlerDelegate Handler { get; }

        public string HelpMessage { get; set; } = string.Empty;
    }
}

namespace Dalamud.Interface
{
    /// <summary>Raises the plug-in's UI callbacks: Draw once a frame, and the installer's open calls.</summary>
    public class UiBuilder
    {
        public event Action? Draw;
        public event Action? OpenMainUi;
        public event Action? OpenConfigUi;

        internal void RaiseDraw() => Draw?.Invoke();
        internal void RaiseOpenMainUi() => OpenMainUi?.Invoke();
        internal void RaiseOpenConfigUi() => OpenConfigUi?.Invoke();
    }
}

namespace Dalamud.Interface.Textures.TextureWraps
{
    public interface IDalamudTextureWrap : IDisposable
    {
        nint Handle { get; }
    }
}

namespace Dalamud.Plugin
{
    public interface IDalamudPlugin : IDisposable
    {
    }

    public interface IPluginManifest
    {
        Version? AssemblyVersion { get; }
    }

    public interface IDalamudPluginInterface
    {
        UiBuilder UiBuilder { get; }

        IPluginManifest Manifest { get; }

        IPluginConfiguration? GetPluginConfig();

        void SavePluginConfig(IPluginConfiguration? currentConfig);
    }
}

namespace Dalamud.Plugin.Services
{
    public interface ITextureProvider
    {
        Task<IDalamudTextureWrap> CreateFromImageAsync(byte[] bytes, string? debugName = null);
    }

    public interface ICommandManager
    {
        bool AddHandler(string command, CommandInfo info);

        bool RemoveHandler(string command);
    }

    public interface IClientState
    {
        bool IsLoggedIn { get; }
    }

    public interface IDataManager
    {
    }

    public interface IPluginLog
    {
        void Information(string messageTemplate);

        void Error(string messageTemplate);

        void Error(Exception? exception, string messageTemplate);
    }

    public interface IChatGui
    {
        delegate void OnMessageDelegate(XivChatType type, int timestamp, ref SeString sender, ref SeString message, ref bool isHandled);

        event OnMessageDelegate ChatMessage;

        void Print(string message, string? messageTag = null, ushort? tagColor = null);

        void PrintError(string message, string? messageTag = null, ushort? tagColor = null);
    }
}
