/*
 * Reads the metadata that ide_loaded attaches to each resource type through SerialiseInfo: asset
 * data such as names, editor commands, sort order, icon and creation hotkey, and the name
 * validator. The first test also presses a creation hotkey to show that it creates a resource in
 * the open project.
 */
using System.Linq;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using Xunit;

namespace CommonPluginFunctionality.Tests
{
    public class ResourceTypeTests : IdeTest
    {
        private static IDEAssetData AssetData(string _type) => (IDEAssetData)SerialiseInfo.GetMetaData(_type).UserData;

        private static ValidateResourceName Rule(string _type) => SerialiseInfo.GetMetaData(_type).nameValidator;

        [Fact]
        public void IdeLoadedGivesEachTypeItsAssetDataAndCreationShortcut()
        {
            IDEAssetData script = AssetData("GMScript");
            Assert.Equal("ResourceTree_Scripts", script.localisedName);
            Assert.Equal("ResourceTree_Scripts_Singular", script.singularName);
            Assert.Equal("open_script_editor", script.editorCommand);
            Assert.Equal("Create Script", script.CreationHotkeyName);
            Assert.Equal(50, script.sortOrder);
            // A type given no sort order gets int.MaxValue, which places it after every ordered
            // type.
            Assert.Equal(int.MaxValue, AssetData("GMRInstance").sortOrder);

            ProjectInfo project = ProjectInfo.Open("/projects/game");
            // Create Script adds exactly one GMScript to the open project.
            KeyboardShortcutManager.Press("Create Script");

            Assert.IsType<GMScript>(Assert.Single(project.Resources));
        }

        [Fact]
        public void NameRulesFollowTheOrderTheyAreSetIn()
        {
            // Several types share one validator, and GMMoment gets none.
            Assert.Equal((ValidateResourceName)ResourceValidation.UniqueResourceNameValidator, Rule("GMScript"));
            Assert.Equal((ValidateResourceName)ResourceValidation.RoomInstanceNameValidator, Rule("GMRInstance"));
            Assert.Equal((ValidateResourceName)ResourceValidation.UniqueResourceNameValidator, Rule("GMRTextItem"));
            Assert.Equal((ValidateResourceName)ResourceValidation.RoomLayerNameValidator, Rule("GMRPathLayer"));
            Assert.Equal((ValidateResourceName)ResourceValidation.RoomUILayerNameValidator, Rule("GMRUILayer"));
            Assert.Equal((ValidateResourceName)ResourceValidation.RoomUILayerNameValidator, Rule("GMRFlexPanel"));
            Assert.Equal((ValidateResourceName)ResourceValidation.FolderNameValidator, Rule("GMFolder"));
            Assert.Equal((ValidateResourceName)ResourceValidation.UniqueResourceNameValidator, Rule("GMAudioGroup"));
            Assert.Equal((ValidateResourceName)ResourceValidation.ExtensionConstantNameValidator, Rule("GMExtensionConstant"));
            Assert.Equal((ValidateResourceName)ResourceValidation.NotesNameValidator, Rule("GMNotes"));
            Assert.Null(Rule("GMMoment"));
        }

        [Fact]
        public void IconsResolveThroughTheIndirectionsOrKeepTheirOwnFont()
        {
            // Icons are two-element arrays of a font and a glyph: scripts have a null font, the
            // path layer names a room editor font, and included files have no icon at all.
            Assert.Equal("[null,\"\\uE957\"]", AssetData("GMScript").icon);
            Assert.Equal("[\"room_editor_icon_font\",\"icon_roo_paths\"]", AssetData("GMRPathLayer").icon);
            Assert.Null(AssetData("GMIncludedFile").icon);
        }

        [Fact]
        public void SoundAndSpriteGetTheirExtraEditorCommands()
        {
            // Only sound and sprite get extra commands; other types get an empty array, not null.
            Assert.Equal(new[] { "open_sound_mixer" }, AssetData("GMSound").additionalEditorCommands);
            Assert.Equal(new[] { "open_image_editor" }, AssetData("GMSprite").additionalEditorCommands);
            Assert.Empty(AssetData("GMScript").additionalEditorCommands);
        }

        [Fact]
        public void TypesWithoutAHotkeyNameGetNoCreationShortcut()
        {
            // Both null and "" mean no creation shortcut, so no shortcut is registered without a
            // name.
            Assert.Null(AssetData("GMRoomUI").CreationHotkeyName);
            Assert.Equal("", AssetData("GMIncludedFile").CreationHotkeyName);
            Assert.DoesNotContain(KeyboardShortcutManager.Shortcuts, _s => string.IsNullOrEmpty(_s.name));
            // Fifteen "Create " shortcuts are registered in all.
            Assert.Equal(15, KeyboardShortcutManager.Shortcuts.Count(_s => _s.name.StartsWith("Create ")));
        }
    }
}
