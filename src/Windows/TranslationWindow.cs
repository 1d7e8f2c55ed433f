using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Interface.Utility.Raii;
using Dalamud.Interface.Windowing;
using FFXIVEnglishToJapaneseQuickPhrases.Models;

namespace FFXIVEnglishToJapaneseQuickPhrases.Windows;

/// <summary>
/// Main window for displaying and managing translation phrases.
/// Provides search functionality and click-to-copy features.
/// </summary>
public class TranslationWindow : Window, IDisposable
{
    /// <summary>
    /// Used only to reach the translation service, the config toggle, chat, the log and the
    /// manifest. The window keeps no translation data of its own beyond the grouping built at
    /// construction.
    /// </summary>
    private Plugin Plugin;

    // UI State
    private string searchText = string.Empty;
    /// <summary>
    /// Category name mapped to that category's phrases, each list sorted by English text. Filled
    /// once in the constructor, so phrases loaded afterwards are not shown here.
    /// </summary>
    private readonly Dictionary<string, List<TranslationPair>> categorizedTranslations = new();
    /// <summary>
    /// Display order of category headers. It holds exactly the keys of categorizedTranslations,
    /// with no duplicates.
    /// </summary>
    private readonly List<string> orderedCategories = new();

    public TranslationWindow(Plugin plugin)
        : base("English to Japanese Quick Phrases##QuickPhrasesWindow")
    {
        // The maximum is unbounded so the user can grow the window freely. The minimum keeps the
        // three table columns readable.
        SizeConstraints = new WindowSizeConstraints
        {
            MinimumSize = new Vector2(700, 500),
            MaximumSize = new Vector2(float.MaxValue, float.MaxValue)
        };

        // Must be assigned before OrganizeTranslationsByCategory, which reads the translation
        // service through Plugin.
        Plugin = plugin;

        // Organize translations by category
        OrganizeTranslationsByCategory();
    }

    /// <summary>
    /// Main draw method called every frame when the window is visible.
    /// </summary>
    public override void Draw()
    {
        DrawHeader();
        ImGui.Separator();

        DrawSearchBar();
        ImGui.Separator();

        // Whitespace-only input counts as no search, which matches SearchTranslations returning
        // every phrase for such input.
        if (string.IsNullOrWhiteSpace(searchText))
        {
            DrawCategorizedTranslations();
        }
        else
        {
            DrawSearchResults();
        }
    }

    /// <summary>
    /// Draws the window header with title and statistics.
    /// </summary>
    private void DrawHeader()
    {
        ImGui.TextUnformatted("FFXIV English to Japanese Quick Phrases");

        // Counts every loaded phrase, while the category count comes from the grouping cached at
        // construction.
        var totalCount = Plugin.GetTranslationService().GetAllTranslations().Count;
        ImGui.TextUnformatted($"Total phrases: {totalCount} across {orderedCategories.Count} categories");

        // Settings and help buttons
        if (ImGui.Button("Settings"))
        {
            Plugin.ToggleConfigUI();
        }

        ImGui.SameLine();
        if (ImGui.Button("About"))
        {
            // Opened here but drawn in DrawAboutPopup. Both must use the same ID within the same
            // window ID stack.
            ImGui.OpenPopup("AboutPopup");
        }

        // Must run every frame, not only on the click frame, or the popup would close right after
        // opening.
        DrawAboutPopup();
    }

