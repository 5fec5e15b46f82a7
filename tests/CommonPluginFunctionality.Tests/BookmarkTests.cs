/*
 * Tests for bookmarks set and used by the "Set Bookmark N" and "Get Bookmark N" shortcuts and by
 * the set_bookmark, store_bookmark, restore_bookmark, update_bookmark and register_bookmark_type
 * commands. Each test builds windows, document tabs or code editors with helpers inherited from
 * IdeTest, presses keys or runs commands, and then checks three things: the number a Window shows
 * in Bookmark (-1 for none), the bookmarks Manager holds for a script, and which gadget ends up
 * active. The focus decides the kind: a plain window bookmark, a DocumentBookmark for a document
 * tab, a Document2Bookmark for a code editor line, or a bookmark built by the owning module's
 * set_bookmark command.
 */
using System;
using CorePlugins;
using SolbeTec.Core.Plugins;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Containers;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CommonPluginFunctionality;
using SolbeTec.Resources;
using Xunit;

namespace CommonPluginFunctionality.Tests
{
    public class BookmarkTests : IdeTest
    {
        /// <summary>A module whose gadgets answer "set_bookmark" with what make gives.</summary>
        private static EditorModule OwnerModule(Func<EditorModule, Bookmark> _make)
        {
            // The module is created through PluginManager, so any bookmark the test builds for it
            // has an owner that the manager can also see.
            EditorModule module = (EditorModule)PluginManager.CreateModule(typeof(EditorModule));
            // This is called with the owner being asked about; it answers only for this module and
            // gives null for any other owner, so other windows keep their default kind.
            Command.add((Func<object, Bookmark>)(_owner => _owner == module ? _make(module) : null), "set_bookmark", "", "", "function");
            return module;
        }

        [Fact]
        public void ASecondManagerDeactivatesItselfAndClosingTheProjectClearsBookmarks()
        {
            IBookmarkManager first = Manager;
            // A second BookmarkManager is created, but Manager must still be the first one, so the
            // new instance does not replace it.
            PluginManager.CreateModule(typeof(BookmarkManager));
            Assert.Same(first, Manager);

            Window window = InWorkspace(new Window());
            Press("Set Bookmark 1", window);
            Assert.Equal(1, window.Bookmark);

            // Closed, the project's bookmark 1 is gone, so the key sets it again instead of clearing it.
            ProjectInfo.Close();
            // If the old bookmark 1 had survived Close, this second press at the same window would
            // clear it to -1, as it does in TheSameKeyAtTheSamePlaceClearsTheBookmark.
            Press("Set Bookmark 1", window);
            Assert.Equal(1, window.Bookmark);
        }

        [Fact]
        public void SetBookmarkMakesTheKindOfBookmarkTheFocusGives()
        {
            Window plain = InWorkspace(new Window());
            Press("Set Bookmark 1", plain);

            GMScript script = Script("/projects/game/scripts/a.gml");
            DocumentWindow documents = InWorkspace(DocumentWindowWith(Tab(script, 7)));
            Windows.SetFocus(documents.GetTabControl(0).GetTab(0).TabPanel);
            // Running the command by name has the same effect as the shortcut, and it covers a
            // second spelling of the command.
            Command.execute("set_bookmark_2");

            GMScript code = Script("/projects/game/scripts/b.gml");
            TextEditorPanel codeEditor = CodeEditor(code, 4);
            Windows.SetFocus(codeEditor);
            Command.execute("yy_set_bookmark_3");

            Assert.Equal(1, plain.Bookmark);
            Assert.Equal(2, documents.Bookmark);
            DocumentBookmark document = Assert.Single(Manager.GetDocumentBookmarks(script));
            Assert.Equal((2, 7), (document._id, document._line));
            Assert.Equal(3, ((Window)codeEditor.parent).Bookmark);
            Assert.Equal(4, Assert.Single(Manager.GetDocument2Bookmarks(code)).Line);
        }

        [Fact]
        public void TheSameKeyAtTheSamePlaceClearsTheBookmark()
        {
            Window window = InWorkspace(new Window());
            GUIBase gadget = new Button();
            // The key goes to a button inside the window, but the window is the one that must show
            // the mark.
            window.AddChildGadget(gadget);
            Press("Set Bookmark 1", gadget);
            Press("Set Bookmark 1", gadget);
            Assert.Equal(-1, window.Bookmark);

            GMScript script = Script("/projects/game/scripts/a.gml");
            TextEditorPanel editor = CodeEditor(script, 4);
            Press("Set Bookmark 2", editor);
            Press("Set Bookmark 2", editor);
            Assert.Equal(-1, ((Window)editor.parent).Bookmark);
            // After clearing, a script with no line bookmarks gives null, not an empty list;
            // GetDocumentBookmarks gives an empty list in
            // StoreMakesABookmarkWithoutKeepingItAndRestoreReplaysIt.
            Assert.Null(Manager.GetDocument2Bookmarks(script));
        }

