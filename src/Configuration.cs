/*
 * Holds the settings that are saved between sessions: the auto-translate switch, the HUD button's
 * visibility, position and lock, and the set of chat channels to translate. Save writes the whole
 * object back through the plugin interface.
 */
using Dalamud.Configuration;
using Dalamud.Game.Text;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace FFXIVEnglishToJapaneseQuickPhrases;

[Serializable]
public class Configuration : IPluginConfiguration
{
    public int Version { get; set; } = 0;

    // Auto-translate chat setting
    public bool AutoTranslateEnabled { get; set; } = true;

    // HUD button settings
    public bool ShowHudButton { get; set; } = false;
    public Vector2 HudButtonPosition { get; set; } = new Vector2(960, 540);
    public bool LockHudButton { get; set; } = false;

    // Chat channels to auto-translate
    public HashSet<XivChatType> EnabledChatChannels { get; set; } = new()
    {
        XivChatType.Say,
        XivChatType.Party,
        XivChatType.Alliance,
        XivChatType.FreeCompany,
        XivChatType.TellIncoming,  // Incoming tells only
    };

    /// <summary>
    /// Uses Plugin's static interface, so it works only after the plugin's services have been
    /// injected.
    /// </summary>
    public void Save()
    {
        Plugin.PluginInterface.SavePluginConfig(this);
    }
}
