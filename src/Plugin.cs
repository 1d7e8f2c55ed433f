/*
 * Wires the plugin together. The constructor loads saved settings, registers both windows, the
 * /translate command, a chat listener and the UI callbacks, and starts downloading the HUD icon in
 * the background. For each chat message on an enabled channel, the handler asks the translation
 * service for a match, first on the whole text and then phrase by phrase, and prints a translated
 * copy as a separate chat line. Every frame, DrawUI draws the windows and, when enabled and logged
 * in, a small floating button that toggles the translation window. Configuration is one shared
 * object: the settings window edits it in place and the chat handler reads it on every message.
 */
using Dalamud.Bindings.ImGui;
using Dalamud.Game.Command;
using Dalamud.Game.Text;
using Dalamud.Interface.Textures.TextureWraps;
using Dalamud.Interface.Windowing;
using FFXIVEnglishToJapaneseQuickPhrases.Services;
using FFXIVEnglishToJapaneseQuickPhrases.Windows;
using Dalamud.IoC;
using Dalamud.Plugin;
using Dalamud.Plugin.Services;
using System;
using System.Numerics;
using System.Threading.Tasks;

namespace FFXIVEnglishToJapaneseQuickPhrases;

public sealed class Plugin : IDalamudPlugin
{
    /// <summary>
    /// Dalamud's service injection fills these in before the constructor runs; the null!
    /// initializers only silence nullable warnings.
    /// </summary>
    [PluginService] internal static IDalamudPluginInterface PluginInterface { get; private set; } = null!;
    [PluginService] internal static ITextureProvider TextureProvider { get; private set; } = null!;
    [PluginService] internal static ICommandManager CommandManager { get; private set; } = null!;
    [PluginService] internal static IClientState ClientState { get; private set; } = null!;
    [PluginService] internal static IDataManager DataManager { get; private set; } = null!;
    [PluginService] internal static IPluginLog Log { get; private set; } = null!;
    [PluginService] internal static IChatGui ChatGui { get; private set; } = null!;

    private const string CommandName = "/translate";

    public Configuration Configuration { get; init; }
    public readonly WindowSystem WindowSystem = new("English to Japanese Quick Phrases");
    private ConfigWindow ConfigWindow { get; init; }
    private TranslationWindow TranslationWindow { get; init; }

    private TranslationDataService TranslationService { get; init; }
    /// <summary>
    /// One client for the plugin's lifetime, used only by the icon download and disposed in
    /// Dispose.
    /// </summary>
    private readonly System.Net.Http.HttpClient _httpClient;

    private IDalamudTextureWrap? HudIconTexture { get; set; }
    /// <summary>
    /// False means the next DrawHudButton call must place the button at the saved position. It is
    /// cleared while the button is hidden or the player is logged out, and by
    /// ResetHudButtonPosition.
    /// </summary>
    private bool _hudButtonPositionSet = false;

    public Plugin()
    {
        // GetPluginConfig gives null when nothing has been saved yet, and the as-cast gives null
        // for any other type, so both cases fall back to defaults.
        Configuration = PluginInterface.GetPluginConfig() as Configuration ?? new Configuration();

        TranslationService = new TranslationDataService();
        _httpClient = new System.Net.Http.HttpClient();
        _httpClient.DefaultRequestHeaders.Add("User-Agent", "FFXIVEnglishToJapaneseQuickPhrases/1.0");

        ConfigWindow = new ConfigWindow(this);
        TranslationWindow = new TranslationWindow(this);

        WindowSystem.AddWindow(ConfigWindow);
        WindowSystem.AddWindow(TranslationWindow);

        // Not awaited. The task catches its own exceptions, and until it finishes HudIconTexture
        // stays null, so the HUD shows the text button.
        _ = LoadHudIconAsync();

        CommandManager.AddHandler(CommandName, new CommandInfo(OnCommand)
        {
            HelpMessage = "Open the EN-JP translation interface"
        });

        // Hook into chat messages
        ChatGui.ChatMessage += OnChatMessage;

        PluginInterface.UiBuilder.Draw += DrawUI;
        PluginInterface.UiBuilder.OpenConfigUi += ToggleConfigUI;
        PluginInterface.UiBuilder.OpenMainUi += ToggleTranslationUI;

        Log.Information($"English to Japanese Quick Phrases loaded with {TranslationService.GetAllTranslations().Count} phrases");
    }

    private async Task LoadHudIconAsync()
    {
        try
        {
            // Load icon from the remote repository
            var iconUrl = "https://assets.example/quickphrases/hudicon.png";
            // Any network failure or non-success HTTP status throws here and lands in the catch,
            // which leaves the plugin on the text button.
            var imageBytes = await _httpClient.GetByteArrayAsync(iconUrl);
            
            // Create texture from downloaded data
            HudIconTexture = await TextureProvider.CreateFromImageAsync(imageBytes, "HudIcon");
            Log.Information("HUD icon loaded successfully from GitHub URL");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to load HUD icon from GitHub URL");
            HudIconTexture = null;
        }
    }