        [Fact]
        public void ABookmarkMovedElsewhereClearsTheOldWindow()
        {
            Window first = InWorkspace(new Window()), second = InWorkspace(new Window());
            Press("Set Bookmark 1", first);
            // A number can mark only one place, so setting 1 on second takes it from first.
            Press("Set Bookmark 1", second);

            Assert.Equal(-1, first.Bookmark);
            Assert.Equal(1, second.Bookmark);
        }

        [Fact]
        public void AnUnsetHandsTheWindowToItsOtherBookmark()
        {
            Window window = InWorkspace(new Window());
            Press("Set Bookmark 1", window);
            Press("Set Bookmark 2", window);
            // A window holding numbers 1 and 2 shows the one set last.
            Assert.Equal(2, window.Bookmark);

            Press("Set Bookmark 2", window);
            // Unsetting 2 does not leave -1; the window falls back to the number it still holds.
            Assert.Equal(1, window.Bookmark);
        }

        [Fact]
        public void ADocumentBookmarkOrAnOwnersLineBookmarkTakesItsLineFromAnotherNumber()
        {
            GMScript script = Script("/projects/game/scripts/a.gml");
            DocumentWindow documents = InWorkspace(DocumentWindowWith(Tab(script, 7)));
            Press("Set Bookmark 1", documents);
            Press("Set Bookmark 2", documents);
            // Two numbers at the same tab line leave one bookmark, renumbered to 2, not two
            // bookmarks.
            Assert.Equal(2, Assert.Single(Manager.GetDocumentBookmarks(script))._id);

            GMScript other = Script("/projects/game/scripts/b.gml");
            EditorModule module = OwnerModule(_m => new Document2Bookmark(other.DocumentLinks[0], 3) { _owner = _m });
            Window owned = InWorkspace(new Window { Owner = module });
            Press("Set Bookmark 3", owned);
            Press("Set Bookmark 4", owned);
            // As with the document tab, the second number takes over the same owned line bookmark.
            Assert.Equal(4, Assert.Single(Manager.GetDocument2Bookmarks(other))._id);
        }

        private class RefusingWindow : Window
        {
            /// <summary>
            /// Refusing the bookmark is the only change, which isolates the CanBookmark check.
            /// </summary>
            public override bool CanBookmark() => false;
        }

        [Fact]
        public void NothingIsSetForARefusingWindowAWorkspaceAreaOrAGadgetOutsideAnyWorkspace()
        {
            Window refusing = InWorkspace(new RefusingWindow());
            Press("Set Bookmark 1", refusing);
            WorkspaceArea area = new WorkspaceArea();
            // The area is pressed on directly, not a window inside it.
            Press("Set Bookmark 2", area);
            // This window is never put in a workspace.
            Window outside = new Window();
            Press("Set Bookmark 3", outside);

            Assert.Equal(-1, refusing.Bookmark);
            Assert.Equal(-1, outside.Bookmark);
            Window probe = InWorkspace(new Window());
            // Had any been set, pressing the same number here would have moved it.
            Press("Set Bookmark 1", probe);
            // With 1, 2 and 3 free, the probe shows the last number set, 3; a bookmark 3 already
            // held by outside would have been moved here instead.
            Press("Set Bookmark 2", probe);
            Press("Set Bookmark 3", probe);
            Assert.Equal(3, probe.Bookmark);
        }

        [Fact]
        public void GetBookmarkFocusesAPlainBookmarksGadget()
        {
            Window first = InWorkspace(new Window()), second = InWorkspace(new Window());
            Press("Set Bookmark 1", first);
            // Nothing holds bookmark 9, so Get leaves the active gadget at second.
            Press("Get Bookmark 9", second);
            Assert.Same(second, Windows.ActiveGadget);

            // No target gadget is given here; the shortcut is run only by its name.
            KeyboardShortcutManager.Press("Get Bookmark 1");
            Assert.Same(first, Windows.ActiveGadget);
        }

        [Fact]
        public void GetBookmarkShowsALineBookmarksDocumentAtItsLine()
        {
            GMScript script = Script("/projects/game/scripts/a.gml");
            TextEditorPanel editor = CodeEditor(script, 4);
            Press("Set Bookmark 1", editor);
            editor.DocumentView.SetCursorToPosition(2, 30);

            // The key is pressed from a new window, so the editor must be brought back into focus.
            Press("Get Bookmark 1", InWorkspace(new Window()));

            TextEditorPanel shown = Assert.IsType<TextEditorPanel>(Windows.ActiveGadget);
            Assert.Same(script.DocumentLinks[0], shown.Link);
            Assert.Equal(4, shown.DocumentView.Line);
        }

