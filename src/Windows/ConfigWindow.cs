/*
 * Draws the settings window. Each control reads a value from the Configuration object it shares
 * with Plugin, writes any change back and saves at once. Checkboxes cover auto-translation, the
 * HUD button and its lock, and each supported chat channel, while three buttons replace the whole
 * channel set. Because the set is edited in place, Plugin's chat handler sees each change on the
 * next message. Resetting the HUD position also tells Plugin to apply it again, since an unlocked
 * button otherwise keeps its own ImGui position.
 */
using System;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Game.Text;
using Dalamud.Interface.Windowing;

namespace FFXIVEnglishToJapaneseQuickPhrases.Windows;

/// <summary>
/// A Dalamud Window that Plugin adds to its WindowSystem and shows or hides through Toggle.
/// </summary>
public class ConfigWindow : Window, IDisposable
{
    private Configuration Configuration;
    private Plugin Plugin;

    /// <summary>
    /// The text after ### is the ImGui ID, so the visible title can change without ImGui losing the
    /// window's stored state.
    /// </summary>
    public ConfigWindow(Plugin plugin) : base("Quick Phrases Settings###QuickPhrasesConfig")
    {
        Flags = ImGuiWindowFlags.NoResize | ImGuiWindowFlags.NoCollapse;
        Size = new Vector2(450, 500);
        // Always, together with NoResize, forces 450x500 on every frame whatever size the window
        // had before.
        SizeCondition = ImGuiCond.Always;

        // Holds the same object Plugin uses, not a copy, so edits made here are what Plugin reads.
        Configuration = plugin.Configuration;
        Plugin = plugin;
    }

    /// <summary>
    /// Empty because the window owns no resources; Plugin removes it from the window system on
    /// unload.
    /// </summary>
    public void Dispose() { }

