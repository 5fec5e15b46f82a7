using System.Collections.Generic;
using CorePlugins;
using SolbeTec.Core.Plugins;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets.Containers;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CommonPluginFunctionality;
using SolbeTec.Resources;
using Xunit;

// The IDE loads the plugin once and runs one thing at a time, and so do the tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommonPluginFunctionality.Tests
{
    /// <summary>Starts the IDE stand-in once, as the IDE starts: the plugin loaded, then "ide_loaded" run.</summary>
    public abstract class IdeTest
    {
        private static List<PluginFunction> ms_functions;

        protected static List<PluginFunction> Functions => ms_functions;
        protected static WindowManager Windows => WindowManager.Current;
        protected static IBookmarkManager Manager => Bookmark.bookmarkManager;

        /// <summary>Presses the shortcut with the focus on the gadget.</summary>
        protected static void Press(string _shortcut, GUIBase _focus)
        {
            Windows.SetFocus(_focus);
            KeyboardShortcutManager.Press(_shortcut);
        }

        protected IdeTest()
        {
            if (ms_functions == null)
            {
                ms_functions = PluginManager.Load(typeof(EntryPoint).Assembly);
                Command.execute("ide_loaded");
            }
            // Each test starts with no project, and so with no bookmarks.
            ProjectInfo.Close();
        }

        /// <summary>A window in a tab of the workspace.</summary>
        protected static T InWorkspace<T>(T _window) where T : Window
        {
            WorkspaceArea area = new WorkspaceArea();
            TabItem tab = new TabItem();
            area.AddChildGadget(tab);
            tab.AddChildGadget(_window);
            return _window;
        }

        /// <summary>The IDE's own path hotkeys, bound to T, R and S.</summary>
        protected static void BindPathHotkeys()
        {
            foreach ((string name, string key) in new[] { ("Translate Path", "T"), ("Rotate Path", "R"), ("Scale Path", "S") })
            {
                if (KeyboardShortcutManager.GetHotkeyByName(name) == null)
                {
                    KeyboardShortcutManager.RegisterShortcut(new GlobalShortcut(name, () => { }) { Caption = key });
                }
            }
        }

        /// <summary>A script whose document is the file at the path.</summary>
        protected static GMScript Script(string _path)
        {
            GMScript script = new GMScript { name = System.IO.Path.GetFileNameWithoutExtension(_path) };
            script.DocumentLinks.Add(new DocumentLink(script, _path));
            return script;
        }

        protected static TextEditorPanel Editor(DocumentLink _link, int _line)
        {
            TextEditorPanel editor = new TextEditorPanel { Link = _link };
            editor.DocumentView.SetCursorToPosition(0, _line);
            return editor;
        }

        /// <summary>A code editor for the resource's first document, in a plain window of the workspace.</summary>
        protected static TextEditorPanel CodeEditor(IProvideText _resource, int _line)
        {
            TextEditorPanel editor = Editor(_resource.DocumentLinks[0], _line);
            InWorkspace(new Window()).AddChildGadget(editor);
            return editor;
        }

        /// <summary>A tab showing the resource's first document in a code editor, its cursor on the line.</summary>
        protected static DocumentTabItem Tab(IProvideText _resource, int _line, eDocumentType _type = eDocumentType.Script)
        {
            DocumentTabItem tab = new DocumentTabItem { LookupResource = (ResourceBase)_resource, DocumentType = _type };
            tab.AddChildGadget(Editor(_resource.DocumentLinks[0], _line));
            return tab;
        }

        /// <summary>A document window with one column of tabs, the first one active.</summary>
        protected static DocumentWindow DocumentWindowWith(params DocumentTabItem[] _tabs)
        {
            TabControl tabs = new TabControl();
            foreach (DocumentTabItem tab in _tabs)
            {
                tabs.AddChildGadget(tab);
            }
            tabs.ActivateTab(_tabs[0]);
            DocumentWindow window = new DocumentWindow();
            window.AddChildGadget(tabs);
            return window;
        }
    }
}