    /// <summary>
    /// Releases the windows, icon texture, command, chat hook and HTTP client that the constructor
    /// set up.
    /// </summary>
    public void Dispose()
    {
        WindowSystem.RemoveAllWindows();
        ConfigWindow.Dispose();
        TranslationWindow.Dispose();
        // Null when the download failed or has not finished yet.
        HudIconTexture?.Dispose();
        CommandManager.RemoveHandler(CommandName);
        ChatGui.ChatMessage -= OnChatMessage;
        _httpClient?.Dispose();
    }

    private void OnCommand(string command, string args)
    {
        // Arguments are ignored, so any text after the command still only toggles the window.
        ToggleTranslationUI();
    }

    private void OnChatMessage(XivChatType type, int timestamp, ref Dalamud.Game.Text.SeStringHandling.SeString sender, 
        ref Dalamud.Game.Text.SeStringHandling.SeString message, ref bool isHandled)
    {
        // Settings are read on every message, so changes made in the settings window apply to the
        // next message without a reload.
        if (!Configuration.AutoTranslateEnabled)
            return;

        // Check if this channel is enabled
        if (!Configuration.EnabledChatChannels.Contains(type))
            return;

        // Get the message text
        var messageText = message.TextValue?.Trim();
        // TextValue flattens the SeString to plain text; after the trim, null and whitespace-only
        // messages are skipped.
        if (string.IsNullOrEmpty(messageText))
            return;

        // Check for exact match first
        var japaneseTranslation = TranslationService.FindTranslationByJapanese(messageText);
        // A whole-message match prints only the English and returns, so phrase-level matching runs
        // only when the full text is not a known phrase.
        if (japaneseTranslation != null)
        {
            var playerName = sender.TextValue ?? "Unknown";
            var chatTypeTag = GetChatTypeTag(type);
            // Example: a whole-text match in Party chat gives " [Party] [sender] English text".
            // For Say the tag is empty, so the line starts with a space.
            var translatedText = $"{chatTypeTag} [{playerName}] {japaneseTranslation.English}";
            
            // Printed as a new line. The original message is left as it is and isHandled stays
            // false, so both lines appear in chat.
            ChatGui.Print(translatedText, "Quick Phrases", 62);
            return;
        }

        // Check for partial matches (substring phrases) - replace ALL matches
        var allPartialMatches = TranslationService.FindAllPartialMatches(messageText);
        if (allPartialMatches.Count > 0)
        {
            var playerName = sender.TextValue ?? "Unknown";
            var chatTypeTag = GetChatTypeTag(type);
            
            // Start with the original message and replace from end to start to maintain indices
            var translatedMessage = messageText;
            
            // This ensures earlier indices remain valid after replacements
            for (int i = allPartialMatches.Count - 1; i >= 0; i--)
            {
                // The Substring calls treat each entry's start as inclusive and its end as
                // exclusive, both indices into the trimmed text. The backward walk stays correct
                // only while entries are ordered by position and do not overlap.
                var (match, startIndex, endIndex) = allPartialMatches[i];
                
                // Build the replacement: text before + translation in quotes + text after
                var before = translatedMessage.Substring(0, startIndex);
                var after = translatedMessage.Substring(endIndex);
                var replacement = $"\"{match.English}\"";
                
                // Example: "abcXYZdef" with a match at 3..6 becomes "abc\"English\"def". A match
                // at 0..3 still points at "abc" afterwards, because only text from index 3 onward
                // changed.
                translatedMessage = before + replacement + after;
            }
            
            // Clean up multiple spaces that might have been created
            translatedMessage = System.Text.RegularExpressions.Regex.Replace(translatedMessage, @"\s+", " ");
            
            // Clean up space before punctuation marks (comma, period, exclamation, question mark)
            translatedMessage = translatedMessage.Replace(" ,", ",").Replace(" .", ".").Replace(" !", "!").Replace(" ?", "?");
            
            // Same layout as the whole-match line. By this point every run of whitespace, tabs and
            // newlines included, has become one space, and spaces before , . ! ? have been
            // removed.
            var finalText = $"{chatTypeTag} [{playerName}] {translatedMessage}";
            ChatGui.Print(finalText, "Quick Phrases", 62);
        }
    }

    /// <summary>
    /// Registered on UiBuilder.Draw, so this method and DrawHudButton run once per frame inside the
    /// ImGui frame.
    /// </summary>
    private void DrawUI()
    {
        // Draw all windows
        WindowSystem.Draw();

        // Draw HUD button if enabled
        DrawHudButton();
    }

