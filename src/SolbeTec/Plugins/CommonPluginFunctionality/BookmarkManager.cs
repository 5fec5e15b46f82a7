/*
 * Keeps numbered bookmarks in a dictionary keyed by id, lets shortcut commands set, toggle and
 * jump to them, and raises OnBookmarksChanged after each change. Setting a bookmark climbs from
 * the focused gadget to its window, asks the owning modules to build a bookmark through the
 * "set_bookmark" command, and falls back to document or plain bookmarks when they don't. Text
 * edits shift line bookmarks through UpdateDocument2. Line bookmarks are written to the project
 * layout as project-relative paths when the layout is saved. On load they are held as pending
 * entries and become live bookmarks once the project has finished loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml;
using CorePlugins.Attributes;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using SolbeTec.GUI;
using SolbeTec.Utils;
using SolbeTec.User;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.Core.Plugins;
using SolbeTec.GUI.Gadgets.Containers;
using SolbeTec.Core.Utils;
using CorePlugins;
using SolbeTec.Core;
using SolbeTec.GUI.Gadgets.TextEditor;

namespace SolbeTec.Plugins.CommonPluginFunctionality
{
	[Module("Bookmark Manager", "Handles all bookmarks")]
	public class BookmarkManager : IProvideIDE, IDisposable, IShortcutContext, IBookmarkManager
	{
		/// <summary>
		/// One persisted bookmark: its id, a project-relative document path and a line. Only
		/// Document2Bookmark entries are saved in this form.
		/// </summary>
		private readonly record struct SavedBookmark(int Id, string Path, int Line);

		public event Action	OnBookmarksChanged;
		/// <summary>
		/// Set by the first instance that finishes Initialise. Any later instance sees it and
		/// deactivates itself.
		/// </summary>
		private static BookmarkManager	ms_instance = null;

		private bool			disposed			= false;
		private ModulePackage	m_ide				= null;
		/// <summary>
		/// Live bookmarks keyed by id. The shortcut commands use ids 1 to 9, and entries with
		/// negative keys are skipped when saving.
		/// </summary>
		private Dictionary<int, Bookmark>	m_bookmarks = new Dictionary<int, Bookmark>();
		/// <summary>
		/// Maps a module's ToString() to the command that restores bookmarks that module owns. The
		/// first registration for a module wins.
		/// </summary>
		private Dictionary<string, string> m_types  = new Dictionary<string, string>();
		private const string CodeBookmarksNode      = "CodeBookmarks";
		/// <summary>
		/// Entries read from the layout that are not live yet. It is null when there are none or
		/// once they have been restored.
		/// </summary>
		private List<SavedBookmark> m_pendingBookmarks;

		public ModulePackage Package => m_ide;

		public void Initialise(ModulePackage _ide)
		{
			// Only one manager may be active, so a second instance deactivates itself without
			// registering any handlers.
			if (ms_instance != null) {
				PluginManager.ResourceEditorManager.DeactivateModule(typeof(BookmarkManager), this);
				return;
			}

			m_ide	= _ide;
			if (_ide.Params.Length > 0 && _ide.Params[0] is XmlNode) {
				LoadLayout(_ide.Params[0] as XmlNode);
			}

			// Closing a project drops both live and pending bookmarks, so none carry over into the
			// next project.
			IDE.OnProjectClosed.DoEveryTime(() => { m_bookmarks.Clear(); m_pendingBookmarks = null; });
			UserPrefs.ProjectLayout.OnProjectNodeSave.DoEveryTime(SaveBookmarks);
			UserPrefs.ProjectLayout.OnProjectNodeLoad.DoEveryTime(LoadBookmarks);

			// Published only after the handlers are registered. Bookmark instances reach the
			// manager through the static field set on the next line.
			ms_instance				= this;
			Bookmark.bookmarkManager = this;
		}

		/// <summary>
		/// Collects the document bookmarks, including those that other bookmark kinds expose
		/// through GetDocumentBookmark, whose document is _doc and that still have a gadget.
		/// Returns an empty list when none match.
		/// </summary>
		public List<DocumentBookmark> GetDocumentBookmarks(ResourceBase _doc)
		{
			List<DocumentBookmark> ret = new List<DocumentBookmark>(10);
			foreach (KeyValuePair<int, Bookmark> kv in m_bookmarks) {
				DocumentBookmark doc = kv.Value.GetDocumentBookmark();

				if (doc != null) {
					if (doc._docId == _doc && doc._gadget != null) {
						ret.Add(doc);
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns null rather than an empty list when no Document2Bookmark points at _doc, so
		/// callers must check for null. The list is only allocated on the first match.
		/// </summary>
		public IReadOnlyList<Document2Bookmark> GetDocument2Bookmarks(ResourceBase _doc)
		{
			if (m_bookmarks.Count == 0) {
				return null;
			}

			List<Document2Bookmark> ret = null;
			foreach (Bookmark bookmark in m_bookmarks.Values) {
				if (bookmark is Document2Bookmark doc2Bookmark && doc2Bookmark.Link.Resource == _doc) {
					ret ??= new List<Document2Bookmark>(10);
					ret.Add(doc2Bookmark);
				}
			}

			return ret;
		}

		/// <summary>
		/// Shifts the line bookmarks in doc after an edit that starts at startLine. Returns early
		/// when both lines are negative or when the document holds no such bookmarks.
		/// </summary>
		public void UpdateDocument2(ResourceBase doc, int startLine, int endLine, string text)
		{
			if (startLine < 0 && endLine < 0)
			{
				return;
			}

			IReadOnlyList<Document2Bookmark> bookmarks = GetDocument2Bookmarks(doc);
			if (bookmarks is null)
			{
				return;
			}

			int linesDelta = 0;
			if (!string.IsNullOrEmpty(text))
			{
				for (int index = text.IndexOf('\n'); index != -1; index = text.IndexOf('\n', index + 1))
				{
					linesDelta++;
				}
			}
			else
			{
				linesDelta = startLine - endLine;
			}

			// Every bookmark receives the same start line and delta through AdjustRange.
			for (int i = 0; i < bookmarks.Count; i++)
			{
				bookmarks[i].AdjustRange(startLine, linesDelta);
			}
		}

		[PluginFunction("register_bookmark_type", "", "Register a bookmark type", "command", null)]
		public void RegisterBookmarkType(IProvideIDE _module, string _command)
		{
			// The key is the module's ToString(), so a later registration under the same key is
			// ignored rather than replacing the existing command.
			if (!m_types.ContainsKey(_module.ToString())) {
				m_types.Add(_module.ToString(), _command);
			}
		}

		/// <summary>
		/// Marks _window as the holder of every bookmark of type T that _compare accepts. It sets
		/// the window's indicator to the bookmark id and points the bookmark at the window. If
		/// several bookmarks match, the window ends up showing the last id applied.
		/// </summary>
		public void ApplyActiveBookmarks<T>(Window _window, Func<Bookmark, bool> _compare) where T : Bookmark
		{
			foreach (KeyValuePair<int, Bookmark> kv in m_bookmarks.Where(kvp => kvp.Value is T && kvp.Key != -1 && _compare(kvp.Value)))
			{
				_window.Bookmark = kv.Key;
				kv.Value._gadget = _window;
				kv.Value._owningWindow = _window;
			}

			// The second pass checks each entry's sub-bookmark. A null sub-bookmark fails the type
			// test and is skipped. On a match, the outer bookmark is attached to the window under
			// the outer id.
			foreach (KeyValuePair<int, Bookmark> kv in m_bookmarks)
			{
				Bookmark bookmark = kv.Value.m_subBookmark;
				if (bookmark is T && _compare(bookmark))
				{
					_window.Bookmark = kv.Key;
					kv.Value._gadget = _window;
					kv.Value._owningWindow = _window;
				}
			}
		}

		private void SaveBookmarks(XmlElement _rootNode)
		{
			// Keeps only non-negative ids that hold a Document2Bookmark with a link and a usable
			// path. Every other kind of bookmark is left out of the layout.
			var bookmarks = m_bookmarks
				.Where(kvp => kvp.Key >= 0)
				.Select(kvp => kvp.Value is Document2Bookmark doc2Bookmark && doc2Bookmark.Link != null
					? new SavedBookmark(kvp.Key, ProjectRelativePath(doc2Bookmark.Link.Path), doc2Bookmark.Line)
					: (SavedBookmark?)null)
				.Where(x => x.HasValue && !string.IsNullOrEmpty(x.Value.Path))
				.Select(x => x.Value)
				.ToList();

			// Entries that were loaded but not restored yet are written back, so a save made
			// before the project finishes loading keeps them. An id that already has a live
			// bookmark wins over its pending entry.
			if (m_pendingBookmarks is not null)
			{
				bookmarks.AddRange(m_pendingBookmarks.Where(x => !m_bookmarks.ContainsKey(x.Id)));
			}

			// With nothing to save, no CodeBookmarks element is written at all. Loading treats a
			// missing element as meaning no bookmarks.
			if (_rootNode is null || bookmarks.Count == 0)
			{
				return;
			}

			XmlDocument ownerDocument = _rootNode.OwnerDocument;
			XmlElement bookmarksNode = ownerDocument.CreateElement(CodeBookmarksNode);
			foreach ((int id, string path, int line) in bookmarks)
			{
				XmlElement node = ownerDocument.CreateElement("Bookmark");
				// The invariant culture keeps the numbers readable by the matching TryParse calls
				// in LoadBookmarks on any locale.
				node.SetAttribute("id", id.ToString(CultureInfo.InvariantCulture));
				node.SetAttribute("path", path);
				node.SetAttribute("line", line.ToString(CultureInfo.InvariantCulture));
				bookmarksNode.AppendChild(node);
			}

			_rootNode.AppendChild(bookmarksNode);
		}

		private void LoadBookmarks(XmlElement _rootNode)
		{
			// Any earlier pending list is discarded first, so a layout without bookmarks leaves
			// nothing pending.
			m_pendingBookmarks = null;

			XmlNodeList bookmarkNodes = _rootNode?.SelectNodes($"{CodeBookmarksNode}/Bookmark");
			if (bookmarkNodes is null || bookmarkNodes.Count == 0)
			{
				return;
			}

			m_pendingBookmarks = new List<SavedBookmark>(bookmarkNodes.Count);
			foreach (XmlElement bookmarkNode in bookmarkNodes)
			{
				string path = bookmarkNode.GetAttribute("path");
				// An entry with an empty path, or with a non-numeric or negative id or line, is
				// skipped on its own rather than failing the whole load.
				if (!string.IsNullOrEmpty(path)
				    && int.TryParse(bookmarkNode.GetAttribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int id)
				    && int.TryParse(bookmarkNode.GetAttribute("line"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int line)
				    && id >= 0
				    && line >= 0)
				{
					m_pendingBookmarks.Add(new SavedBookmark(id, path, line));
				}
			}

			// Links can only be resolved once the project's documents exist. If loading is still
			// running, restoring waits for a single project-loaded message.
			if (IDE.IsProjectLoadingComplete)
			{
				RestorePendingBookmarks();
			}
			else
			{
				IDE.OnProjectLoaded.DoOnce((IDE.ProjectLoadedMessage _) => RestorePendingBookmarks());
			}
		}

		private void RestorePendingBookmarks()
		{
			// The pending list is detached before any work is done, so its entries are restored at
			// most once per load.
			List<SavedBookmark> pendingBookmarks = m_pendingBookmarks;
			m_pendingBookmarks = null;

			if (pendingBookmarks is null || pendingBookmarks.Count == 0 || ProjectInfo.Current is null)
			{
				return;
			}

			// Indexes every document link in the project by its project-relative path, ignoring
			// case. When two links share a path, TryAdd keeps the first one found.
			Dictionary<string, DocumentLink> linksByPath = new Dictionary<string, DocumentLink>(StringComparer.OrdinalIgnoreCase);
			foreach (IProvideText document in ProjectInfo.Current.GetResources(ContainerSorting.None, true).OfType<IProvideText>())
			{
				foreach (DocumentLink link in document.DocumentLinks)
				{
					string path = ProjectRelativePath(link.Path);
					if (!string.IsNullOrEmpty(path))
					{
						linksByPath.TryAdd(path, link);
					}
				}
			}

			foreach (SavedBookmark bookmark in pendingBookmarks)
			{
				// An id that already has a live bookmark is left alone. A saved path with no
				// matching link in the project is dropped.
				if (!m_bookmarks.ContainsKey(bookmark.Id) && linksByPath.TryGetValue(bookmark.Path, out DocumentLink link))
				{
					m_bookmarks[bookmark.Id] = new Document2Bookmark(link, bookmark.Line) {
						_id = bookmark.Id,
						_ide = m_ide
					};
				}
			}

			// Listeners are notified even when no entry was restored.
			ThrowChanged();
		}

		/// <summary>
		/// Normalises a path to forward slashes and strips the project directory when the path lies
		/// inside it. With project directory "C:\Proj\" and path "C:\Proj\scripts\a.gml", the
		/// prefix "C:/Proj/" matches and "scripts/a.gml" is returned. A path outside the project
		/// comes back whole with forward slashes, and null or empty input gives null.
		/// </summary>
		private static string ProjectRelativePath(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}

			string relativePath = path.Replace('\\', '/');
			// Trailing slashes are trimmed so the prefix test adds exactly one separator, whether
			// or not the expanded directory ends in one.
			string projectDirectory = MacroExpansion.Expand("${project_dir}")?.Replace('\\', '/').TrimEnd('/');
			if (!string.IsNullOrEmpty(projectDirectory) && relativePath.StartsWith(projectDirectory + "/", StringComparison.OrdinalIgnoreCase))
			{
				relativePath = relativePath[(projectDirectory.Length + 1)..];
			}

			return relativePath;
		}

		private void LoadLayout(XmlNode _node)
		{
		}

		/// <summary>
		/// Returns null when the gadget is neither inside a workspace tab nor a tab itself.
		/// Otherwise returns the nearest bookmarkable window above the gadget, or the gadget itself
		/// when there is none.
		/// </summary>
		private GUIBase FindParent(GUIBase _gadget)
		{
			TabItem ti = m_ide.WindowManager.FindContainingWorkspace(_gadget);
			if (ti == null) {
				ti = _gadget as TabItem;
			}
			if (ti == null) {
				return null;
			}

			Window window = FindParentWindow(_gadget, true);
			if (window != null) {
				return window;
			}

			return _gadget;
		}

		/// <summary>
		/// When _getChainlinkParent is set, first climbs the chain-link parents to the topmost one.
		/// It then returns the first window on the focus-parent path that allows bookmarks. Returns
		/// null when that path ends without such a window.
		/// </summary>
		private Window FindParentWindow(GUIBase _gadget, bool _getChainlinkParent)
		{
			if (_getChainlinkParent) {
				GUIBase parent = _gadget;
				while (parent != null) {
					parent = m_ide.WindowManager.GetChainLinkParent(_gadget);
					if (parent != null) {
						_gadget = parent;
					}
				}
			}

			Window window = _gadget as Window;
			if (window != null) {
				if (window.CanBookmark()) {
					return window;
				}
			}

			// A window that refuses bookmarks passes the search on to the next window up; the
			// recursive call tests that window with CanBookmark at the top.
			_gadget = _gadget.FocusParent;
			while (!(_gadget is Window)) {
				if (_gadget == null) {
					return null;
				}
				_gadget = _gadget.FocusParent;
			}
			if (_gadget == null) {
				return null;
			}

			return FindParentWindow(_gadget, _getChainlinkParent);
		}

		private void ThrowChanged()
		{
			OnBookmarksChanged?.Invoke();
		}

		/// <summary>
		/// Implements the toggle: it removes the bookmark and returns true only when _bookmarkId is
		/// already set at the same place as the current focus. For a Document2Bookmark, the same
		/// place means the same document and line as the bookmark the focused gadget would make.
		/// For other bookmarks it means the same line in the active document window, or the focused
		/// gadget's window owning the bookmark.
		/// </summary>
		private bool TryUnsetBookmark(int _bookmarkId, Window _window, GUIBase _gadget)
		{
			Bookmark bookmark = null;
			if (!m_bookmarks.TryGetValue(_bookmarkId, out bookmark)) {
				return false;
			}
			Document2Bookmark doc2Bookmark = bookmark as Document2Bookmark;
			if (doc2Bookmark != null) {
				Document2Bookmark doc2BookmarkNew = (_gadget as IBookmarkable)?.MakeBookmark() as Document2Bookmark;
				if (doc2BookmarkNew != null && doc2BookmarkNew.isSameDocument(doc2Bookmark) && doc2BookmarkNew.Line == doc2Bookmark.Line) {
					UnsetBookmark(bookmark, _bookmarkId);
					doc2Bookmark._gadget = null;
					return true;
				} else {
					return false;
				}
			}
			if (bookmark._gadget == null) {
				return false;
			}
			// The bookmark is compared with a fresh one built from the active document window.
			// Pressing the same key on the same line clears it, while any other line returns false
			// so SetBookmark can move it.
			DocumentBookmark doc = bookmark.GetDocumentBookmark();
			if (doc != null && m_ide.WindowManager.ActiveWindow is DocumentWindow) {
				DocumentBookmark activeDoc = new DocumentBookmark(m_ide, m_ide.WindowManager.ActiveWindow as DocumentWindow);
				if (doc._line == activeDoc._line && doc._docId == activeDoc._docId) {
					UnsetBookmark(bookmark, _bookmarkId);
					doc._gadget = null;
					return true;
				} else {
					return false;
				}
			} else if (bookmark._owningWindow == _window) {
				UnsetBookmark(bookmark, _bookmarkId);
				return true;
			}

			return false;
		}

		public void UnsetBookmark(Bookmark bookmark)
		{
			UnsetBookmark(bookmark, bookmark._id);
		}

		/// <summary>
		/// If another bookmark shares the owning window, that window's indicator switches to the
		/// other bookmark's id; otherwise it is cleared to -1. The entry is then removed from the
		/// dictionary.
		/// </summary>
		private void UnsetBookmark(Bookmark bookmark, int _bookmarkId)
		{
			if (!SwitchToPreviousBookmark(bookmark)) {
				if (bookmark._owningWindow != null) {
					bookmark._owningWindow.Bookmark = -1;
				}
			}

			bookmark._owningWindow = null;
			bookmark._gadget = null;
			m_bookmarks.Remove(_bookmarkId);
		}

		/// <summary>
		/// Walks the entries from last to first in the dictionary's enumeration order and uses the
		/// first other bookmark with the same owning window. Each step fetches its element with
		/// ElementAt.
		/// </summary>
		private bool SwitchToPreviousBookmark(Bookmark _bookmark)
		{
			for (int i = m_bookmarks.Count - 1; i > -1; --i) {
				Bookmark b = m_bookmarks.Values.ElementAt(i);
				if (_bookmark != b && _bookmark._owningWindow != null && _bookmark._owningWindow == b._owningWindow) {
					_bookmark._owningWindow.Bookmark = m_bookmarks.Keys.ElementAt(i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds a bookmark for gadget without storing it. It asks each owner up the Owner chain
		/// to make one through "set_bookmark", then falls back to the active document window.
		/// Returns null for a null gadget, a workspace area, or a gadget outside any workspace.
		/// </summary>
		[PluginFunction("yyStoreBookmark", "store_bookmark", "Store bookmark", "function", null)]
		public Bookmark StoreBookmark(GUIBase gadget)
		{
			if (gadget == null) {
				return null;
			}
			GUIBase parent = null;
			if (!(gadget is WorkspaceArea)) {
				parent = FindParent(gadget);
			}
			if (parent == null) {
				return null;
			}
			Bookmark bookmark = null;

			while (bookmark == null && parent != null && parent.Owner != null) {
				bookmark = Command.execute_object("set_bookmark", parent.Owner) as Bookmark;
				parent = parent.Owner as GUIBase;
			}

			if (bookmark == null && m_ide.WindowManager.ActiveWindow is DocumentWindow) {
				bookmark = new DocumentBookmark(m_ide, m_ide.WindowManager.ActiveWindow as DocumentWindow);
			}

			return bookmark;
		}

		[PluginFunction("yyRestorebookmark", "restore_bookmark", "Restore bookmark", "function", null)]
		public void RestoreBookmark(object _bookmark)
		{
			// Replays a bookmark from StoreBookmark. If its owner registered a command, that
			// command runs; if the owner registered none, nothing happens. A bookmark without an
			// owner reopens itself when it is a document kind.
			Bookmark bookmark = _bookmark as Bookmark;

			if (bookmark == null) {
				return;
			}
			if (bookmark._owner != null) {
				if (m_types.TryGetValue(bookmark._owner.ToString(), out string command)) {
					Command.execute(command, bookmark);
				}
			} else {
				if (bookmark is DocumentBookmark) {
					(bookmark as DocumentBookmark).RechainScripts(null, false);
				} else if (bookmark is Document2Bookmark) {
					(bookmark as Document2Bookmark).Display();
				}
			}
		}

		/// <summary>
		/// Sets or toggles the bookmark with this id at the focused gadget. The toggle check runs
		/// before a new bookmark is built, so repeating the key on the same spot clears the
		/// bookmark instead of recreating it.
		/// </summary>
		private void SetBookmark(int _bookmarkId)
		{
			GUIBase gadget = m_ide.WindowManager.ActiveGadget != null ? m_ide.WindowManager.ActiveGadget : m_ide.WindowManager.ActiveWindow;
			if (gadget == null) {
				return;
			}
			GUIBase parent = null;
			if (!(gadget is WorkspaceArea)) {
				parent = FindParent(gadget);
			}
			if (parent == null) {
				return;
			}
			if (!IsBookmarkAllowed(parent)) {
				return;
			}

			if (TryUnsetBookmark(_bookmarkId, FindParentWindow(gadget, false), gadget)) {
				ThrowChanged();
				return;
			}

			Bookmark bookmark = null;
			// Unlike StoreBookmark, this walks up parent links and asks each owner for a bookmark,
			// stamping the id and gadget on the first one returned.
			while (bookmark == null && parent != null) {
				if (parent.Owner != null) {
					bookmark = Command.execute_object("set_bookmark", parent.Owner) as Bookmark;
					if (bookmark != null) {
						bookmark._id = _bookmarkId;
						bookmark._gadget = gadget;
					}
				}
				parent = parent.parent;
			}

			Document2Bookmark doc2Bookmark = bookmark as Document2Bookmark;
			if (doc2Bookmark != null) {
				// A line holds at most one number, so any other id set on the same document and
				// line is unset. ToList copies the matches so the dictionary can change inside the
				// loop.
				foreach (KeyValuePair<int, Bookmark> kv in m_bookmarks.Where(kv => kv.Key != _bookmarkId && kv.Value is Document2Bookmark doc2 && doc2.isSameDocument(doc2Bookmark) && doc2.Line == doc2Bookmark.Line).ToList()) {
					UnsetBookmark(kv.Value, kv.Key);
				}
			}

			if (bookmark == null) {
				// Used when no owner made a bookmark: a document bookmark from the active document
				// window, or one made by the focused IBookmarkable gadget.
				if (m_ide.WindowManager.ActiveWindow is DocumentWindow) {
					bookmark = new DocumentBookmark(m_ide, m_ide.WindowManager.ActiveWindow as DocumentWindow);
					bookmark._id = _bookmarkId;

					DocumentBookmark doc = bookmark as DocumentBookmark;

					// Document bookmarks under a different id on the same line are dropped, so the
					// line keeps only this id.
					foreach (DocumentBookmark b in GetDocumentBookmarks(doc._docId)) {
						if (b._line == doc._line && b._id != doc._id) {
							m_bookmarks.Remove(b._id);
						}
					}
				} else {
					IBookmarkable bookmarkable = m_ide.WindowManager.ActiveGadget as IBookmarkable;
					if (bookmarkable != null) {
						bookmark = bookmarkable.MakeBookmark();
					}
				}
			}
			// A plain Bookmark holding just the gadget is the last resort, so every call that gets
			// past the earlier checks stores something.
			if (bookmark == null) {
				bookmark = new Bookmark();
				bookmark._gadget = gadget;
			}
			// The id is stamped again because the fallback paths create bookmarks without one, and
			// any nested document bookmark must carry the same id.
			bookmark._id = _bookmarkId;
			if (bookmark.GetDocumentBookmark() != null) {
				bookmark.GetDocumentBookmark()._id = _bookmarkId;
			}

			SetWindowBookmark(bookmark, _bookmarkId);
		}

		private bool IsBookmarkAllowed(GUIBase _gadget)
		{
			Window win = _gadget as Window;
			if (win == null) {
				return true;
			}
			return win.CanBookmark();
		}

		/// <summary>
		/// Stores the bookmark under the id and moves the id's indicator. The window that held the
		/// id before is reset to -1 unless it is destroyed. The new window is the bookmark's gadget
		/// if that is a window, otherwise the active window.
		/// </summary>
		private void SetWindowBookmark(Bookmark _bookmark, int _bookmarkId)
		{
			Window newWin = _bookmark._gadget as Window ?? m_ide.WindowManager.ActiveWindow as Window;
			Bookmark prevBookmark;
			if (m_bookmarks.TryGetValue(_bookmarkId, out prevBookmark))
			{
				if (prevBookmark != null && prevBookmark._owningWindow != null && !prevBookmark._owningWindow.Destroyed)
				{
					prevBookmark._owningWindow.Bookmark = -1;
				}
			}

			if (newWin != null) {
				newWin.Bookmark = _bookmarkId;
			}
			_bookmark._owningWindow = newWin;
			m_bookmarks[_bookmarkId] = _bookmark;
			ThrowChanged();
		}

		[PluginFunction("yy_update_bookmark", "update_bookmark", "Update the bookmark with new details", "function", null)]
		public void UpdateBookmark(Bookmark _bookmark)
		{
			// A bookmark with a negative id is ignored. Otherwise the entry replaces whatever the
			// id held, and listeners are notified.
			if (_bookmark._id < 0) {
				return;
			}

			m_bookmarks[_bookmark._id] = _bookmark;
			ThrowChanged();
		}

		/// <summary>
		/// Searches every column and tab of a live document window for the tab showing the
		/// bookmark's document. It activates that tab and puts the cursor at the saved column and
		/// line. A shader bookmark matches only a tab of the same shader kind; any other bookmark
		/// matches the first tab for its document.
		/// </summary>
		private bool TryDocumentBookmark(GUIBase _gadget, Bookmark _bookmark)
		{
			DocumentBookmark doc = _bookmark as DocumentBookmark;
			if (doc == null) {
				return false;
			}

			if (_gadget is DocumentWindow) {
				DocumentWindow docWin = _gadget as DocumentWindow;
				if (!docWin.Closing && !docWin.Destroyed) {
					for (int i = 0; i < docWin.ColumnCount; ++i) {
						TabControl tabControl = docWin.GetTabControl(i);
						for (int j = 0; j < tabControl.TabCount; ++j) {
							DocumentTabItem tab = tabControl.GetTab(j) as DocumentTabItem;
							if (tab != null && tab.LookupResource == doc._docId) {
								if (!doc._isShader || ((!doc._isFragmentShader || eDocumentType.FragmentShader == tab.DocumentType) && (!doc._isVertexShader || eDocumentType.VertexShader == tab.DocumentType))) {
									tabControl.ActivateTab(tab);

									TextEditorPanel textTab = tab.TabPanel as TextEditorPanel;
									if (textTab != null) {
										m_ide.WindowManager.SetFocus(textTab, true, false, false);
										textTab.DocumentView.SetCursorToPosition(doc._column, doc._line);
									}
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Jumps to the bookmark with this id, trying these steps in order: a Document2Bookmark
		/// displays itself; a document bookmark shows its own window; the saved gadget is focused
		/// and its tab searched; the owner's registered command runs; the scripts are rechained.
		/// When the first two steps succeed they return directly. Every later step stores the
		/// bookmark again so the window indicator follows it. Unknown ids and bookmarks without a
		/// gadget are ignored.
		/// </summary>
		private void GetBookmark(int _bookmarkId)
		{
			Bookmark bookmark = null;
			m_bookmarks.TryGetValue(_bookmarkId, out bookmark);
			if (bookmark is Document2Bookmark doc2Bookmark) {
				doc2Bookmark.Display();
				return;
			}
			if (bookmark == null) {
				return;
			}
			if (bookmark._gadget == null) {
				return;
			}
			DocumentBookmark doc = bookmark.GetDocumentBookmark();
			if (doc != null && doc.ShowDocumentWindow()) {
				return;
			}

			if (bookmark._gadget != null && !bookmark._gadget.Destroyed) {
				m_ide.WindowManager.SetFocus(bookmark._gadget, true, false, false);
				m_ide.WindowManager.PanToGadget(bookmark._gadget);

				if (TryDocumentBookmark(bookmark._gadget, bookmark)) {
					SetWindowBookmark(bookmark, _bookmarkId);
					return;
				}
			}
			if (bookmark._owner != null) {
				if (m_types.TryGetValue(bookmark._owner.ToString(), out string command)) {
					Command.execute(command, bookmark);
				}
			} else if (bookmark is DocumentBookmark) {
				DocumentBookmark tmpBmark = bookmark as DocumentBookmark;
				tmpBmark.RechainScripts(null, tmpBmark._isFullscreen);
			}
			SetWindowBookmark(bookmark, _bookmarkId);
		}

		/// <summary>
		/// The nine set and get pairs only bind ids 1 to 9 to commands. All of the logic lives in
		/// SetBookmark and GetBookmark.
		/// </summary>
		[PluginFunction("SetBookmark1", "set_bookmark_1", "Set bookmark 1", "function", null)]
		public void SetBookmark1()
		{
			SetBookmark(1);
		}

		[PluginFunction("SetBookmark2", "set_bookmark_2", "Set bookmark 2", "function", null)]
		public void SetBookmark2()
		{
			SetBookmark(2);
		}

		[PluginFunction("SetBookmark3", "set_bookmark_3", "Set bookmark 3", "function", null)]
		public void SetBookmark3()
		{
			SetBookmark(3);
		}

		[PluginFunction("SetBookmark4", "set_bookmark_4", "Set bookmark 4", "function", null)]
		public void SetBookmark4()
		{
			SetBookmark(4);
		}

		[PluginFunction("SetBookmark5", "set_bookmark_5", "Set bookmark 5", "function", null)]
		public void SetBookmark5()
		{
			SetBookmark(5);
		}

		[PluginFunction("SetBookmark6", "set_bookmark_6", "Set bookmark 6", "function", null)]
		public void SetBookmark6()
		{
			SetBookmark(6);
		}

		[PluginFunction("SetBookmark7", "set_bookmark_7", "Set bookmark 7", "function", null)]
		public void SetBookmark7()
		{
			SetBookmark(7);
		}

		[PluginFunction("SetBookmark8", "set_bookmark_8", "Set bookmark 8", "function", null)]
		public void SetBookmark8()
		{
			SetBookmark(8);
		}

		[PluginFunction("SetBookmark9", "set_bookmark_9", "Set bookmark 9", "function", null)]
		public void SetBookmark9()
		{
			SetBookmark(9);
		}

		[PluginFunction("GetBookmark1", "get_bookmark_1", "Get bookmark 1", "function", null)]
		public void GetBookmark1()
		{
			GetBookmark(1);
		}

		[PluginFunction("GetBookmark2", "get_bookmark_2", "Get bookmark 2", "function", null)]
		public void GetBookmark2()
		{
			GetBookmark(2);
		}

		[PluginFunction("GetBookmark3", "get_bookmark_3", "Get bookmark 3", "function", null)]
		public void GetBookmark3()
		{
			GetBookmark(3);
		}

		[PluginFunction("GetBookmark4", "get_bookmark_4", "Get bookmark 4", "function", null)]
		public void GetBookmark4()
		{
			GetBookmark(4);
		}

		[PluginFunction("GetBookmark5", "get_bookmark_5", "Get bookmark 5", "function", null)]
		public void GetBookmark5()
		{
			GetBookmark(5);
		}

		[PluginFunction("GetBookmark6", "get_bookmark_6", "Get bookmark 6", "function", null)]
		public void GetBookmark6()
		{
			GetBookmark(6);
		}

		[PluginFunction("GetBookmark7", "get_bookmark_7", "Get bookmark 7", "function", null)]
		public void GetBookmark7()
		{
			GetBookmark(7);
		}

		[PluginFunction("GetBookmark8", "get_bookmark_8", "Get bookmark 8", "function", null)]
		public void GetBookmark8()
		{
			GetBookmark(8);
		}

		[PluginFunction("GetBookmark9", "get_bookmark_9", "Get bookmark 9", "function", null)]
		public void GetBookmark9()
		{
			GetBookmark(9);
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Clearing the event drops every subscriber, so listeners are not kept by a disposed
		/// manager. The finalizer passes false and skips this step.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed) {
				if (disposing) {
					OnBookmarksChanged = null;
				}

				// There are no unmanaged resources to release, but
				// if we add them, they need to be released here.
			}
			disposed = true;
		}

		~BookmarkManager()
		{
			Dispose(false);
		}
	}
}
