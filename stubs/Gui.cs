// Stand-in for the IDE: its gadget tree, windows, window manager, colours, language texts and
// bookmark types. Gadgets hold state only; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using CorePlugins;
using SolbeTec.Core.Plugins;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Containers;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.Resources;

namespace SolbeTec.GUI
{
    public interface IGadget
    {
    }

    public class GUIBase : IGadget
    {
        public string name;
        public GUIBase parent;
        /// <summary>The module that owns the gadget.</summary>
        public object Owner;
        public string Type, StyleName;
        public bool RequestDisabled, RequireRender;
        protected readonly List<GUIBase> children = new List<GUIBase>();

        public bool Destroyed { get; private set; }

        public GUIBase FocusParent => parent;

        public void AddChildGadget(GUIBase _child)
        {
            _child.parent = this;
            children.Add(_child);
        }

        /// <summary>The first gadget of that type and name below this one.</summary>
        public T FindGadget<T>(string _name) where T : GUIBase => Descendants().OfType<T>().FirstOrDefault(_g => _g.name == _name);

        internal IEnumerable<GUIBase> Descendants() => children.SelectMany(_c => _c.Descendants().Prepend(_c));

        public virtual void Destroy()
        {
            Destroyed = true;
        }

        public virtual void BindModelObject(IChangeable _obj)
        {
        }
    }

    public enum eWindowCloseReason
    {
        CLOSE_BECAUSE_ESCAPED,
    }

    public class Window : GUIBase
    {
        /// <summary>The bookmark number the window shows, -1 for none.</summary>
        public int Bookmark = -1;
        public readonly SystemWeakEvent OnCloseBegin = new SystemWeakEvent();
        private Label m_titleBar;

        /// <summary>The title: the language text of the window's name.</summary>
        public Label WindowTitleBar => m_titleBar ??= new Label { name = name };

        public virtual bool CanBookmark() => true;

        public void Close(eWindowCloseReason _reason)
        {
            OnCloseBegin.Throw();
            Destroy();
            WindowManager.Current.Windows.Remove(this);
        }
    }

    public class PostLayoutEvent
    {
    }

    public interface IWindowInterface
    {
        void SetFocus(GUIBase _gadget, bool _a = true, bool _b = false, bool _c = false);
        void PanToGadget(GUIBase _gadget);
        List<IGadget> CreateLayout(string _name);
        void AddWindow(Window _window);
    }

    public class WindowManager : IWindowInterface
    {
        /// <summary>Host side: the IDE's one window manager.</summary>
        public static WindowManager Current { get; } = new WindowManager();

        /// <summary>Host side: raised after each layout pass.</summary>
        public static readonly SystemWeakEvent<PostLayoutEvent> OnPostLayout = new SystemWeakEvent<PostLayoutEvent>();

        /// <summary>Host side: the open windows.</summary>
        public readonly List<Window> Windows = new List<Window>();

        public GUIBase ActiveGadget { get; private set; }
        public Window ActiveWindow { get; private set; }

        /// <summary>Host side too: focuses the gadget and the window that holds it.</summary>
        public void SetFocus(GUIBase _gadget, bool _a = true, bool _b = false, bool _c = false)
        {
            ActiveGadget = _gadget;
            GUIBase window = _gadget;
            while (window != null && !(window is Window))
            {
                window = window.parent;
            }
            ActiveWindow = window as Window;
        }

        /// <summary>No view is drawn, so there is nothing to pan.</summary>
        public void PanToGadget(GUIBase _gadget)
        {
        }

        /// <summary>The workspace tab (a TabItem in a WorkspaceArea) above the gadget, or null.</summary>
        public TabItem FindContainingWorkspace(GUIBase _gadget)
        {
            for (GUIBase gadget = _gadget.parent; gadget != null; gadget = gadget.parent)
            {
                if (gadget is TabItem tab && tab.parent is WorkspaceArea)
                {
                    return tab;
                }
            }
            return null;
        }

        /// <summary>This host chains no window to another.</summary>
        public GUIBase GetChainLinkParent(GUIBase _gadget) => null;

        /// <summary>Builds the top-level gadgets of the plugin's layout file Layouts/{name}.xml.</summary>
        public List<IGadget> CreateLayout(string _name)
        {
            XElement layout = XElement.Load(Path.Combine(PluginManager.PluginFolder, "Layouts", _name + ".xml"));
            return layout.Elements().Select(Build).ToList<IGadget>();
        }

        private static GUIBase Build(XElement _element)
        {
            Type type = typeof(GUIBase).Assembly.GetTypes().First(_t => _t.Name == _element.Name.LocalName && typeof(GUIBase).IsAssignableFrom(_t));
            GUIBase gadget = (GUIBase)Activator.CreateInstance(type);
            gadget.name = (string)_element.Attribute("name");
            foreach (XElement child in _element.Elements())
            {
                gadget.AddChildGadget(Build(child));
            }
            return gadget;
        }

        public void AddWindow(Window _window)
        {
            Windows.Add(_window);
        }

