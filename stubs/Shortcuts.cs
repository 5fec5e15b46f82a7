// Stand-in for the IDE: its keyboard shortcuts. A key press is the host side Press(name).
using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins;
using SolbeTec.GUI;

namespace SolbeTec.KeyboardShortcuts
{
    public interface IShortcutContext
    {
    }

    public class Shortcut
    {
        public readonly string name;
        public readonly Action action;
        /// <summary>The key text users see; the host sets it when it binds a key.</summary>
        public string Caption;

        protected Shortcut(string _name, Action _action)
        {
            name = _name;
            action = _action;
        }
    }

    public class GlobalShortcut : Shortcut
    {
        public GlobalShortcut(string _name, Action _action) : base(_name, _action)
        {
        }
    }

    public class GadgetShortcut : Shortcut
    {
        public GadgetShortcut(string _name, Action _action, GUIBase _gadget, IProvideIDE _module) : base(_name, _action)
        {
        }
    }

    public static class KeyboardShortcutManager
    {
        private static readonly List<Shortcut> ms_shortcuts = new List<Shortcut>();

        /// <summary>Host side: the registered shortcuts.</summary>
        public static IReadOnlyList<Shortcut> Shortcuts => ms_shortcuts;

        public static void RegisterShortcut(Shortcut _shortcut) => ms_shortcuts.Add(_shortcut);

        public static void UnregisterShortcut(Shortcut _shortcut) => ms_shortcuts.Remove(_shortcut);

        public static Shortcut GetHotkeyByName(string _name) => ms_shortcuts.FirstOrDefault(_s => _s.name == _name);

        /// <summary>Host side: a key press runs the shortcut of that name.</summary>
        public static void Press(string _name) => GetHotkeyByName(_name)?.action();
    }
}
