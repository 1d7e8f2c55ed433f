// Stand-in for Dalamud.Bindings.ImGui, without rendering: each frame writes what the plug-in draws as text lines,
// window by window, and hands the input that the host queued for that frame to the first widget whose label fits.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Dalamud.Bindings.ImGui;

[Flags]
public enum ImGuiWindowFlags
{
    None = 0,
    NoTitleBar = 1,
    NoResize = 2,
    NoMove = 4,
    NoScrollbar = 8,
    NoScrollWithMouse = 16,
    NoCollapse = 32,
}

public enum ImGuiCond
{
    None,
    Always,
}

public enum ImGuiStyleVar
{
    FramePadding,
}

public enum ImGuiCol
{
    Button,
}

[Flags]
public enum ImGuiTreeNodeFlags
{
    None = 0,
    DefaultOpen = 1,
}

public static class ImGui
{
    private static readonly List<string> clicks = new();
    private static readonly List<(string Label, string Text)> typed = new();
    private static readonly List<(string Window, Vector2 Position)> moves = new();
    private static readonly Dictionary<string, Vector2> windowPositions = new();
    private static readonly HashSet<string> openPopups = new();
    private static readonly Stack<string> windows = new();
    private static readonly Stack<string> popups = new();
    private static readonly List<string> lines = new();
    private static Vector2? nextWindowPos;
    private static string? joiner;
    private static int indent;
    private static int columns = 1;
    private static int column;

    /// <summary>The text last given to SetClipboardText.</summary>
    internal static string Clipboard { get; private set; } = string.Empty;

    internal static void QueueClick(string label) => clicks.Add(label);

    internal static void QueueText(string label, string text) => typed.Add((label, text));

    internal static void QueueMove(string window, Vector2 position) => moves.Add((window, position));

    /// <summary>Forgets windows, popups and the clipboard, as for a newly started game.</summary>
    internal static void Reset()
    {
        windowPositions.Clear();
        openPopups.Clear();
        Clipboard = string.Empty;
        EndFrame();
    }

    /// <summary>Returns the frame's lines, then a line for each queued input that no widget took, and clears both.</summary>
    internal static List<string> EndFrame()
    {
        var frame = new List<string>(lines);
        clicks.ForEach(label => frame.Add($"Nothing to click labelled '{label}'"));
        typed.ForEach(input => frame.Add($"No input labelled '{input.Label}'"));
        moves.ForEach(move => frame.Add($"No movable window '{move.Window}'"));
        clicks.Clear();
        typed.Clear();
        moves.Clear();
        lines.Clear();
        windows.Clear();
        popups.Clear();
        nextWindowPos = null;
        joiner = null;
        indent = 0;
        columns = 1;
        return frame;
    }

    /// <summary>A label fits when it is the full label, or its visible part before ##.</summary>
    private static bool Fits(string label, string wanted) => label == wanted || Visible(label) == wanted;

    private static string Visible(string label)
    {
        var hidden = label.IndexOf("##", StringComparison.Ordinal);
        return hidden < 0 ? label : label[..hidden];
    }

    private static bool TakeClick(string label)
    {
        var index = clicks.FindIndex(wanted => Fits(label, wanted));
        if (index >= 0)
            clicks.RemoveAt(index);
        return index >= 0;
    }

    private static void Write(string text)
    {
        if (joiner != null && lines.Count > 0)
            lines[^1] += joiner + text;
        else
            lines.Add(new string(' ', indent * 2) + text);
        joiner = null;
    }

    /// <summary>
    /// This always returns true, whereas ImGui returns false for a collapsed or fully clipped
    /// window.
    /// </summary>
    public static bool Begin(string name, ImGuiWindowFlags flags)
    {
        var position = nextWindowPos ?? windowPositions.GetValueOrDefault(name);
        nextWindowPos = null;
        var move = moves.FindIndex(m => Fits(name, m.Window));
        if (move >= 0 && !flags.HasFlag(ImGuiWindowFlags.NoMove))
        {
            position = moves[move].Position;
            moves.RemoveAt(move);
        }
        windowPositions[name] = position;
        windows.Push(name);
        indent = 0;
        joiner = null;
        lines.Add($"== {Visible(name)} at {position.X},{position.Y} ==");
        return true;
    }