    public override void Draw()
    {
        ImGui.Text("English to Japanese Quick Phrases Settings");
        ImGui.Spacing();

        // Auto-translate setting
        var autoTranslate = Configuration.AutoTranslateEnabled;
        // Checkbox writes through the local copy and returns true only on the click that changes
        // it, so Save runs once per change and not every frame.
        if (ImGui.Checkbox("Auto-translate known Japanese phrases in chat", ref autoTranslate))
        {
            Configuration.AutoTranslateEnabled = autoTranslate;
            Configuration.Save();
        }
        // IsItemHovered refers to the item drawn last, so each tooltip check must come right after
        // its own control.
        if (ImGui.IsItemHovered())
        {
            ImGui.SetTooltip("When enabled, recognized Japanese phrases in chat will automatically\nshow their English translation with the player's name.");
        }

        ImGui.Spacing();

        // HUD Button settings
        var showHudButton = Configuration.ShowHudButton;
        if (ImGui.Checkbox("Show HUD button", ref showHudButton))
        {
            Configuration.ShowHudButton = showHudButton;
            Configuration.Save();
        }
        if (ImGui.IsItemHovered())
        {
            ImGui.SetTooltip("Shows a small button on your HUD for quick access to the translation interface.");
        }

        // The lock and reset controls appear only while the HUD button is shown.
        if (Configuration.ShowHudButton)
        {
            ImGui.Indent();
            
            var lockHudButton = Configuration.LockHudButton;
            if (ImGui.Checkbox("Lock HUD button position", ref lockHudButton))
            {
                Configuration.LockHudButton = lockHudButton;
                Configuration.Save();
            }
            if (ImGui.IsItemHovered())
            {
                ImGui.SetTooltip("When locked, the HUD button cannot be moved by dragging.");
            }
            
            if (ImGui.Button("Reset Position to Center"))
            {
                // The same value as the default in Configuration.
                Configuration.HudButtonPosition = new Vector2(960, 540);  // Center of 1920x1080
                Configuration.Save();
                // Without this call an unlocked button would keep its current ImGui position,
                // because DrawHudButton applies the saved position only while its placed flag is
                // clear.
                Plugin.ResetHudButtonPosition();
            }
            if (ImGui.IsItemHovered())
            {
                ImGui.SetTooltip("Moves the HUD button back to the center of the screen if it gets lost.");
            }
            
            // Pairs with the Indent above; without it every control below would stay indented.
            ImGui.Unindent();
        }

        ImGui.Spacing();
        ImGui.Separator();
        ImGui.Spacing();

        // Chat channel selection
        ImGui.Text("Chat Channels to Translate");
        if (ImGui.IsItemHovered())
        {
            ImGui.SetTooltip("Select which chat channels should have Japanese phrases automatically translated.");
        }
        
        ImGui.Spacing();

        // Labels double as ImGui IDs within this window, so each must be unique. All 23 labels
        // here are distinct.
        DrawChannelCheckbox("Say", XivChatType.Say);
        DrawChannelCheckbox("Yell", XivChatType.Yell);
        DrawChannelCheckbox("Shout", XivChatType.Shout);
        DrawChannelCheckbox("Party", XivChatType.Party);
        DrawChannelCheckbox("Alliance", XivChatType.Alliance);
        DrawChannelCheckbox("Free Company", XivChatType.FreeCompany);
        DrawChannelCheckbox("Tell (Incoming)", XivChatType.TellIncoming);

        ImGui.Spacing();
        ImGui.Text("Linkshells");
        DrawChannelCheckbox("Linkshell 1", XivChatType.Ls1);
        DrawChannelCheckbox("Linkshell 2", XivChatType.Ls2);
        DrawChannelCheckbox("Linkshell 3", XivChatType.Ls3);
        DrawChannelCheckbox("Linkshell 4", XivChatType.Ls4);
        DrawChannelCheckbox("Linkshell 5", XivChatType.Ls5);
        DrawChannelCheckbox("Linkshell 6", XivChatType.Ls6);
        DrawChannelCheckbox("Linkshell 7", XivChatType.Ls7);
        DrawChannelCheckbox("Linkshell 8", XivChatType.Ls8);

        ImGui.Spacing();
        ImGui.Text("Cross-World Linkshells");
        DrawChannelCheckbox("CWLS 1", XivChatType.CrossLinkShell1);
        DrawChannelCheckbox("CWLS 2", XivChatType.CrossLinkShell2);
        DrawChannelCheckbox("CWLS 3", XivChatType.CrossLinkShell3);
        DrawChannelCheckbox("CWLS 4", XivChatType.CrossLinkShell4);
        DrawChannelCheckbox("CWLS 5", XivChatType.CrossLinkShell5);
        DrawChannelCheckbox("CWLS 6", XivChatType.CrossLinkShell6);
        DrawChannelCheckbox("CWLS 7", XivChatType.CrossLinkShell7);
        DrawChannelCheckbox("CWLS 8", XivChatType.CrossLinkShell8);

        ImGui.Spacing();

        // Quick action buttons
        if (ImGui.Button("Select All Common Channels"))
        {
            // Clearing first makes this a replacement, not a merge. The five channels added are
            // the same as the defaults in Configuration.
            Configuration.EnabledChatChannels.Clear();
            Configuration.EnabledChatChannels.Add(XivChatType.Say);
            Configuration.EnabledChatChannels.Add(XivChatType.Party);
            Configuration.EnabledChatChannels.Add(XivChatType.Alliance);
            Configuration.EnabledChatChannels.Add(XivChatType.FreeCompany);
            Configuration.EnabledChatChannels.Add(XivChatType.TellIncoming);
            Configuration.Save();
        }
        
        ImGui.SameLine();
        if (ImGui.Button("Select All"))
        {
            // Adds exactly the 23 channels that have checkboxes above, so the Clear drops any
            // other channel type that was in the set.
            Configuration.EnabledChatChannels.Clear();
            Configuration.EnabledChatChannels.Add(XivChatType.Say);
            Configuration.EnabledChatChannels.Add(XivChatType.Yell);
            Configuration.EnabledChatChannels.Add(XivChatType.Shout);
            Configuration.EnabledChatChannels.Add(XivChatType.Party);
            Configuration.EnabledChatChannels.Add(XivChatType.Alliance);
            Configuration.EnabledChatChannels.Add(XivChatType.FreeCompany);
            Configuration.EnabledChatChannels.Add(XivChatType.TellIncoming);
            Configuration.EnabledChatChannels.Add(XivChatType.Ls1);
            Configuration.EnabledChatChannels.Add(XivChatType.Ls2);
            Configuration.EnabledChatChannels.Add(XivChatType.Ls3);
            Configuration.EnabledChatChannels.Add(XivChatType.Ls4);
            Configuration.EnabledChatChannels.Add(XivChatType.Ls5);
            Configuration.EnabledChatChannels.Add(XivChatType.Ls6);
            Configuration.EnabledChatChannels.Add(XivChatType.Ls7);
            Configuration.EnabledChatChannels.Add(XivChatType.Ls8);
            Configuration.EnabledChatChannels.Add(XivChatType.CrossLinkShell1);
            Configuration.EnabledChatChannels.Add(XivChatType.CrossLinkShell2);
            Configuration.EnabledChatChannels.Add(XivChatType.CrossLinkShell3);
            Configuration.EnabledChatChannels.Add(XivChatType.CrossLinkShell4);
            Configuration.EnabledChatChannels.Add(XivChatType.CrossLinkShell5);
            Configuration.EnabledChatChannels.Add(XivChatType.CrossLinkShell6);
            Configuration.EnabledChatChannels.Add(XivChatType.CrossLinkShell7);
            Configuration.EnabledChatChannels.Add(XivChatType.CrossLinkShell8);
            Configuration.Save();
        }
        
        ImGui.SameLine();
        if (ImGui.Button("Clear All"))
        {
            // With an empty set, Plugin skips every chat message even while auto-translate is on.
            Configuration.EnabledChatChannels.Clear();
            Configuration.Save();
        }
    }

    /// <summary>
    /// Shows the channel as ticked when the set contains it. On a click it adds or removes that one
    /// entry, leaving the rest of the set as it was.
    /// </summary>
    private void DrawChannelCheckbox(string label, XivChatType chatType)
    {
        var isEnabled = Configuration.EnabledChatChannels.Contains(chatType);
        if (ImGui.Checkbox(label, ref isEnabled))
        {
            if (isEnabled)
                Configuration.EnabledChatChannels.Add(chatType);
            else
                Configuration.EnabledChatChannels.Remove(chatType);
            // Saves the whole configuration, including any HUD position that Plugin has stored in
            // memory since the last save.
            Configuration.Save();
        }
    }
}
