/*
 * Round-trips code bookmarks through the project layout XML and checks how the bookmark manager
 * treats them. A save writes each line bookmark as a Bookmark element under CodeBookmarks, with
 * its path relative to the project folder. A load matches entries back to the open project's
 * documents, but holds them until project loading is complete. Each test opens its own project
 * through OpenProjectWithScript, relying on the base constructor to have closed any earlier one.
 * It then raises the layout load and save events, the project-loaded message and the manager's
 * text-edit hook directly.
 */
using System.Linq;
using System.Xml;
using CorePlugins;
using SolbeTec.Core;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.User;
using Xunit;

namespace CommonPluginFunctionality.Tests
{
    public class LayoutTests : IdeTest
    {
        /// <summary>
        /// Builds a root element shaped like one read from a layout file, with the given Bookmark
        /// elements inlined; the default gives an empty CodeBookmarks.
        /// </summary>
        private static XmlElement Layout(string _bookmarks = "")
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml($"<ProjectLayout><CodeBookmarks>{_bookmarks}</CodeBookmarks></ProjectLayout>");
            return document.DocumentElement;
        }

        private static XmlElement Save()
        {
            // A fresh root attached to its own document, so the save handlers write into an empty
            // layout whose whole OuterXml the tests can compare.
            XmlElement root = new XmlDocument().CreateElement("ProjectLayout");
            root.OwnerDocument.AppendChild(root);
            UserPrefs.ProjectLayout.OnProjectNodeSave.Throw(root);
            return root;
        }

        /// <summary>
        /// Opens /projects/game holding only this script; passing false for _loaded leaves loading
        /// unfinished so bookmark loading can be seen waiting.
        /// </summary>
        private static GMScript OpenProjectWithScript(string _path, bool _loaded = true)
        {
            GMScript script = Script(_path);
            ProjectInfo.Open("/projects/game", script);
            IDE.IsProjectLoadingComplete = _loaded;
            return script;
        }

        [Fact]
        public void LineBookmarksAreSavedInTheLayoutAndRestoredFromIt()
        {
            GMScript script = OpenProjectWithScript("/projects/game/scripts/a.gml");
            Press("Set Bookmark 3", CodeEditor(script, 12));

            XmlElement saved = Save();
            Assert.Equal("<ProjectLayout><CodeBookmarks><Bookmark id=\"3\" path=\"scripts/a.gml\" line=\"12\" /></CodeBookmarks></ProjectLayout>", saved.OuterXml);

            ProjectInfo.Close();
            // Reopening makes a new script object, so the restore has to find the document by its
            // path rather than by the old reference.
            GMScript reopened = OpenProjectWithScript("/projects/game/scripts/a.gml");
            UserPrefs.ProjectLayout.OnProjectNodeLoad.Throw(saved);
            KeyboardShortcutManager.Press("Get Bookmark 3");

            TextEditorPanel shown = Assert.IsType<TextEditorPanel>(Windows.ActiveGadget);
            Assert.Same(reopened.DocumentLinks[0], shown.Link);
            Assert.Equal(12, shown.DocumentView.Line);
        }

        [Fact]
        public void LoadSkipsBadEntriesMatchesPathsIgnoringCaseAndDropsUnknownOnes()
        {
            GMScript script = OpenProjectWithScript("/projects/game/scripts/a.gml");
            Command.execute("update_bookmark", new Document2Bookmark(script.DocumentLinks[0], 1) { _id = 5 });
            int changes = 0;
            Manager.OnBookmarksChanged += () => changes++;

            // The empty path, the id "x" and the line -1 are skipped. "Scripts/A.GML" still
            // matches a.gml, and missing.gml matches no document and is dropped.
            UserPrefs.ProjectLayout.OnProjectNodeLoad.Throw(Layout(
                "<Bookmark id=\"1\" path=\"\" line=\"2\" /><Bookmark id=\"x\" path=\"scripts/a.gml\" line=\"3\" />"
                + "<Bookmark id=\"2\" path=\"scripts/a.gml\" line=\"-1\" /><Bookmark id=\"3\" path=\"Scripts/A.GML\" line=\"4\" />"
                + "<Bookmark id=\"4\" path=\"scripts/missing.gml\" line=\"5\" /><Bookmark id=\"5\" path=\"scripts/a.gml\" line=\"6\" />"));

            Assert.Equal(new[] { (3, 4), (5, 1) }, Manager.GetDocument2Bookmarks(script).Select(_b => (_b._id, _b.Line)).OrderBy(_b => _b));
            // Everything accepted from one load arrives as a single change notification, not one
            // per bookmark.
            Assert.Equal(1, changes);
        }

        [Fact]
        public void LoadWaitsForTheProjectLoadedMessageAndAnEarlySaveKeepsTheEntries()
        {
            GMScript script = OpenProjectWithScript("/projects/game/scripts/a.gml", false);
            UserPrefs.ProjectLayout.OnProjectNodeLoad.Throw(Layout("<Bookmark id=\"2\" path=\"scripts/a.gml\" line=\"9\" />"));

            // While loading is unfinished, nothing is applied yet, but the pending entry is still
            // written by a save, so an early save does not lose it.
            Assert.Null(Manager.GetDocument2Bookmarks(script));
            Assert.Contains("<Bookmark id=\"2\" path=\"scripts/a.gml\" line=\"9\" />", Save().OuterXml);

            IDE.IsProjectLoadingComplete = true;
            IDE.OnProjectLoaded.Throw(new IDE.ProjectLoadedMessage());
            Assert.Equal(9, Assert.Single(Manager.GetDocument2Bookmarks(script)).Line);
        }

        [Fact]
        public void TextEditsMoveTheEditedDocumentsLineBookmarks()
        {
            GMScript script = Script("/projects/game/scripts/a.gml"), other = Script("/projects/game/scripts/b.gml");
            Document2Bookmark before = new Document2Bookmark(script.DocumentLinks[0], 2) { _id = 1 };
            Document2Bookmark after = new Document2Bookmark(script.DocumentLinks[0], 10) { _id = 2 };
            Document2Bookmark elsewhere = new Document2Bookmark(other.DocumentLinks[0], 10) { _id = 3 };
            foreach (Bookmark bookmark in new[] { before, after, elsewhere })
            {
                Command.execute("update_bookmark", bookmark);
            }

            Manager.UpdateDocument2(script, 4, 4, "one\ntwo\nthree");
            Assert.Equal((2, 12, 10), (before.Line, after.Line, elsewhere.Line));

            Manager.UpdateDocument2(script, 5, 9, "");
            Assert.Equal((2, 8), (before.Line, after.Line));

            // Negative positions leave every bookmark where it was.
            Manager.UpdateDocument2(script, -1, -1, "\n\n");
            Assert.Equal((2, 8, 10), (before.Line, after.Line, elsewhere.Line));
        }
    }
}
