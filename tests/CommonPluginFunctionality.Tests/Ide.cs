using System.Collections.Generic;
using CorePlugins;
using SolbeTec.Core.Plugins;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets.Containers;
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
    }
}