        [Fact]
        public void GetBookmarkActivatesADocumentBookmarksTabOfItsShaderKindAtItsCursor()
        {
            GMShader shader = new GMShader();
            shader.DocumentLinks.Add(new DocumentLink(shader, "/projects/game/shaders/sh.fsh"));
            DocumentTabItem vertex = Tab(shader, 1, eDocumentType.VertexShader), fragment = Tab(shader, 12, eDocumentType.FragmentShader);
            DocumentWindow documents = InWorkspace(DocumentWindowWith(vertex, fragment));
            TabControl tabs = documents.GetTabControl(0);
            tabs.ActivateTab(fragment);
            Press("Set Bookmark 1", fragment.TabPanel);

            tabs.ActivateTab(vertex);
            ((TextEditorPanel)fragment.TabPanel).DocumentView.SetCursorToPosition(0, 40);
            Press("Get Bookmark 1", InWorkspace(new Window()));

            Assert.Same(fragment, tabs.ActiveTab);
            Assert.Same(fragment.TabPanel, Windows.ActiveGadget);
            Assert.Equal(12, ((TextEditorPanel)fragment.TabPanel).DocumentView.Line);
        }

        [Fact]
        public void AnOwnersBookmarkRunsTheFirstCommandItsModuleRegistered()
        {
            // The module's set_bookmark gives a plain Bookmark that carries only its owner.
            EditorModule module = OwnerModule(_m => new Bookmark { _owner = _m });
            Bookmark opened = null;
            // This command records the bookmark it is given, so the test can see which registered
            // command ran.
            Command.add((Action<Bookmark>)(_b => opened = _b), "open_owned_bookmark", "", "", "function");
            Command.execute("register_bookmark_type", module, "open_owned_bookmark");
            // A second command is registered for the same module; only the first,
            // open_owned_bookmark, may receive the bookmark.
            Command.execute("register_bookmark_type", module, "set_bookmark_9");

            Window owned = InWorkspace(new Window { Owner = module });
            Press("Set Bookmark 5", owned);
            Press("Get Bookmark 5", InWorkspace(new Window()));

            Assert.Same(module, opened._owner);
            // The bookmark that reaches the command carries the number pressed, 5.
            Assert.Equal(5, opened._id);
        }

        [Fact]
        public void StoreMakesABookmarkWithoutKeepingItAndRestoreReplaysIt()
        {
            GMScript script = Script("/projects/game/scripts/a.gml");
            DocumentWindow documents = InWorkspace(DocumentWindowWith(Tab(script, 7)));
            Windows.SetFocus(documents);

            DocumentBookmark stored = Assert.IsType<DocumentBookmark>(Command.execute_object("store_bookmark", documents));
            Assert.Empty(Manager.GetDocumentBookmarks(script));
            // A window outside any workspace gives no stored bookmark.
            Assert.Null(Command.execute_object("store_bookmark", new Window()));

            documents.Close(eWindowCloseReason.CLOSE_BECAUSE_ESCAPED);
            Command.execute("restore_bookmark", stored);
            TextEditorPanel shown = Assert.IsType<TextEditorPanel>(Windows.ActiveGadget);
            Assert.Equal((script.DocumentLinks[0], 7), (shown.Link, shown.DocumentView.Line));
        }

        [Fact]
        public void UpdateBookmarkReplacesTheBookmarkUnderItsIdButNotANegativeOne()
        {
            GMScript script = Script("/projects/game/scripts/a.gml");
            Command.execute("update_bookmark", new Document2Bookmark(script.DocumentLinks[0], 3) { _id = 6 });
            Command.execute("update_bookmark", new Document2Bookmark(script.DocumentLinks[0], 8) { _id = 6 });
            Command.execute("update_bookmark", new Document2Bookmark(script.DocumentLinks[0], 9));

            Assert.Equal(8, Assert.Single(Manager.GetDocument2Bookmarks(script)).Line);
        }

        [Fact]
        public void QueriesAndChangesAreHeardUntilDispose()
        {
            int changes = 0;
            Action listener = () => changes++;
            Manager.OnBookmarksChanged += listener;
            GMScript script = Script("/projects/game/scripts/a.gml");
            Document2Bookmark bookmark = new Document2Bookmark(script.DocumentLinks[0], 3) { _id = 2 };
            Command.execute("update_bookmark", bookmark);
            Assert.Equal(1, changes);
            // A script with no line bookmarks gives null.
            Assert.Null(Manager.GetDocument2Bookmarks(Script("/projects/game/scripts/b.gml")));

            Window window = new Window();
            // The window is outside any workspace; it still gets number 2, from the
            // Document2Bookmark that the predicate matches.
            Manager.ApplyActiveBookmarks<Document2Bookmark>(window, _b => ((Document2Bookmark)_b).Link == script.DocumentLinks[0]);
            Assert.Equal(2, window.Bookmark);
            // Unsetting both resets the window the bookmark was applied to and removes the
            // script's list.
            Manager.UnsetBookmark(bookmark);
            Assert.Equal(-1, window.Bookmark);
            Assert.Null(Manager.GetDocument2Bookmarks(script));

            ((IDisposable)Manager).Dispose();
            Command.execute("update_bookmark", bookmark);
            // After Dispose the manager no longer hears update_bookmark, so the count stays at 1.
            Assert.Equal(1, changes);
        }
    }
}
