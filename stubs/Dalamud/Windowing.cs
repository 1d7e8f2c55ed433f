// Stand-in for Dalamud's window system and ImRaii helpers: only what the plug-in calls, drawn through the ImGui stand-in.
using System;
using System.Collections.Generic;
using System.Numerics;
using Dalamud.Bindings.ImGui;

namespace Dalamud.Interface.Windowing
{
    public abstract class Window
    {
        protected Window(string name) => WindowName = name;

        /// <summary>The ImGui label; the part after ## is its ID and is not shown.</summary>
        public string WindowName { get; }

        public bool IsOpen { get; set; }

        public ImGuiWindowFlags Flags { get; set; }

        public Vector2? Size { get; set; }

        public ImGuiCond SizeCondition { get; set; }

        public WindowSizeConstraints? SizeConstraints { get; set; }

        public void Toggle() => IsOpen = !IsOpen;

        public abstract void Draw();

        public struct WindowSizeConstraints
        {
            public Vector2 MinimumSize { get; set; }

            public Vector2 MaximumSize { get; set; }
        }
    }

    public class WindowSystem
    {
        private readonly List<Window> windows = new();

        /// <summary>The name only scopes ImGui IDs, which nothing here needs.</summary>
        public WindowSystem(string? imNamespace = null)
        {
        }

        public void AddWindow(Window window) => windows.Add(window);

        public void RemoveAllWindows() => windows.Clear();

        /// <summary>Draws each open window in the order added: Begin, the window's Draw, End.</summary>
        public void Draw()
        {
            foreach (var window in windows.ToArray())
            {
                if (!window.IsOpen)
                    continue;
                if (ImGui.Begin(window.WindowName, window.Flags))
                    window.Draw();
                ImGui.End();
            }
        }
    }
}

namespace Dalamud.Interface.Utility.Raii
{
    public static class ImRaii
    {
        /// <summary>A child region; with nothing rendered it is always visible.</summary>
        public static IEndObject Child(string id, Vector2 size) => new EndObject();

        public interface IEndObject : IDisposable
        {
            bool Success { get; }
        }

        private sealed class EndObject : IEndObject
        {
            public bool Success => true;

            public void Dispose()
            {
            }
        }
    }
}