    private void DrawHudButton()
    {
        // Clearing the flag here means the button is placed from Configuration.HudButtonPosition
        // again when it reappears, which picks up a position changed while hidden, such as by the
        // settings window's reset.
        if (!Configuration.ShowHudButton || !ClientState.IsLoggedIn)
        {
            _hudButtonPositionSet = false;
            return;
        }

        // Set position once or if not locked
        if (!_hudButtonPositionSet || Configuration.LockHudButton)
        {
            // When locked, this runs every frame and pins the window to the saved position. When
            // unlocked, it runs once, and after that ImGui keeps whatever position the user drags
            // to.
            ImGui.SetNextWindowPos(Configuration.HudButtonPosition);
            _hudButtonPositionSet = true;
        }

        // 48x48 fits the 32x32 icon plus 8 pixels of frame padding on each side (8+32+8). 70x35
        // leaves room around the 50x25 text button.
        var buttonSize = HudIconTexture != null ? new Vector2(48, 48) : new Vector2(70, 35);
        ImGui.SetNextWindowSize(buttonSize);

        var windowFlags = ImGuiWindowFlags.NoTitleBar | 
                         ImGuiWindowFlags.NoResize | 
                         ImGuiWindowFlags.NoScrollbar | 
                         ImGuiWindowFlags.NoScrollWithMouse |
                         ImGuiWindowFlags.NoCollapse;

        // If locked, disable moving by dragging
        if (Configuration.LockHudButton)
        {
            windowFlags |= ImGuiWindowFlags.NoMove;
        }

        // The name is also the window's ImGui ID, so it must stay the same across frames for ImGui
        // to keep the window's position.
        if (ImGui.Begin("HudButton", windowFlags))
        {
            if (HudIconTexture != null)
            {
                // Use the loaded icon texture
                ImGui.PushStyleVar(ImGuiStyleVar.FramePadding, new Vector2(8, 8));
                
                if (ImGui.ImageButton(HudIconTexture.Handle, new Vector2(32, 32)))
                {
                    ToggleTranslationUI();
                }
                
                // Pairs with the PushStyleVar above; without it the padding would apply to every
                // later ImGui item.
                ImGui.PopStyleVar();
            }
            else
            {
                // Fallback to text button if icon failed to load
                DrawFallbackButton();
            }
        }

        // Save position only when not locked
        if (!Configuration.LockHudButton)
        {
            // Read before End, so it returns this window's position. This only changes the
            // in-memory settings, which are written out the next time any setting calls Save.
            Configuration.HudButtonPosition = ImGui.GetWindowPos();
        }

        // Called whether or not Begin returned true, as ImGui requires after every Begin.
        ImGui.End();
    }

    private void DrawFallbackButton()
    {
        // Popped right after the button, so the colour tints only this button.
        ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.8f, 0.2f, 0.8f, 0.9f));
        
        if (ImGui.Button("EN-JP", new Vector2(50, 25)))
        {
            ToggleTranslationUI();
        }
        
        ImGui.PopStyleColor();
    }

    /// <summary>
    /// Every tag except Say's starts with a space, because callers place it directly before "
    /// [sender]". Channel types not listed fall back to the enum name in brackets.
    /// </summary>
    private static string GetChatTypeTag(XivChatType chatType)
    {
        return chatType switch
        {
            XivChatType.Say => "",
            XivChatType.Yell => " [Yell]",
            XivChatType.Shout => " [Shout]",
            XivChatType.Party => " [Party]",
            XivChatType.Alliance => " [Alliance]",
            XivChatType.FreeCompany => " [FC]",
            XivChatType.Ls1 => " [LS1]",
            XivChatType.Ls2 => " [LS2]",
            XivChatType.Ls3 => " [LS3]",
            XivChatType.Ls4 => " [LS4]",
            XivChatType.Ls5 => " [LS5]",
            XivChatType.Ls6 => " [LS6]",
            XivChatType.Ls7 => " [LS7]",
            XivChatType.Ls8 => " [LS8]",
            XivChatType.CrossLinkShell1 => " [CWLS1]",
            XivChatType.CrossLinkShell2 => " [CWLS2]",
            XivChatType.CrossLinkShell3 => " [CWLS3]",
            XivChatType.CrossLinkShell4 => " [CWLS4]",
            XivChatType.CrossLinkShell5 => " [CWLS5]",
            XivChatType.CrossLinkShell6 => " [CWLS6]",
            XivChatType.CrossLinkShell7 => " [CWLS7]",
            XivChatType.CrossLinkShell8 => " [CWLS8]",
            XivChatType.TellIncoming => " [Tell]",
            _ => $" [{chatType}]"
        };
    }

    public void ToggleConfigUI() => ConfigWindow.Toggle();
    public void ToggleTranslationUI() => TranslationWindow.Toggle();

    // Public method to access translation service from windows
    public TranslationDataService GetTranslationService() => TranslationService;

    // Makes the HUD button take its configured position again on the next draw
    public void ResetHudButtonPosition()
    {
        // DrawHudButton then applies Configuration.HudButtonPosition on the next frame, even when
        // the button is unlocked.
        _hudButtonPositionSet = false;
    }
}
