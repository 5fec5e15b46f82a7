/*
 * Keeps a table of numbered bookmark slots that remember a place in the IDE and jumps back to
 * them; the commands here set and get slots 1 to 9. Setting a slot climbs from the active gadget
 * to a bookmarkable parent. If the slot already marks that place, it is cleared. Otherwise a
 * bookmark is taken from the first source that gives one: owners through the set_bookmark command,
 * then the active document window, then an IBookmarkable gadget, and finally a plain bookmark.
 * Each stored bookmark records its owning window, whose Bookmark property holds the slot number
 * (-1 for none), and OnBookmarksChanged reports changes. Getting a slot focuses, reopens or
 * replays the target, and the table is emptied whenever a project closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Containers;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.CommonPluginFunctionality
{
    /// <summary>
    /// Only one instance becomes active (see Initialise), and bookmark objects reach it through the
    /// static Bookmark.bookmarkManager set there.
    /// </summary>
    [Module("Bookmark Manager", "Handles all bookmarks")]
    public class BookmarkManager : IProvideIDE, IDisposable, IShortcutContext, IBookmarkManager
    {
        // --| Fields |--------------------------------------------------------

        private static BookmarkManager ms_instance;         // singleton reference

        /// <summary>
        /// Set by the first Dispose call, so later calls, including the finalizer's, do nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Slot number to bookmark. The window a bookmark marks stores the same number in its
        /// Bookmark property, so entries and windows have to be changed together.
        /// </summary>
        private Dictionary<int, Bookmark> m_bookmarks = new Dictionary<int, Bookmark>();
        /// <summary>
        /// Maps a module's ToString() text to the command that restores bookmarks owned by that
        /// module; filled by RegisterBookmarkType and read by RestoreBookmark and GetBookmark.
        /// </summary>
        private Dictionary<string, string> m_types = new Dictionary<string, string>();

        // --| Properties |---------------------------------------------------

        /// <summary>Event raised when bookmarks changes</summary>
        public event Action OnBookmarksChanged;

        /// <summary>The module package that this module item belongs to</summary>
        public ModulePackage Package => m_ide;

        /// <summary>
        /// Null until Initialise succeeds; a second, deactivated instance never sets it.
        /// </summary>
        private ModulePackage m_ide;

        // --| Methods |------------------------------------------------------

        public void Initialise(ModulePackage _ide)
        {
            // A later instance deactivates itself and returns before touching m_ide or the static
            // references, leaving the first instance in charge.
            if (ms_instance != null)
            {
                // there can be no more than one!
                PluginManager.ResourceEditorManager.DeactivateModule(typeof(BookmarkManager), this);
                return;
            }
            m_ide = _ide;

            // Load the subsystem param
            if (m_ide.Params.Length > 0 && m_ide.Params[0] is XmlNode)
            {
                // Only the first package parameter is read, and only when it is an XmlNode.
                LoadLayout(m_ide.Params[0] as XmlNode);
            }

            // Bookmarks point at windows and resources of the open project, so the table is
            // emptied each time a project closes.
            IDE.OnProjectClosed.DoEveryTime(() => m_bookmarks.Clear());

            ms_instance = this;
            // Lets bookmark objects call back into this manager.
            Bookmark.bookmarkManager = this;
        }


        /// <summary>
        /// Scans every bookmark linearly and returns the document bookmarks for the given resource
        /// that still have a gadget; the result is an empty list, never null, when nothing matches.
        /// </summary>
        public List<DocumentBookmark> GetDocumentBookmarks(ResourceBase _doc)
        {
            // Hmmm... I could use a dictionary and index it by the doc....
            // But, we aren't expecting that many bookmarks, so the slow lookup is fine, for now.
            var bookmarks = new List<DocumentBookmark>(10);
            foreach (var bm in m_bookmarks)
            {
                var dbm = bm.Value.GetDocumentBookmark();
                // GetDocumentBookmark returns null for bookmarks that are not document based, and
                // entries whose gadget was cleared by an unset are skipped.
                if (dbm != null && dbm._docId == _doc && dbm._gadget != null)
                {
                    bookmarks.Add(dbm);
                }
            }
            return bookmarks;
        }

        /// <summary>
        /// Unlike GetDocumentBookmarks, this returns null rather than an empty list when the table
        /// is empty or no Document2Bookmark matches, so callers have to check for null.
        /// </summary>
        public IReadOnlyList<Document2Bookmark> GetDocument2Bookmarks(ResourceBase _doc)
        {
            // Hmmm... I could use a dictionary and index it by the doc....
            // But, we aren't expecting that many bookmarks, so the slow lookup is fine, for now.
            if (m_bookmarks.Count == 0)
            {
                return null;
            }

            List<Document2Bookmark> bookmarks = null;
            foreach (Bookmark bookmark in m_bookmarks.Values)
            {
                var dbm = bookmark as Document2Bookmark;
                if (dbm != null && dbm.Link.Resource == _doc)
                {
                    // The list is only allocated once a match is found.
                    bookmarks ??= new List<Document2Bookmark>(10);
                    bookmarks.Add(dbm);
                }
            }
            return bookmarks;
        }

        /// <summary>
        /// Called after an edit to a resource so its Document2Bookmarks follow the text; each
        /// bookmark's AdjustRange decides what the start line and delta mean for its own line.
        /// </summary>
        public void UpdateDocument2(ResourceBase doc, int startLine, int endLine, string text)
        {
            // Both bounds negative means there is no range, so nothing moves; a single negative
            // bound still goes through.
            if (startLine < 0 && endLine < 0)
            {
                return;
            }

            // Null when the resource has no such bookmarks.
            var bookmarks = GetDocument2Bookmarks(doc);
            if (bookmarks == null)
            {
                return;
            }

            int lineDelta = 0;
            if (!string.IsNullOrEmpty(text))
            {
                // Count the newlines

                for (int i = text.IndexOf('\n'); i != -1; i = text.IndexOf('\n', i + 1))
                {
                    lineDelta++;
                }
            }
            else
            {
                lineDelta = startLine - endLine;
            }

            for (int i = 0; i < bookmarks.Count; i++)
            {
                bookmarks[i].AdjustRange(startLine, lineDelta);
            }
        }

        /// <summary>
        /// Only the first command registered for a module is kept; later registrations under the
        /// same ToString() text are ignored.
        /// </summary>
        [PluginFunction("register_bookmark_type", "", "Register a bookmark type", "command")]
        public void RegisterBookmarkType(IProvideIDE _module, string _command)
        {
            if (!m_types.ContainsKey(_module.ToString()))
            {
                m_types.Add(_module.ToString(), _command);
            }
        }

        /// <summary>
        /// Points every bookmark of type T that _compare accepts at _window and gives the window
        /// that bookmark's slot number. The first pass checks top-level bookmarks and skips slot
        /// -1. The second pass checks each bookmark's sub-bookmark but updates the outer bookmark,
        /// and _compare never sees a null there. When several match, the window keeps the slot of
        /// the last one visited.
        /// </summary>
        public void ApplyActiveBookmarks<T>(Window _window, Func<Bookmark, bool> _compare)
            where T : Bookmark
        {
            foreach (var kvp in m_bookmarks.Where(kvp => kvp.Value is T && kvp.Key != -1 && _compare(kvp.Value)))
            {
                _window.Bookmark = kvp.Key;
                kvp.Value._gadget = _window;
                kvp.Value._owningWindow = _window;
            }

            foreach (var kvp in m_bookmarks)
            {
                var subBookmark = kvp.Value.m_subBookmark;
                // Check first just to ignore casting of null - that's basically it
                if (subBookmark is T && _compare(subBookmark))
                {
                    _window.Bookmark = kvp.Key;
                    kvp.Value._gadget = _window;
                    kvp.Value._owningWindow = _window;
                }
            }
        }


        // --| Layout saving

        private void SaveBookmarks(XmlDocument _xmlDoc)
        {
        }

        private void LoadLayout(XmlNode _node)
        {
        }


        // --| Utility functions


        // Get the window for a bookmark - walk up the tree while we haven't got a TabItem, Resource, or Individual
        private GUIBase FindParent(GUIBase _gadget)
        /* Walk the tree to find the first parent that are owned by:
         *    A (parentless) tabcontrol, which is owned by an area, and the owning window is 
         *    a (parentless) resource editor window, which is owned by a resource
         *    a workspace window, which is owned by an (anonymous/individual) resource
         */
        {
            // Prefers the workspace tab that contains the gadget. Failing that, the gadget counts
            // only if it is itself a TabItem, and anything else yields null, which callers treat
            // as not bookmarkable.
            TabItem tabItem = m_ide.WindowManager.FindContainingWorkspace(_gadget);
            // See if the active gadget is in a workspace - we will store that
            if (tabItem == null)
            {
                // try the active one?
                tabItem = _gadget as TabItem;
            }

            if (tabItem == null)
            {
                return null;
            }
            _ = tabItem.TabPanel;
            // Also store the containing workspace, this will be restored if the resource editor is showing an instance of the same resource
            Window parentWorkspace = FindParentWindow(_gadget, true);
            // The first bookmarkable window above the gadget wins; if there is none, the gadget
            // itself is returned.
            if (parentWorkspace != null)
            {
                return parentWorkspace;
            }

            return _gadget;
        }


        /// <summary>
        /// Returns the nearest window that allows bookmarking, or null. A window whose CanBookmark
        /// is false is passed over and the search goes on from its FocusParent by recursion. With
        /// _getChainlinkParent true, each recursion first climbs the chain links again from that
        /// window.
        /// </summary>
        private Window FindParentWindow(GUIBase _gadget, bool _getChainlinkParent)
        {
            /* Walk the tree to find the first window parent
             *     If _getChainlinkParent is true, follow the chain link all the way to the top first
             */
            // Go to the top, cos the chain link are where we'll find the tabs etc.
            if (_getChainlinkParent)
            {
                // Each pass asks for the chain-link parent of the current top and moves up to it;
                // the loop ends when there is none.
                GUIBase chainParent = _gadget;
                while (chainParent != null)
                {
                    chainParent = m_ide.WindowManager.GetChainLinkParent(_gadget);
                    if (chainParent != null)
                    {
                        _gadget = chainParent;
                    }
                }
            }

            if (_gadget is Window window)
            {
                if (window.CanBookmark())
                {
                    return window;
                }
            }

            // Next, get the parent window
            _gadget = _gadget.FocusParent;
            // Climbs FocusParent until a Window or the top of the tree is reached.
            while (!(_gadget is Window))
            {
                if (_gadget == null)
                {
                    break;
                }
                _gadget = _gadget.FocusParent;
            }
            if (_gadget == null)
            {
                return null;
            }
            return FindParentWindow(_gadget, _getChainlinkParent);
        }


        // --| Set & Unset bookmarks

        private void ThrowChanged()
        {
            // Dispose removes the subscribers, after which this does nothing.
            OnBookmarksChanged?.Invoke();
        }

        /// <summary>
        /// Decides whether setting slot _bookmarkId should instead clear it, because the slot
        /// already marks the place the user is at; returns true only when it removed the bookmark.
        /// A missing slot, a bookmark with no gadget or a place that does not match returns false,
        /// and SetBookmark then overwrites the slot.
        /// </summary>
        private bool TryUnsetBookmark(int _bookmarkId, Window _window, GUIBase _gadget)
        {
            if (!m_bookmarks.TryGetValue(_bookmarkId, out Bookmark bookmark))
            {
                return false;
            }

            // Check for Document2Bookmark first!
            if (bookmark is Document2Bookmark doc2)
            {
                // Do a test, see if the active gadget would generate a new d2bookmark that matches.
                // If it does, remove it.
                var doc2bk = (_gadget as IBookmarkable)?.MakeBookmark() as Document2Bookmark;
                // The same document and the same line means the slot was pressed again on the
                // bookmarked line, so it toggles off; a different line leaves the slot to be
                // reassigned.
                if (doc2bk != null && doc2bk.isSameDocument(doc2) && doc2bk.Line == doc2.Line)
                {
                    UnsetBookmark(bookmark, _bookmarkId);
                    doc2._gadget = null;
                    return true;
                }

                return false;
            }

            if (bookmark._gadget == null)
            {
                return false;
            }


            // Document bookmarks are compared against a fresh bookmark built from the active
            // document window, so the toggle only happens when that window shows the same document
            // at the same line.
            var documentBookmark = bookmark.GetDocumentBookmark();
            if (documentBookmark != null && m_ide.WindowManager.ActiveWindow is DocumentWindow active)
            {
                var secondary = new DocumentBookmark(m_ide, active);
                if (documentBookmark._line == secondary._line && documentBookmark._docId == secondary._docId)
                {
                    UnsetBookmark(bookmark, _bookmarkId);
                    documentBookmark._gadget = null;
                    return true;
                }
                return false;
            }

            // Any other bookmark toggles off only when it marks exactly the gadget passed in.
            if (bookmark._owningWindow == _gadget)
            {
                UnsetBookmark(bookmark, _bookmarkId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Public entry that removes a bookmark under its own _id.
        /// </summary>
        public void UnsetBookmark(Bookmark bookmark)
        {
            UnsetBookmark(bookmark, bookmark._id);
        }

        /// <summary>
        /// Removes the slot from the table and detaches the bookmark from its window. When another
        /// bookmark shares that window, the window switches to that bookmark's slot instead of
        /// being cleared to -1. No change event is raised here; SetBookmark raises it after a
        /// toggle off.
        /// </summary>
        private void UnsetBookmark(Bookmark bookmark, int _bookmarkId)
        {
            if (!SwitchToPreviousBookmark(bookmark))
            {
                if (bookmark._owningWindow != null)
                {
                    // We want to erase
                    bookmark._owningWindow.Bookmark = -1;
                }
            }

            bookmark._owningWindow = null;
            bookmark._gadget = null;
            m_bookmarks.Remove(_bookmarkId);
        }

        /// <summary>
        /// Walks the table from its last entry to its first, looking for another bookmark on the
        /// same owning window, and hands the window that bookmark's slot: if slots 2 and 5 mark one
        /// window and 5 is being removed, the window now shows 2. Returns false when the bookmark
        /// has no window or no other bookmark shares it.
        /// </summary>
        private bool SwitchToPreviousBookmark(Bookmark _bookmark)
        {
            Window bookmarkedWindow = null;
            for (int i = m_bookmarks.Count - 1; i > -1; i--)
            {
                // Keys and Values enumerate in the same order, so the same index i later picks
                // this bookmark's slot number.
                Bookmark bookmark = m_bookmarks.Values.ElementAt(i);
                if (_bookmark != bookmark && _bookmark._owningWindow != null)
                {
                    if (_bookmark._owningWindow == bookmark._owningWindow)
                    {
                        bookmarkedWindow = _bookmark._owningWindow;
                        // Bookmark the previous topmost window instead so we don't confuse the user
                        bookmarkedWindow.Bookmark = m_bookmarks.Keys.ElementAt(i);
                        return true;
                    }
                }
            }

            return false;
        }


        // --| Set functions

        [PluginFunction("yyStoreBookmark", "store_bookmark", "Store bookmark", "function")]
        public Bookmark StoreBookmark(GUIBase gadget)
        {
            // Builds a bookmark for the gadget without storing it in the table or touching any
            // window, so the caller can keep it and pass it to RestoreBookmark later. Returns null
            // for null input, for a WorkspaceArea, or when there is no bookmarkable parent.
            if (gadget == null)
            {
                return null;
            }


            GUIBase gadgetParent = null;
            if (gadget is not WorkspaceArea)
            {
                gadgetParent = FindParent(gadget);
            }
            if (gadgetParent == null)
            {
                return null;
            }

            // Lets workspaces supply their own bookmark through the set_bookmark command

            const string bookmarkCommand = "set_bookmark";

            Bookmark gadgetBookmark = null;
            var temp = gadgetParent;
            // Asks each owner up the chain for a bookmark through set_bookmark; the walk stops at
            // the first bookmark returned or at an owner that is not itself a GUIBase.
            while (gadgetBookmark == null && temp != null && temp.Owner != null)
            {
                gadgetBookmark = Command.execute_object(bookmarkCommand, temp.Owner) as Bookmark;
                temp = temp.Owner as GUIBase;
            }

            // finally, try a document bookmark
            if (gadgetBookmark == null)
            {
                // The document fallback uses the active document window, not the gadget passed in.
                if (m_ide.WindowManager.ActiveWindow is DocumentWindow main)
                {
                    gadgetBookmark = new DocumentBookmark(m_ide, main);
                }
            }

            return gadgetBookmark;
        }

        [PluginFunction("yyRestorebookmark", "restore_bookmark", "Restore bookmark", "function")]
        public void RestoreBookmark(object _bookmark)
        {
            // Anything that is not a Bookmark is ignored.
            var bookmark = _bookmark as Bookmark;
            if (bookmark == null)
            {
                return;
            }

            // Owned bookmarks are restored by the command their owner registered; when none is
            // registered, nothing happens.
            if (bookmark._owner != null)
            {
                string cmd = "";
                if (m_types.TryGetValue(bookmark._owner.ToString(), out cmd))
                {
                    Command.execute(cmd, bookmark);
                }
            }
            else if (bookmark is DocumentBookmark dbookmark)
            {
                // Passes false here, where GetBookmark passes the bookmark's own full-screen flag.
                dbookmark.RechainScripts(null, false);
            }
            else if (bookmark is Document2Bookmark dbookmark2)
            {
                dbookmark2.Display();
            }
        }

        /// <summary>
        /// Runs for set_bookmark_N. It starts from the active gadget, or the active window when no
        /// gadget is active, and does nothing unless a bookmarkable parent is found. Pressing a
        /// slot that already marks this place clears it. Otherwise a new bookmark from the first
        /// source that gives one is stored in the slot, replacing any previous holder.
        /// </summary>
        private void SetBookmark(int _bookmarkId)
        {
            // Store up the hierarchy until we get to a window, then check if it is allowed to be bookmarked
            GUIBase gadget = m_ide.WindowManager.ActiveGadget ?? m_ide.WindowManager.ActiveWindow;
            if (gadget == null)
            {
                return;
            }


            GUIBase gadgetParent = null;
            if (gadget is not WorkspaceArea)
            {
                gadgetParent = FindParent(gadget);
            }

            if (gadgetParent == null)
            {
                return;
            }
            if (!IsBookmarkAllowed(gadgetParent))
            {
                return;
            }

            // The toggle check runs before any new bookmark is made, so the same key press both
            // sets and clears.
            if (TryUnsetBookmark(_bookmarkId, FindParentWindow(gadget, false), gadget))
            {
                ThrowChanged();
                return;
            }

            // Lets workspaces supply their own bookmark through the set_bookmark command

            // Try to get a bookmark from various levels in the hierarchy
            const string bookmarkCommand = "set_bookmark";

            Bookmark gadgetBookmark = null;

            // Unlike StoreBookmark, this walk climbs through parent rather than Owner and asks
            // each level's owner through set_bookmark.
            while (gadgetBookmark == null && gadgetParent != null)
            {
                if (gadgetParent.Owner != null)
                {
                    gadgetBookmark = Command.execute_object(bookmarkCommand, gadgetParent.Owner) as Bookmark;
                    if (gadgetBookmark != null)
                    {
                        gadgetBookmark._id = _bookmarkId;
                        // Also store the original gadget, so we can do the unbookmark command better
                        gadgetBookmark._gadget = gadget;
                    }
                }
                // Try the parent next
                gadgetParent = gadgetParent.parent;
            }

            // finally, try a document bookmark
            if (gadgetBookmark == null)
            {
                if (m_ide.WindowManager.ActiveWindow is DocumentWindow main)
                {
                    // Make a document bookmark for the active window, and remove any other bookmark
                    // already set on the same line of the same document
                    gadgetBookmark = new DocumentBookmark(m_ide, main);
                    // Other slots already on the same line of the same document are removed from
                    // the table, so pressing a new slot moves that line's bookmark instead of
                    // adding a second one.
                    gadgetBookmark._id = _bookmarkId;
                    var dbookmark = gadgetBookmark as DocumentBookmark;
                    var otherBookmarks = GetDocumentBookmarks(dbookmark._docId);
                    foreach (var db in otherBookmarks)
                    {
                        if (db._line == dbookmark._line && db._id != dbookmark._id)
                        {
                            m_bookmarks.Remove(db._id);
                        }
                    }
                }
                else
                {
                    // Outside document windows, an active gadget that implements IBookmarkable
                    // makes its own bookmark.
                    if (m_ide.WindowManager.ActiveGadget is IBookmarkable bookmarkable)
                    {
                        gadgetBookmark = bookmarkable.MakeBookmark();
                    }
                }
            }

            // The plain fallback records only the gadget, so GetBookmark can later just focus and
            // pan to it.
            if (gadgetBookmark == null)
            {
                // Default bookmark
                gadgetBookmark = new Bookmark();
                gadgetBookmark._gadget = gadget;
            }

            gadgetBookmark._id = _bookmarkId;
            // A bookmark can wrap a document bookmark, which gets the same slot number so
            // GetDocumentBookmarks and the same-line check see the right id.
            if (gadgetBookmark.GetDocumentBookmark() != null)
            {
                gadgetBookmark.GetDocumentBookmark()._id = _bookmarkId;
            }

            SetWindowBookmark(gadgetBookmark, _bookmarkId);
        }

        /// <summary>
        /// Anything that is not a Window is allowed; windows decide through CanBookmark.
        /// </summary>
        private bool IsBookmarkAllowed(GUIBase _gadget)
        {
            var window = _gadget as Window;
            if (window == null)
            {
                return true;
            }
            return window.CanBookmark();
        }

        /// <summary>
        /// Stores the bookmark in its slot and marks the target window: the bookmark's gadget when
        /// that is a Window, otherwise the active window. A window that held this slot before is
        /// cleared to -1 unless it is already destroyed. The new window then gets the slot number,
        /// and OnBookmarksChanged is raised.
        /// </summary>
        private void SetWindowBookmark(Bookmark _bookmark, int _bookmarkId)
        {
            // if the bookmark is bookmarked somewhere else, remove the bookmark
            var current_window = _bookmark._gadget as Window ?? m_ide.WindowManager.ActiveWindow as Window;
            // Remove the bookmark thing, as we have moved it or set it elsewhere
            if (m_bookmarks.TryGetValue(_bookmarkId, out var old) && old != null
            && old._owningWindow != null && !old._owningWindow.Destroyed)
            {
                old._owningWindow.Bookmark = -1;
            }
            if (current_window != null)
            {
                current_window.Bookmark = _bookmarkId;
            }
            // May be null when neither the gadget nor the active window is a Window; the bookmark
            // is still stored.
            _bookmark._owningWindow = current_window;

            m_bookmarks[_bookmarkId] = _bookmark;

            ThrowChanged();
        }

        /// <summary>
        /// Replaces the stored entry for the bookmark's slot without touching any window; a
        /// bookmark with a negative id is ignored.
        /// </summary>
        [PluginFunction("yy_update_bookmark", "update_bookmark", "Update the bookmark with new details", "function")]
        public void UpdateBookmark(Bookmark _bookmark)
        {
            if (_bookmark._id >= 0)
            {
                m_bookmarks[_bookmark._id] = _bookmark;
                ThrowChanged();
            }
        }

        /// <summary>
        /// Finds and activates the tab that shows the bookmarked resource in a live document
        /// window, checking each column's tabs in order. Shader bookmarks skip tabs of the wrong
        /// shader kind, so a fragment shader bookmark needs a pixel shader tab. When the tab holds
        /// a text editor, the cursor moves to the saved column and line, but the result is true
        /// either way.
        /// </summary>
        private bool TryDocumentBookmark(GUIBase _gadget, Bookmark _bookmark)
        {
            var deprecated = _bookmark as DocumentBookmark;
            if (deprecated == null)
            {
                return false;
            }

            if (_gadget is DocumentWindow documentWindow)
            {
                if (!documentWindow.Closing && !documentWindow.Destroyed)
                {
                    for (int column = 0; column < documentWindow.ColumnCount; column++)
                    {
                        var tabControl = documentWindow.GetTabControl(column);
                        for (int j = 0; j < tabControl.TabCount; j++)
                        {
                            if (tabControl.GetTab(j) is DocumentTabItem tabItem && tabItem.LookupResource == deprecated._docId)
                            {
                                if (deprecated._isShader)
                                {
                                    if ((deprecated._isFragmentShader && tabItem.DocumentType != eDocumentType.ePixelShaderDocument) ||
                                        (deprecated._isVertexShader && tabItem.DocumentType != eDocumentType.eVertexShaderDocument))
                                    {
                                        continue;
                                    }

                                }

                                tabControl.ActivateTab(tabItem);
                                if (tabItem.TabPanel is TextEditorPanel textEditorPanel)
                                {
                                    m_ide.WindowManager.SetFocus(textEditorPanel);
                                    textEditorPanel.DocumentView.SetCursorToPosition(deprecated._column, deprecated._line);
                                }

                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs for get_bookmark_N. A Document2Bookmark displays itself, and an empty slot or a
        /// bookmark without a gadget does nothing. A document bookmark that can reopen its window
        /// stops there. Otherwise the gadget is focused and panned to, or a matching document tab
        /// is activated, or the owner's command or script rechaining restores the view, and the
        /// slot is recorded again.
        /// </summary>
        private void GetBookmark(int _bookmarkId)
        {
            m_bookmarks.TryGetValue(_bookmarkId, out var _bookmark);
            if (_bookmark is Document2Bookmark doc2bk)
            {
                doc2bk.Display();
                return;
            }
            // Also covers an empty slot, since TryGetValue leaves _bookmark null.
            if (_bookmark?._gadget == null)
            {
                return;
            }

            // if the document is closed, re-open
            var _doc = _bookmark.GetDocumentBookmark();
            if (_doc != null && _doc.ShowDocumentWindow())
            {
                return;
            }

            if (_bookmark._gadget != null)
            {
                if (!_bookmark._gadget.Destroyed)
                {
                    // focus and pan to the bookmarked gadget
                    m_ide.WindowManager.SetFocus(_bookmark._gadget);
                    m_ide.WindowManager.PanToGadget(_bookmark._gadget);
                    if (TryDocumentBookmark(_bookmark._gadget, _bookmark))
                    {
                        SetWindowBookmark(_bookmark, _bookmarkId);
                        return;
                    }
                }
            }

            if (_bookmark._owner != null)
            {
                string command;
                if (m_types.TryGetValue(_bookmark._owner.ToString(), out command))
                {
                    Command.execute(command, _bookmark);
                }
            }
            else if (_bookmark is DocumentBookmark documentBookmark)
            {
                documentBookmark.RechainScripts(null, documentBookmark._isFullscreen);
            }
            // Records the slot again against the bookmark's gadget or the active window after
            // restoring.
            SetWindowBookmark(_bookmark, _bookmarkId);
        }

        #region Set functions
        /// <summary>
        /// Each numbered command forwards to SetBookmark or GetBookmark with its fixed slot.
        /// </summary>
        [PluginFunction("SetBookmark1", "set_bookmark_1", "Set bookmark 1", "function")]
        public void SetBookmark1()
        {
            SetBookmark(1);
        }

        [PluginFunction("SetBookmark2", "set_bookmark_2", "Set bookmark 2", "function")]
        public void SetBookmark2()
        {
            SetBookmark(2);
        }

        [PluginFunction("SetBookmark3", "set_bookmark_3", "Set bookmark 3", "function")]
        public void SetBookmark3()
        {
            SetBookmark(3);
        }

        [PluginFunction("SetBookmark4", "set_bookmark_4", "Set bookmark 4", "function")]
        public void SetBookmark4()
        {
            SetBookmark(4);
        }

        [PluginFunction("SetBookmark5", "set_bookmark_5", "Set bookmark 5", "function")]
        public void SetBookmark5()
        {
            SetBookmark(5);
        }

        [PluginFunction("SetBookmark6", "set_bookmark_6", "Set bookmark 6", "function")]
        public void SetBookmark6()
        {
            SetBookmark(6);
        }

        [PluginFunction("SetBookmark7", "set_bookmark_7", "Set bookmark 7", "function")]
        public void SetBookmark7()
        {
            SetBookmark(7);
        }

        [PluginFunction("SetBookmark8", "set_bookmark_8", "Set bookmark 8", "function")]
        public void SetBookmark8()
        {
            SetBookmark(8);
        }

        [PluginFunction("SetBookmark9", "set_bookmark_9", "Set bookmark 9", "function")]
        public void SetBookmark9()
        {
            SetBookmark(9);
        }
        #endregion

        #region Get functions
        /// <summary>
        /// Get commands jump to the matching slot; an empty slot does nothing.
        /// </summary>
        [PluginFunction("GetBookmark1", "get_bookmark_1", "Get bookmark 1", "function")]
        public void GetBookmark1()
        {
            GetBookmark(1);
        }

        [PluginFunction("GetBookmark2", "get_bookmark_2", "Get bookmark 2", "function")]
        public void GetBookmark2()
        {
            GetBookmark(2);
        }

        [PluginFunction("GetBookmark3", "get_bookmark_3", "Get bookmark 3", "function")]
        public void GetBookmark3()
        {
            GetBookmark(3);
        }

        [PluginFunction("GetBookmark4", "get_bookmark_4", "Get bookmark 4", "function")]
        public void GetBookmark4()
        {
            GetBookmark(4);
        }

        [PluginFunction("GetBookmark5", "get_bookmark_5", "Get bookmark 5", "function")]
        public void GetBookmark5()
        {
            GetBookmark(5);
        }

        [PluginFunction("GetBookmark6", "get_bookmark_6", "Get bookmark 6", "function")]
        public void GetBookmark6()
        {
            GetBookmark(6);
        }

        [PluginFunction("GetBookmark7", "get_bookmark_7", "Get bookmark 7", "function")]
        public void GetBookmark7()
        {
            GetBookmark(7);
        }

        [PluginFunction("GetBookmark8", "get_bookmark_8", "Get bookmark 8", "function")]
        public void GetBookmark8()
        {
            GetBookmark(8);
        }

        [PluginFunction("GetBookmark9", "get_bookmark_9", "Get bookmark 9", "function")]
        public void GetBookmark9()
        {
            GetBookmark(9);
        }
        #endregion

        #region IDisposable
        /// <summary>dispose direct resources and call deregister</summary>
        public void Dispose()
        {
            // Dispose(true) releases the event subscribers; suppressing finalization keeps the
            // finalizer from running afterwards.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>dispose - is called by the virtual destructor</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Only an explicit Dispose clears the event; the finalizer path leaves managed
                // members alone.
                if (disposing)
                {
                    // Release managed resources
                    OnBookmarksChanged = null;
                }

                disposed = true;
            }
        }

        /// <summary>Destructor</summary>
        ~BookmarkManager()
        {
            // Passes false, so only the disposed flag is set.
            Dispose(false);
        }
        #endregion
    }
}