        /// <summary>Focuses the text editor for the document, opening one when none is open, its cursor at (column, line).</summary>
        internal void ShowDocument(DocumentLink _link, int _column, int _line)
        {
            TextEditorPanel editor = Windows.Where(_w => !_w.Destroyed).SelectMany(_w => _w.Descendants()).OfType<TextEditorPanel>().FirstOrDefault(_e => _e.Link == _link);
            if (editor == null)
            {
                editor = new TextEditorPanel { Link = _link };
                DocumentTabItem tab = new DocumentTabItem { LookupResource = _link.Resource };
                TabControl tabs = new TabControl();
                DocumentWindow window = new DocumentWindow();
                tab.AddChildGadget(editor);
                tabs.AddChildGadget(tab);
                tabs.ActivateTab(tab);
                window.AddChildGadget(tabs);
                AddWindow(window);
            }
            SetFocus(editor);
            editor.DocumentView.SetCursorToPosition(_column, _line);
        }
    }

    public class Colour
    {
        public int red, green, blue, alpha;

        public Colour(int _red, int _green, int _blue, int _alpha)
        {
            red = _red;
            green = _green;
            blue = _blue;
            alpha = _alpha;
        }

        /// <summary>From 0xAABBGGRR.</summary>
        public Colour(uint _packed) : this((int)(_packed & 0xFF), (int)(_packed >> 8 & 0xFF), (int)(_packed >> 16 & 0xFF), (int)(_packed >> 24))
        {
        }
    }

    public static class Language
    {
        private static Dictionary<string, string> ms_texts;

        /// <summary>The text for the key from the plugin's Language/english.json, formatted with the arguments; the key itself when unknown.</summary>
        public static string GetString(string _key, params string[] _args)
        {
            ms_texts ??= JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(PluginManager.PluginFolder, "Language", "english.json")));
            return ms_texts.TryGetValue(_key, out string text) ? string.Format(text, _args ?? new string[0]) : _key;
        }
    }

    public interface IBookmarkManager
    {
        event Action OnBookmarksChanged;
        List<DocumentBookmark> GetDocumentBookmarks(ResourceBase _doc);
        IReadOnlyList<Document2Bookmark> GetDocument2Bookmarks(ResourceBase _doc);
        void UpdateDocument2(ResourceBase _doc, int _startLine, int _endLine, string _text);
        void ApplyActiveBookmarks<T>(Window _window, Func<Bookmark, bool> _compare) where T : Bookmark;
        void UnsetBookmark(Bookmark _bookmark);
    }

    public interface IBookmarkable
    {
        Bookmark MakeBookmark();
    }

    public class Bookmark
    {
        public static IBookmarkManager bookmarkManager;

        public int _id = -1;
        public GUIBase _gadget;
        public Window _owningWindow;
        public IProvideIDE _owner;
        public Bookmark m_subBookmark;
        public ModulePackage _ide;

        /// <summary>Itself, or its sub-bookmark, when that is a DocumentBookmark.</summary>
        public virtual DocumentBookmark GetDocumentBookmark() => this as DocumentBookmark ?? m_subBookmark as DocumentBookmark;
    }

    /// <summary>A place in the active tab of a document window.</summary>
    public class DocumentBookmark : Bookmark
    {
        public ResourceBase _docId;
        public int _line, _column;
        public bool _isShader, _isFragmentShader, _isVertexShader, _isFullscreen;
        private readonly DocumentWindow m_window;
        private readonly DocumentLink m_link;

        public DocumentBookmark(ModulePackage _package, DocumentWindow _window)
        {
            _ide = _package;
            _gadget = m_window = _window;
            DocumentTabItem tab = Enumerable.Range(0, _window.ColumnCount).Select(_i => _window.GetTabControl(_i).ActiveTab).OfType<DocumentTabItem>().FirstOrDefault();
            if (tab == null)
            {
                return;
            }
            _docId = tab.LookupResource;
            _isFragmentShader = tab.DocumentType == eDocumentType.FragmentShader;
            _isVertexShader = tab.DocumentType == eDocumentType.VertexShader;
            _isShader = _isFragmentShader || _isVertexShader;
            if (tab.TabPanel is TextEditorPanel editor)
            {
                m_link = editor.Link;
                _line = editor.DocumentView.Line;
                _column = editor.DocumentView.Column;
            }
        }

        /// <summary>False while its window is open; else reopens the document at the cursor.</summary>
        public bool ShowDocumentWindow()
        {
            if (!m_window.Destroyed)
            {
                return false;
            }
            RechainScripts(null, _isFullscreen);
            return true;
        }

        /// <summary>Opens the document at the cursor.</summary>
        public void RechainScripts(object _context, bool _fullscreen)
        {
            WindowManager.Current.ShowDocument(m_link, _column, _line);
        }
    }

    /// <summary>A line of a document.</summary>
    public class Document2Bookmark : Bookmark
    {
        public DocumentLink Link { get; }
        public int Line { get; private set; }

        public Document2Bookmark(DocumentLink _link, int _line)
        {
            Link = _link;
            Line = _line;
        }

        /// <summary>A bookmark after the start line moves by the delta, never above the start line.</summary>
        public void AdjustRange(int _startLine, int _delta)
        {
            if (Line > _startLine)
            {
                Line = Math.Max(_startLine, Line + _delta);
            }
        }

        public bool isSameDocument(Document2Bookmark _other) => Link.Path == _other.Link.Path;

        public void Display()
        {
            WindowManager.Current.ShowDocument(Link, 0, Line);
        }
    }
}
