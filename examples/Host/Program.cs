// The IDE's part, done by the stand-in in stubs/: load the plugin, start it, then open a path in the
// path editor.
using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins;
using SolbeTec.Core.Plugins;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CommonPluginFunctionality;
using SolbeTec.Resources;

// Load also sets PluginFolder to this assembly's folder, which Language.GetString and CreateLayout
// read later, so it has to run before any texts or layouts are looked up.
List<PluginFunction> functions = PluginManager.Load(typeof(PathSplineEditor).Assembly);
// This runs each delegate added under "ide_loaded" in the order added, and does nothing when none
// were added.
Command.execute("ide_loaded");

Console.WriteLine("Plugin: " + string.Join(", ", PluginManager.Plugins.Select(_p => _p.Name)));
Console.WriteLine("Declared functions:");
foreach (PluginFunction function in functions)
{
    Console.WriteLine($"  {function.name} ({function.kind}) command \"{function.command}\"");
}
Console.WriteLine("Commands: " + string.Join(", ", Command.Commands));
Console.WriteLine("Shortcuts: " + string.Join(", ", KeyboardShortcutManager.Shortcuts.Select(_s => _s.name)));
Console.WriteLine("Asset data:");
foreach (ResourceMetaData metaData in SerialiseInfo.MetaData().Where(_md => _md.UserData is IDEAssetData))
{
    IDEAssetData data = (IDEAssetData)metaData.UserData;
    // A null icon or editor prints as "none", and the names part stays empty when the metadata has
    // no name validator.
    Console.WriteLine($"  {metaData.type.Name}: {data.localisedName} / {data.singularName}, icon {data.icon ?? "none"}, editor {data.editorCommand ?? "none"}"
        + $"{string.Concat(data.additionalEditorCommands.Select(_c => " + " + _c))}, hotkey {(data.CreationHotkeyName == null ? "none" : $"\"{data.CreationHotkeyName}\"")}, order {data.sortOrder}, names {metaData.nameValidator?.Method.Name}");
}

// The window's title text is the language text of its name.
Window window = new Window { name = "path_editor" };
window.AddChildGadget(new Button { name = "btn_shiftpath" });
window.AddChildGadget(new ScrollPanel { name = "info_panel" });
window.AddChildGadget(new ScrollPanel { name = "spline_panel" });
GMPath path = new GMPath { name = "path_example", kind = ePathKind.Smooth };
path.points.AddRange(new[] { new PathPoint(0, 0, 100), new PathPoint(64, 32, 100), new PathPoint(128, 0, 50) });
// CreateModule makes an EditorModule with WindowManager.Current and empty Params, and adds any of
// its [PluginFunction] methods as commands.
PathSplineEditor editor = new PathSplineEditor((IProvideIDE)PluginManager.CreateModule(typeof(EditorModule)), path, window, false);
Console.WriteLine($"Path editor for {path.name}: {editor.CurveType} curve, control points "
    + string.Join(" ", editor.Curve.ControlPoints.Select(_p => $"({_p.x}, {_p.y})")));
