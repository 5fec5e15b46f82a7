/*
 * Checks what loading the plugin declares: a bookmark manager created on ide_loaded, the
 * update_bookmark function, and nine set/get bookmark pairs with their hotkeys. It also checks
 * that a set hotkey marks the focused workspace window.
 */
using System.Linq;
using SolbeTec.GUI;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CommonPluginFunctionality;
using Xunit;

namespace CommonPluginFunctionality.Tests
{
    public class PluginTests : IdeTest
    {
        [Fact]
        public void LoadDeclaresTheBookmarkFunctionsAndShortcuts()
        {
            Assert.Contains(Functions, _f => _f.name == "yy_bookmark_manager" && _f.command == "ide_loaded" && _f.kind == "create" && _f.type == typeof(BookmarkManager));
            Assert.Contains(Functions, _f => _f.name == "update_bookmark" && _f.kind == "function");
            // Bookmark slots run from 1 to 9.
            for (int i = 1; i <= 9; i++)
            {
                Assert.Contains(Functions, _f => _f.name == $"set_bookmark_{i}" && _f.command == $"yy_set_bookmark_{i}");
                Assert.Contains(Functions, _f => _f.name == $"get_bookmark_{i}" && _f.command == $"yy_get_bookmark_{i}");
                Assert.NotNull(KeyboardShortcutManager.GetHotkeyByName($"Set Bookmark {i}"));
                Assert.NotNull(KeyboardShortcutManager.GetHotkeyByName($"Get Bookmark {i}"));
            }
            Assert.IsType<BookmarkManager>(Bookmark.bookmarkManager);

            Window window = InWorkspace(new Window());
            // Set Bookmark 3, pressed with the window focused, stores 3 on that window.
            Press("Set Bookmark 3", window);

            Assert.Equal(3, window.Bookmark);
        }
    }
}
