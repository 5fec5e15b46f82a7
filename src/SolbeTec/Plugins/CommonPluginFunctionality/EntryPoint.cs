/*
 * Sets up an IDE plugin that adds bookmark commands and keyboard shortcuts and, once the IDE has
 * loaded, attaches display and editing data plus name validators to each resource type's metadata.
 * Initialise fills the plugin's command list, registers nine pairs of set and get bookmark
 * shortcuts that run their commands by name, and queues SetupResourceMetaData for the ide_loaded
 * event. SetupResourceMetaData registers icon names first, then builds one IDEAssetData per
 * resource type through SetAssetData. It then assigns name validators by type. Later validator
 * assignments replace any that SetAssetData gave primary assets, so the order of these steps
 * decides each type's final validator.
 */
namespace SolbeTec.Plugins.CommonPluginFunctionality
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CorePlugins;
    using CorePlugins.Attributes;
    using Utils;
    using Graphics;
    using Resources;
    using KeyboardShortcuts;

    /// <summary>
    /// Plugin entry object: the host reads Name and FeatureFlag, calls Initialise to collect
    /// commands, and calls Unload.
    /// </summary>
    public sealed class EntryPoint : IPlugin
    {
        /// <summary>
        /// Fallback font for icon strings that IconTTF.FromString does not parse; these are treated
        /// as glyph names in this font.
        /// </summary>
        private const string kAssetFont = "asset_type_icon_font"; // we do not want to use the default font

        #region IPlugin Stuff
        
        public String Name
        {
            get { return "CommonPluginFunctionality"; }
        }

        public String FeatureFlag
        {
            get { return ""; }
        }

        #endregion

        /* Function: Initialise
        ** Description: Sets up all the functions included in the plugin
        */
        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            // The out parameter must be assigned before any Add, so a new list is created on every
            // call.
            pluginCommands = new List<PluginFunction>();

            pluginCommands.Add( new PluginFunction("yy_bookmark_manager", "ide_loaded", "Start the Bookmark Manager", "create", typeof(BookmarkManager)));
            pluginCommands.Add( new PluginFunction("update_bookmark", "", "Update Bookmark Details", "function"));

            // Runs for i = 1 to 9 inclusive, giving nine bookmark slots. For example, i = 3 adds
            // set_bookmark_3 and get_bookmark_3, labelled Set Bookmark 3 and Get Bookmark 3.
            for (int i = 1; i <= 9; i++)
            {
                // These locals are declared inside the loop, so each shortcut lambda below
                // captures its own slot's command name rather than a shared loop variable.
                string setCommand = $"set_bookmark_{i}";
                string getCommand = $"get_bookmark_{i}";
                pluginCommands.Add(new PluginFunction(setCommand, "yy_" + setCommand, "Set Bookmark " + i, "function"));
                pluginCommands.Add(new PluginFunction(getCommand, "yy_" + getCommand, "Get Bookmark " + i, "function"));

                // Each global shortcut runs the matching command through Command.execute, so the
                // shortcut and command names must stay in step.
                KeyboardShortcuts.KeyboardShortcutManager.RegisterShortcut(new GlobalShortcut($"Set Bookmark {i}", () =>
                    {
                        Command.execute(setCommand);
                    }));

                KeyboardShortcuts.KeyboardShortcutManager.RegisterShortcut(new GlobalShortcut($"Get Bookmark {i}", () =>
                    {
                        Command.execute(getCommand);
                    }));
            }
            
            // Run this last as it relies on the image loader being setup
            Command.add((Action)SetupResourceMetaData, "ide_loaded", "", "scan for resources", "function");
        }

        /// <summary>
        /// Maps the AT_icon_ names used in SetupResourceMetaData to glyph code points, so those
        /// names can be used in place of raw code points when icons are built from kAssetFont.
        /// </summary>
        private void SetupAssetFontIndirections()
        {
            IconTTF.Indirection.Add("AT_icon_animcurves", 0xE912);
            IconTTF.Indirection.Add("AT_icon_default_folder", 0xE900);
            IconTTF.Indirection.Add("AT_icon_sequences", 0xE902);
            IconTTF.Indirection.Add("AT_icon_events", 0xE901);

            IconTTF.Indirection.Add("AT_icon_tileset", 0xE94E);
            IconTTF.Indirection.Add("AT_icon_extensions", 0xE94F);
            IconTTF.Indirection.Add("AT_icon_fonts", 0xE950);
            IconTTF.Indirection.Add("AT_icon_notes", 0xE951);
            IconTTF.Indirection.Add("AT_icon_objects", 0xE952);
            IconTTF.Indirection.Add("AT_icon_options", 0xE953);
            IconTTF.Indirection.Add("AT_icon_particles", 0xE954);
            IconTTF.Indirection.Add("AT_icon_paths", 0xE955);
            IconTTF.Indirection.Add("AT_icon_room", 0xE956);
            IconTTF.Indirection.Add("AT_icon_scripts", 0xE957);
            IconTTF.Indirection.Add("AT_icon_shaders", 0xE958);
            IconTTF.Indirection.Add("AT_icon_sounds", 0xE959);
            IconTTF.Indirection.Add("AT_icon_sprite", 0xE95A);
            IconTTF.Indirection.Add("AT_icon_timelines", 0xE95B);
        }

        /// <summary>
        /// Runs on ide_loaded. It must come after the image loader is set up, which is why
        /// Initialise queues it last.
        /// </summary>
        private void SetupResourceMetaData()
        {
            // Must come first, so every AT_icon_ name passed to SetAssetData below is registered
            // before any icon is built from it.
            SetupAssetFontIndirections();

            // Project and folder entries get no creation hotkey and the default sort order of
            // int.MaxValue.
            SetAssetData("GMProject", "RT_Project", "AT_icon_default_folder", "open_asset_browser", null, int.MaxValue);
            SetAssetData("GMFolder", "RT_Unknown", "AT_icon_default_folder", null, null, int.MaxValue);

            // The final argument is the sort order. For example, sprites get 10, paths 40 and
            // notes 110; types without a value keep int.MaxValue.
            SetAssetData("GMNotes", "ResourceTree_Notes", "AT_icon_notes", "open_note_editor", "Create Note", 110);
            SetAssetData("GMScript", "ResourceTree_Scripts", "AT_icon_scripts", "open_script_editor", "Create Script", 50);
            SetAssetData("GMShader", "ResourceTree_Shaders", "AT_icon_shaders", "open_shader_editor", "Create Shader", 60);
            SetAssetData("GMTimeline", "ResourceTree_Timelines", "AT_icon_timelines", "open_timeline_editor", "Create Timeline", 80);
            // Moments reuse the timeline label and icon but have no editor command or creation
            // hotkey of their own.
            SetAssetData("GMMoment", "ResourceTree_Timelines", "AT_icon_timelines", null, null, int.MaxValue);
            SetAssetData("GMExtension", "ResourceTree_Extensions", "AT_icon_extensions", "open_extension_editor", "Create Extension", 120);
            SetAssetData("GMFont", "ResourceTree_Fonts", "AT_icon_fonts", "open_font_editor", "Create Font", 70);
            SetAssetData("GMObject", "ResourceTree_Objects", "AT_icon_objects", "open_object_editor", "Create Object", 90);
            SetAssetData("GMPath", "ResourceTree_Paths", "AT_icon_paths", "open_path_editor", "Create Path", 40);
            SetAssetData("GMRoom", "ResourceTree_Rooms", "AT_icon_room", "open_room_editor", "Create Room", 100);
            // GMRoomUI opens in the room editor but has no creation hotkey.
            SetAssetData("GMRoomUI", "ResourceTree_Rooms", "AT_icon_room", "open_room_editor", null, int.MaxValue);
            SetAssetData("GMSequence", "ResourceTree_Sequences", "AT_icon_sequences", "open_sequence_editor", "Create Sequence", 105);
            SetAssetData("GMTileSet", "ResourceTree_Tilesets", "AT_icon_tileset", "open_tileset_editor", "Create Tile Set", 20);
            SetAssetData("GMAnimCurve", "ResourceTree_AnimCurves", "AT_icon_animcurves", "open_anim_curve_editor", "Create Animation Curve", 108);

            SetAssetData("GMParticleSystem", "ResourceTree_ParticleSystems", "AT_icon_particles", "open_particle_editor", "Create Particle System", int.MaxValue);
            // A bracketed font and glyph pair is accepted by IconTTF.FromString, so this icon
            // comes from another font rather than from kAssetFont.
            SetAssetData("GMPSEmitter", "ResourceTree_ParticleEmitters", "[\"particle_editor_icon_font\", \"icon_ps_emmiter\"]", null, null, int.MaxValue);

            // A null icon leaves strIcon null in SetAssetData, so no icon string is built for
            // included files.
            SetAssetData("GMIncludedFile", "ResourceTree_IncludedFiles", null, "open_included_file", "", int.MaxValue);

            // Room-level item and layer types get labels and icons only. Their name validators are
            // set by the type-based loops below.
            SetAssetData("GMRInstance",         "RT_RoomInstance", "AT_icon_objects", null, null, int.MaxValue);
            SetAssetData("GMRSpriteGraphic",    "RT_RoomSpriteGraphic", "AT_icon_sprite", null, null, int.MaxValue);
            SetAssetData("GMRSequenceGraphic",  "RT_RoomSequenceGraphic", "AT_icon_sequences", null, null, int.MaxValue);
            SetAssetData("GMRParticleSystem",   "RT_RoomParticleSystem", "AT_icon_particles", null, null, int.MaxValue);
            SetAssetData("GMRTextItem",         "RT_RoomTextItem", "AT_icon_fonts", null, null, int.MaxValue);
            SetAssetData("GMRAssetLayer",       "RT_RoomAssetLayer", "[\"room_editor_icon_font\", \"icon_roo_asset\"]", null, null, int.MaxValue);
            SetAssetData("GMRBackgroundLayer",  "RT_RoomBackgroundLayer", "[\"room_editor_icon_font\", \"icon_roo_background\"]", null, null, int.MaxValue);
            SetAssetData("GMRInstanceLayer",    "RT_RoomInstanceLayer", "[\"room_editor_icon_font\", \"icon_roo_instance_layer\"]", null, null, int.MaxValue);
            SetAssetData("GMRPathLayer",        "RT_RoomPathLayer", "[\"room_editor_icon_font\", \"icon_roo_paths\"]", null, null, int.MaxValue);
            SetAssetData("GMRTileLayer",        "RT_RoomTileLayer", "[\"room_editor_icon_font\", \"icon_roo_tileset\"]", null, null, int.MaxValue);
            SetAssetData("GMREffectLayer",      "RT_RoomEffectLayer", "[\"room_editor_icon_font\", \"icon_roo_filter_effects\"]", null, null, int.MaxValue);
            SetAssetData("GMRUILayer",          "RT_RoomUILayer", "[\"gui_icon_font\", \"icon_gui_uilayer\"]", null, null, int.MaxValue);
            SetAssetData("GMRFlexPanel",        "RT_RoomFlexPanel", "[\"gui_icon_font\", \"icon_gui_flexbox\"]", null, null, int.MaxValue);
            SetAssetData("GMRUIFolder",         "RT_RoomFolder", "AT_icon_default_folder", null, null, int.MaxValue);
            SetAssetData("GMRUIEffectLayer",    "RT_RoomEffectLayer", "[\"room_editor_icon_font\", \"icon_roo_filter_effects\"]", null, null, int.MaxValue);


            // SetAssetData returns the IDEAssetData it built, so extra editor commands can be
            // chained onto it.
            SetAssetData("GMSound", "ResourceTree_Sounds", "AT_icon_sounds", "open_sound_editor", "Create Sound", 30).AddAdditionalEditorCommand("open_sound_mixer");
            SetAssetData("GMSprite", "ResourceTree_Sprites", "AT_icon_sprite", "open_sprite_editor", "Create Sprite", 10).AddAdditionalEditorCommand("open_image_editor");

            // Covers every metadata entry whose type derives from GMRItem. Room instances get
            // their own validator, and all others must have unique resource names.
            foreach(ResourceMetaData resourcemd in SerialiseInfo.MetaData().Where(_md => typeof(GMRItem).IsAssignableFrom(_md.type)))
            {
                if (resourcemd.type == typeof(GMRInstance))
                {
                    resourcemd.nameValidator = ResourceValidation.RoomInstanceNameValidator;
                }
                else
                {
                    resourcemd.nameValidator = ResourceValidation.UniqueResourceNameValidator;
                }
            }
            (SerialiseInfo.GetMetaData<GMAudioGroup>() as ResourceMetaData).nameValidator = ResourceValidation.UniqueResourceNameValidator;
            (SerialiseInfo.GetMetaData<GMTextureGroup>() as ResourceMetaData).nameValidator = ResourceValidation.UniqueResourceNameValidator;
            (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = ResourceValidation.FolderNameValidator;

            // Runs after the GMRItem loop, so any type matched by both ends up with the layer
            // validator.
            foreach(ResourceMetaData metaData in SerialiseInfo.MetaData().Where(_md => typeof(GMRLayer).IsAssignableFrom(_md.type)))
            {
                metaData.nameValidator = ResourceValidation.RoomLayerNameValidator;
            }

            // Runs after the layer loop, so any UI container type also matched by an earlier loop
            // ends up with this validator.
            foreach(ResourceMetaData metaData in SerialiseInfo.MetaData().Where(_md => typeof(GMRUIContainer).IsAssignableFrom(_md.type)))
            {
                metaData.nameValidator = ResourceValidation.RoomUILayerNameValidator;
            }

            (SerialiseInfo.GetMetaData<GMExtensionFunction>() as ResourceMetaData).nameValidator = ResourceValidation.ExtensionFunctionNameValidator;
            (SerialiseInfo.GetMetaData<GMExtensionConstant>() as ResourceMetaData).nameValidator = ResourceValidation.ExtensionConstantNameValidator;

            // Checked for null before use. This assignment replaces the unique-name validator that
            // SetAssetData gave notes if their asset data is primary.
            ResourceMetaData notesMetaData = SerialiseInfo.GetMetaData<GMNotes>() as ResourceMetaData;
            if (notesMetaData != null)
            {
                notesMetaData.nameValidator = ResourceValidation.NotesNameValidator;
            }


            // Runs only after all metadata and validators are in place.
            ResourceCreation.SetCreationCallbacks();
            ResourceMenuHelper.RegisterCreateResourceShortcuts();
        }

        /* Function: SetAssetData
        ** Description: Create some resource asset data and assign it to a resource type
        */
        private static IDEAssetData SetAssetData(string _resourceType, string _locName, string _fontIcon, string _editorCommand = null, string _createHotkeyName = null, int _sortOrder = int.MaxValue)
        {
            // The as cast yields null for an unknown type name, and the SetUserData call below
            // then needs an object, so _resourceType must name registered ResourceMetaData.
            ResourceMetaData metaData = SerialiseInfo.GetMetaData(_resourceType) as ResourceMetaData;
            
            string strIcon = null;
            // A null _fontIcon skips icon resolution and leaves strIcon null.
            if (_fontIcon != null)
            {
                // Tries the string as a full icon description first, such as a bracketed font and
                // glyph pair.
                IconTTF font = IconTTF.FromString(_fontIcon);
                if(font != null)
                {
                    strIcon = font.ToString();
                }
                else
                {
                    // Otherwise the string is treated as a glyph name, for example
                    // AT_icon_scripts, in kAssetFont.
                    strIcon = new IconTTF(kAssetFont, _fontIcon).ToString();
                }
            }

            IDEAssetData assetData = new IDEAssetData(metaData, _locName, strIcon, _editorCommand, null, _sortOrder);

            // The singular label key is the asset's localisedName with _Singular appended.
            assetData.singularName = assetData.localisedName + "_Singular";
            assetData.CreationHotkeyName = _createHotkeyName;

            // Stores the asset data on the shared metadata, where other code looking up this
            // resource type can find it.
            metaData.SetUserData(assetData);

            // Primary assets default to unique-name validation. Callers may replace this validator
            // afterwards, as SetupResourceMetaData does for notes.
            if (assetData.isPrimary)
            {
                metaData.nameValidator = ResourceValidation.UniqueResourceNameValidator;
            }
            return assetData;
        }

        /// <summary>
        /// Nothing is undone here: commands, shortcuts, icon indirections and metadata registered
        /// by this plugin remain after Unload.
        /// </summary>
        public void Unload()
        {
        }

    }
}