    /// <summary>
    /// Draws the search bar for filtering translations.
    /// </summary>
    private void DrawSearchBar()
    {
        ImGui.Text("Search phrases:");
        ImGui.SameLine();

        ImGui.SetNextItemWidth(300);
        // 256 is the input buffer size, so longer search text is cut off by ImGui.
        ImGui.InputText("##search", ref searchText, 256);

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            ImGui.SameLine();
            if (ImGui.Button("Clear"))
            {
                // The new text takes effect next frame, when Draw chooses the categorised view
                // again.
                searchText = string.Empty;
            }
        }
    }

    /// <summary>
    /// Draws all translations organized by category with collapsible headers.
    /// </summary>
    private void DrawCategorizedTranslations()
    {
        // Vector2.Zero fills the remaining space, so only this region scrolls and the header and
        // search bar stay visible.
        using var child = ImRaii.Child("CategorizedTranslations", Vector2.Zero);
        // When the child is not visible, its contents are skipped. The using still ends the child.
        if (!child.Success)
            return;

        foreach (var category in orderedCategories)
        {
            // Guards against a category listed in the order but missing from the dictionary.
            if (!categorizedTranslations.ContainsKey(category))
                continue;

            var translations = categorizedTranslations[category];
            if (translations.Count == 0)
                continue;

            // Category header (open by default)
            if (ImGui.CollapsingHeader($"{category} ({translations.Count} phrases)", ImGuiTreeNodeFlags.DefaultOpen))
            {
                // Categories are drawn one after another, so every table shares the row ID
                // pattern. The category name in uniqueId keeps the Copy button IDs distinct.
                DrawTranslationTable(translations);
                ImGui.Spacing();
            }
        }
    }

    /// <summary>
    /// Draws search results in a table format.
    /// </summary>
    private void DrawSearchResults()
    {
        using var child = ImRaii.Child("SearchResults", Vector2.Zero);
        if (!child.Success)
            return;

        // The search runs again every frame while search text is present. ToList gives a List for
        // DrawTranslationTable.
        var searchResults = Plugin.GetTranslationService().SearchTranslations(searchText).ToList();

        if (searchResults.Count == 0)
        {
            ImGui.TextUnformatted($"No phrases found matching '{searchText}'");
            return;
        }

        ImGui.TextUnformatted($"Found {searchResults.Count} phrases matching '{searchText}':");
        ImGui.Spacing();

        DrawTranslationTable(searchResults);
    }

    /// <summary>
    /// Draws a table of translations with English, Japanese, and copy button.
    /// </summary>
    private void DrawTranslationTable(List<TranslationPair> translations)
    {
        // An empty list draws nothing, not even the header row.
        if (translations.Count == 0)
            return;

        // Table headers
        ImGui.Columns(3, "TranslationTable", true);
        ImGui.Text("English");
        ImGui.NextColumn();
        ImGui.Text("Japanese");
        ImGui.NextColumn();
        ImGui.Text("Copy");
        ImGui.NextColumn();
        ImGui.Separator();

        // Translation rows
        for (int i = 0; i < translations.Count; i++)
        {
            var pair = translations[i];
            // Combined with the row index, the ID stays unique for each row. Two phrases with
            // identical English text still get separate Copy buttons.
            var uniqueId = $"{pair.Category}_{i}";

            // English column
            ImGui.TextWrapped(pair.English);
            ImGui.NextColumn();

            // Japanese column
            ImGui.TextWrapped(pair.Japanese);
            ImGui.NextColumn();

            // Copy button column
            if (ImGui.Button($"Copy##copy_{uniqueId}"))
            {
                // pair.English is passed only for the chat confirmation. Only the Japanese text
                // goes to the clipboard.
                CopyToClipboard(pair.Japanese, pair.English);
            }
            ImGui.NextColumn();
        }

        // Reset columns
        ImGui.Columns(1);
    }

    /// <summary>
    /// Organizes translations by category for display.
    /// </summary>
    private void OrganizeTranslationsByCategory()
    {
        // Clearing first makes this method safe to call more than once without duplicating
        // entries.
        categorizedTranslations.Clear();
        orderedCategories.Clear();

        // Group by category
        foreach (var pair in Plugin.GetTranslationService().GetAllTranslations())
        {
            var category = pair.Category;
            // Grouping is exact and case-sensitive, so "In Duty" and "in duty" become two separate
            // headers.
            if (!categorizedTranslations.ContainsKey(category))
            {
                categorizedTranslations[category] = new List<TranslationPair>();
            }
            categorizedTranslations[category].Add(pair);
        }

        // Define preferred category order
        var preferredOrder = new[]
        {
            "General Conversation",
            "In Duty",
            "Party Finder",
            "Navigation",
            "Colors",
            "Raid Mechanics (Dawntrail)",
            "UCOB",
            "UWU",
            "TEA",
            "People",
            "Uncategorized (for now)"
        };

        // Add categories in preferred order
        foreach (var preferredCategory in preferredOrder)
        {
            // Names that have no phrases are skipped, so the preferred list can name categories
            // the data lacks.
            if (categorizedTranslations.ContainsKey(preferredCategory))
            {
                orderedCategories.Add(preferredCategory);
            }
        }

        // Add any remaining categories
        foreach (var category in categorizedTranslations.Keys)
        {
            // Categories missing from the preferred list follow it in dictionary enumeration
            // order, which is not alphabetical.
            if (!orderedCategories.Contains(category))
            {
                orderedCategories.Add(category);
            }
        }

        // Sort each category's translations by English text
        foreach (var category in categorizedTranslations.Keys)
        {
            // OrderBy is stable, so phrases with equal English text keep their load order. The
            // comparison uses the current culture.
            categorizedTranslations[category] = categorizedTranslations[category]
                .OrderBy(t => t.English)
                .ToList();
        }
    }

    /// <summary>
    /// Copies Japanese text to clipboard with English reference.
    /// </summary>
    private void CopyToClipboard(string japanese, string english)
    {
        try
        {
            // Blank Japanese text is ignored silently, without touching the clipboard or printing
            // to chat.
            if (string.IsNullOrWhiteSpace(japanese))
                return;

            // Copy Japanese to system clipboard
            ImGui.SetClipboardText(japanese);

            // Show success message in chat
            Plugin.ChatGui.Print($"Copied! {japanese} [{english}]", "Quick Phrases", 58);
        }
        catch (Exception ex)
        {
            // Failures are reported both to the plugin log and to the user in chat, and are never
            // rethrown into the draw loop.
            Plugin.Log.Error($"Error copying to clipboard: {ex.Message}");
            Plugin.ChatGui.PrintError($"Failed to copy: {ex.Message}", "Quick Phrases");
        }
    }

    /// <summary>
    /// Draws the about popup with credits and information.
    /// </summary>
    private void DrawAboutPopup()
    {
        if (ImGui.BeginPopup("AboutPopup"))
        {
            ImGui.Text("FFXIV English to Japanese Quick Phrases");
            ImGui.Separator();
            ImGui.Spacing();

            ImGui.Text("Credits:");
            ImGui.BulletText("Plugin Development: Rowan Ashfield - Greyhaven");
            ImGui.BulletText("Translation Glossary: Mira Tollen - Brightvale");
            ImGui.Spacing();

            ImGui.Text("This plugin helps facilitate communication between");
            ImGui.Text("English and Japanese speaking FFXIV players.");
            ImGui.Spacing();

            // Shows the version from the plugin manifest, not one written into this window.
            ImGui.Text($"Version: {Plugin.PluginInterface.Manifest.AssemblyVersion}");
            ImGui.Text($"Total Phrases: {Plugin.GetTranslationService().GetAllTranslations().Count}");
            ImGui.Spacing();

            if (ImGui.Button("Close"))
            {
                ImGui.CloseCurrentPopup();
            }

            ImGui.EndPopup();
        }
    }

    /// <summary>
    /// Disposes window resources.
    /// </summary>
    public void Dispose()
    {
        // No special disposal needed for this window
    }
}
