/*
 * Drives the plug-in end to end through the console host and checks the text it writes. Each test
 * opens a Session, which loads the assembly holding Plugin into a PluginHost with a new random
 * folder under the temp path for saved config. Run sends one typed line and returns only what that
 * line wrote, such as frame lines, chat lines or log lines. Restart quits and reloads against the
 * same folder, so saved settings carry over, and Dispose quits and then deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Dalamud.Host;
using FFXIVEnglishToJapaneseQuickPhrases;
using Xunit;

// Plugin's services and ImGui are static, so one test runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FFXIVEnglishToJapaneseQuickPhrases.Tests;

/// <summary>The plug-in loaded by the console host's loader, with a config folder of its own, driven by typed lines.</summary>
internal sealed class Session : IDisposable
{
    private readonly StringWriter writer = new();
    private readonly TextWriter output;
    private readonly string configDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// This stays null until the constructor's first Restart, which is why Restart reaches the old
    /// host only through ?. before it replaces it.
    /// </summary>
    private PluginHost host = null!;

    public Session()
    {
        // Capture locks on this same synchronized wrapper, so clearing and reading the buffer
        // cannot interleave with a write made through it.
        output = TextWriter.Synchronized(writer);
        // Keeps what loading wrote, including the log line with the phrase count that
        // LoadLogsThePhraseCount checks.
        LoadOutput = Restart();
    }

    public string LoadOutput { get; }

    /// <summary>Disposes the plug-in, then loads it again from the same config folder.</summary>
    public string Restart()
    {
        host?.Execute("quit");
        host = new PluginHost(output, configDirectory);
        // The plug-in's own dll is loaded, and Load throws FileNotFoundException unless its .json
        // manifest sits beside it.
        return Capture(() => host.Load(typeof(Plugin).Assembly.Location));
    }

    public string Run(string line) => Capture(() => host.Execute(line));

    /// <summary>
    /// Empties the buffer, runs the action, then returns everything written since, so each call's
    /// result holds only that action's output.
    /// </summary>
    private string Capture(Action action)
    {
        lock (output)
            writer.GetStringBuilder().Clear();
        action();
        lock (output)
            return writer.ToString();
    }

    public void Dispose()
    {
        // Quitting disposes the plug-in before the folder goes. The folder exists only if the
        // plug-in saved its config.
        host.Execute("quit");
        if (Directory.Exists(configDirectory))
            Directory.Delete(configDirectory, true);
    }
}

public class PluginTests
{
    /// <summary>
    /// This is the start of a translated line from the Party channel, and the settings test swaps
    /// its "Party" for "LS3".
    /// </summary>
    private const string Party = "[Quick Phrases]  [Party] [Alice] ";

    [Fact]
    public void LoadLogsThePhraseCount()
    {
        using var session = new Session();

        Assert.Contains("English to Japanese Quick Phrases loaded with 22 phrases", session.LoadOutput);
    }

    [Fact]
    public void CommandAndOpenMainUiToggleThePhraseWindow()
    {
        using var session = new Session();

        Assert.Contains("Total phrases", session.Run("/translate"));
        Assert.DoesNotContain("Total phrases", session.Run("/translate"));
        Assert.Contains("Total phrases", session.Run("main"));
    }

    [Fact]
    public void PhraseWindowShowsCountsOrderedCategoriesSortedPhrasesAndAbout()
    {
        using var session = new Session();
        string[] preferredOrder =
        {
            "General Conversation", "In Duty", "Party Finder", "Navigation", "Colors", "Raid Mechanics (Dawntrail)",
            "UCOB", "UWU", "TEA", "People", "Uncategorized (for now)",
        };

        var frame = session.Run("/translate");

        Assert.Contains("Total phrases: 22 across 11 categories", frame);
        // A category missing its header gives -1. Sorting the positions and comparing them with
        // the list proves that the headers are drawn in this order, each with 2 of the 22 phrases.
        var positions = preferredOrder.Select(category => frame.IndexOf($"v {category} (2 phrases)", StringComparison.Ordinal)).ToList();
        Assert.DoesNotContain(-1, positions);
        Assert.Equal(positions.OrderBy(p => p), positions);
        Assert.True(frame.IndexOf("Nice to meet you", StringComparison.Ordinal) < frame.IndexOf("Thank you", StringComparison.Ordinal));

        // The About popup opens in the same frame as the click, and its version line is read from
        // the plug-in assembly.
        var about = session.Run("click About");
        Assert.Contains("* Plugin Development: Rowan Ashfield - Greyhaven", about);
        Assert.Contains($"Version: {typeof(Plugin).Assembly.GetName().Version}", about);
        Assert.Contains("Total Phrases: 22", about);
        // A popup stays open across frames until the Close button runs CloseCurrentPopup.
        Assert.Contains("popup AboutPopup", session.Run("frame"));
        session.Run("click Close");
        Assert.DoesNotContain("popup AboutPopup", session.Run("frame"));
    }

    [Fact]
    public void SearchMatchesEnglishJapaneseOrCategoryAndClears()
    {
        using var session = new Session();
        session.Run("/translate");

        // The line targets the input whose full label is "##search", which shows nothing before
        // the ##.
        var japanese = session.Run("type ##search ありがとう");
        Assert.Contains("Found 1 phrases matching 'ありがとう':", japanese);
        Assert.Contains("Thank you | ありがとう", japanese);
        Assert.Contains("Found 1 phrases matching 'healer':", session.Run("type ##search healer"));
        // Searching "ucob" finds the 2 phrases of the UCOB category, so category matching ignores
        // case here.
        Assert.Contains("Found 2 phrases matching 'ucob':", session.Run("type ##search ucob"));
        Assert.Contains("No phrases found matching 'zzz'", session.Run("type ##search zzz"));

        session.Run("click Clear");
        var cleared = session.Run("frame");
        Assert.Contains("##search: []", cleared);
        Assert.Contains("v General Conversation (2 phrases)", cleared);
    }

    [Fact]
    public void CopyPutsTheJapaneseOnTheClipboardAndSaysSoInChat()
    {
        using var session = new Session();
        session.Run("/translate");

        // The full label picks the button with index 1 in General Conversation, which is "Thank
        // you", since "Nice to meet you" is listed first.
        var copied = session.Run("click Copy##copy_General Conversation_1");

        Assert.Contains("(clipboard: ありがとう)", copied);
        Assert.Contains("[Quick Phrases] Copied! ありがとう [Thank you]", copied);
    }

    [Fact]
    public void ChatPrintsTheEnglishOfAWholeMessageOrOfEachPhraseInIt()
    {
        using var session = new Session();

        // When the whole message is a known phrase, its English is printed alone. When a phrase
        // appears inside a longer message, the phrase is swapped for its English in quotes and the
        // rest is left as it was.
        Assert.Contains(Party + "Nice to meet you, let's work well together", session.Run("chat Party Alice: よろしく、お願いします！"));
        Assert.Contains(Party + "はい、\"Thank you\"!", session.Run("chat Party Alice: はい、ありがとう!"));
        // A Say line has no channel name between the tag and the sender, and both known phrases in
        // the message are replaced.
        Assert.Contains("[Quick Phrases]  [Bob] \"North\"で\"Spread\"", session.Run("chat Say Bob: 北で散開"));
    }

    [Fact]
    public void ChatStaysQuietForChannelsOffAutoTranslateOffAndBlankMessages()
    {
        using var session = new Session();

        // Yell is not among the channels translated by default, and a message that is only spaces
        // prints nothing.
        Assert.DoesNotContain("[Quick Phrases]", session.Run("chat Yell Bob: ありがとう"));
        Assert.DoesNotContain("[Quick Phrases]", session.Run("chat Party Alice:    "));

        session.Run("settings");
        session.Run("click Auto-translate known Japanese phrases in chat");
        Assert.DoesNotContain("[Quick Phrases]", session.Run("chat Party Alice: ありがとう"));
    }

    [Fact]
    public void SettingsChangesAreSavedAndComeBackOnTheNextLoad()
    {
        using var session = new Session();
        session.Run("settings");
        session.Run("click Clear All");
        session.Run("click Show HUD button");
        session.Run("click Linkshell 3");

        // The reload reads the config that the three clicks saved in the same folder.
        session.Restart();

        Assert.Contains(Party.Replace("Party", "LS3") + "Thank you", session.Run("chat Ls3 Alice: ありがとう"));
        Assert.DoesNotContain("[Quick Phrases]", session.Run("chat Party Alice: ありがとう"));
        var settings = session.Run("settings");
        Assert.Contains("[x] Show HUD button", settings);
        Assert.Contains("[ ] Party", settings);
        session.Run("click Select All Common Channels");
        // A click fits only a whole label, or the part before ##, so "Select All" cannot be taken
        // by the "Select All Common Channels" button.
        Assert.Contains("[ ] Linkshell 3", session.Run("click Select All"));
        Assert.Contains("[x] CWLS 8", session.Run("frame"));
    }

    [Fact]
    public void HudButtonTogglesThePhraseWindowFollowsMovesUnlessLockedAndResets()
    {
        using var session = new Session();
        session.Run("settings");
        session.Run("click Show HUD button");
        // A newly shown HUD button starts at 960,540.
        Assert.Contains("== HudButton at 960,540 ==", session.Run("frame"));

        // A queued move is applied in the frame that carries it and is remembered for later
        // frames.
        Assert.Contains("== HudButton at 100,200 ==", session.Run("move HudButton 100 200"));
        Assert.Contains("== HudButton at 100,200 ==", session.Run("frame"));
        session.Run("click EN-JP");
        Assert.Contains("Total phrases", session.Run("frame"));

        // The reset takes effect in the same frame as the click.
        Assert.Contains("== HudButton at 960,540 ==", session.Run("click Reset Position to Center"));
        session.Run("click Lock HUD button position");
        var locked = session.Run("move HudButton 5 5");
        // With the lock on, the window is drawn with NoMove, so the move is refused and reported
        // as unused.
        Assert.Contains("== HudButton at 960,540 ==", locked);
        Assert.Contains("No movable window 'HudButton'", locked);

        // The HUD button is not drawn while logged out.
        Assert.DoesNotContain("HudButton", session.Run("logout"));
    }

    [Fact]
    public void UnloadTakesAwayTheWindowsTheCommandAndTheChatHook()
    {
        using var session = new Session();
        session.Run("/translate");

        session.Run("quit");

        // The host still draws frames after quit, so the missing window shows that the plug-in
        // stopped drawing. The next two lines show that its command and chat handler were removed
        // as well.
        Assert.DoesNotContain("Total phrases", session.Run("frame"));
        Assert.Contains("Unknown command: /translate", session.Run("/translate"));
        Assert.DoesNotContain("[Quick Phrases]", session.Run("chat Party Alice: ありがとう"));
    }
}