    public static void End() => windows.Pop();

    public static Vector2 GetWindowPos() => windowPositions[windows.Peek()];

    public static void SetNextWindowPos(Vector2 position) => nextWindowPos = position;

    /// <summary>
    /// The size is ignored here, unlike ImGui, which applies it to the next window.
    /// </summary>
    public static void SetNextWindowSize(Vector2 size)
    {
    }

    public static void SetNextItemWidth(float width)
    {
    }

    public static void PushStyleVar(ImGuiStyleVar styleVar, Vector2 value)
    {
    }

    public static void PopStyleVar()
    {
    }

    public static void PushStyleColor(ImGuiCol color, Vector4 value)
    {
    }

    public static void PopStyleColor()
    {
    }

    /// <summary>
    /// This is always false because there is no mouse, so tooltips guarded by it are never shown.
    /// </summary>
    public static bool IsItemHovered() => false;

    public static void SetTooltip(string text)
    {
    }

    /// <summary>
    /// No gap or line is written here, unlike ImGui, which adds vertical space.
    /// </summary>
    public static void Spacing()
    {
    }

    public static void Separator()
    {
        joiner = null;
        Write("----");
    }

    public static void SameLine() => joiner = " ";

    public static void Indent() => indent++;

    public static void Unindent() => indent--;

    public static void Text(string text) => Write(text);

    public static void TextUnformatted(string text) => Write(text);

    public static void TextWrapped(string text) => Write(text);

    public static void BulletText(string text) => Write("* " + text);

    public static bool Button(string label, Vector2 size = default)
    {
        Write($"[{label}]");
        return TakeClick(label);
    }

    public static bool ImageButton(nint textureId, Vector2 size) => Button($"Image##{textureId}", size);

    public static bool Checkbox(string label, ref bool value)
    {
        var clicked = TakeClick(label);
        if (clicked)
            value = !value;
        Write($"[{(value ? "x" : " ")}] {label}");
        return clicked;
    }

    /// <summary>Typed text longer than maxLength is cut to it.</summary>
    public static bool InputText(string label, ref string input, int maxLength)
    {
        var index = typed.FindIndex(t => Fits(label, t.Label));
        if (index >= 0)
        {
            var text = typed[index].Text;
            input = text.Length > maxLength ? text[..maxLength] : text;
            typed.RemoveAt(index);
        }
        Write($"{label}: [{input}]");
        return index >= 0;
    }

    /// <summary>Always open: nothing here collapses it.</summary>
    public static bool CollapsingHeader(string label, ImGuiTreeNodeFlags flags)
    {
        Write($"v {label}");
        return true;
    }

    /// <summary>Cells of a row are written on one line, split by " | ".</summary>
    public static void Columns(int count = 1, string? id = null, bool border = true)
    {
        columns = count;
        column = 0;
        joiner = null;
    }

    public static void NextColumn()
    {
        column = (column + 1) % columns;
        joiner = column == 0 ? null : " | ";
    }

    public static void OpenPopup(string id) => openPopups.Add(id);

    /// <summary>A popup stays open across frames until CloseCurrentPopup.</summary>
    public static bool BeginPopup(string id)
    {
        if (!openPopups.Contains(id))
            return false;
        popups.Push(id);
        Write($"-- popup {id} --");
        indent++;
        return true;
    }

    public static void CloseCurrentPopup() => openPopups.Remove(popups.Peek());

    public static void EndPopup()
    {
        popups.Pop();
        indent--;
    }

    /// <summary>
    /// Here the text is only kept in Clipboard and echoed as a frame line, whereas ImGui hands it
    /// to the system clipboard.
    /// </summary>
    public static void SetClipboardText(string text)
    {
        Clipboard = text;
        Write($"(clipboard: {text})");
    }
}
