// Stand-in for the IDE: its plugin loading, project events, event and undo helpers, macros and user
// preferences. Plain behaviour only, for the plugin to run against; nothing here renders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.Resources;

namespace SolbeTec.Core
{
    public static class IDE
    {
        public class ProjectLoadedMessage
        {
        }

        public static readonly SystemWeakEvent OnProjectClosed = new SystemWeakEvent();
        public static readonly SystemWeakEvent<ProjectLoadedMessage> OnProjectLoaded = new SystemWeakEvent<ProjectLoadedMessage>();

        /// <summary>Host side: set once the open project has finished loading.</summary>
        public static bool IsProjectLoadingComplete { get; set; }
    }
}

namespace SolbeTec.Core.Plugins
{
    public class ModulePackage
    {
        public object[] Params = new object[0];
        public WindowManager WindowManager;
    }

    public static class PluginManager
    {
        private static readonly HashSet<object> ms_deactivated = new HashSet<object>();

        /// <summary>Host side: the loaded plugins.</summary>
        public static readonly List<IPlugin> Plugins = new List<IPlugin>();

        /// <summary>Host side: the folder of the loaded plugin, where its layouts and language file lie.</summary>
        public static string PluginFolder { get; private set; }

        /// <summary>
        /// Host side, what the IDE does at start: creates each IPlugin of the assembly, initialises
        /// it and registers the functions it returns. Returns those functions.
        /// </summary>
        public static List<PluginFunction> Load(Assembly _assembly)
        {
            PluginFolder = Path.GetDirectoryName(_assembly.Location);
            List<PluginFunction> declared = new List<PluginFunction>();
            foreach (Type type in _assembly.GetTypes().Where(_t => typeof(IPlugin).IsAssignableFrom(_t) && !_t.IsAbstract))
            {
                IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
                Plugins.Add(plugin);
                plugin.Initialise(out List<PluginFunction> functions);
                foreach (PluginFunction function in functions)
                {
                    if (function.kind == "create" && function.type != null)
                    {
                        Command.add((Func<object[], object>)(_args => CreateModule(function.type, _args)), function.command, function.name, function.description, function.kind);
                    }
                    else if (function.command != "")
                    {
                        Command.add((Action<object[]>)(_args => Command.execute(function.name, _args)), function.command, function.name, function.description, function.kind);
                    }
                }
                declared.AddRange(functions);
            }
            return declared;
        }

        /// <summary>
        /// Host side: creates a module, initialises it with the host's window manager and the
        /// arguments as its Params, then adds each of its [PluginFunction] methods under the
        /// attribute's command (under its name when the command is empty).
        /// </summary>
        public static object CreateModule(Type _type, params object[] _args)
        {
            IProvideIDE module = (IProvideIDE)Activator.CreateInstance(_type);
            module.Initialise(new ModulePackage { Params = _args, WindowManager = WindowManager.Current });
            if (ms_deactivated.Contains(module))
            {
                return module;
            }
            foreach (MethodInfo method in _type.GetMethods())
            {
                PluginFunction function = method.GetCustomAttribute<PluginFunctionAttribute>()?.function;
                if (function != null)
                {
                    Type delegateType = Expression.GetDelegateType(method.GetParameters().Select(_p => _p.ParameterType).Append(method.ReturnType).ToArray());
                    Command.add(method.CreateDelegate(delegateType, module), function.command != "" ? function.command : function.name, function.name, function.description, function.kind);
                }
            }
            return module;
        }

        public static class ResourceEditorManager
        {
            public static void DeactivateModule(Type _type, object _module)
            {
                ms_deactivated.Add(_module);
            }
        }
    }

    /// <summary>Host side: a module of one of the IDE's own editors (the path or room editor).</summary>
    public class EditorModule : IProvideIDE
    {
        public ModulePackage Package { get; private set; }

        public void Initialise(ModulePackage _ide)
        {
            Package = _ide;
        }
    }
}

namespace SolbeTec.Core.Utils
{
    public enum eMouseButtons
    {
        None,
        Left,
        Right,
    }

    /// <summary>An area of the room; the plugin only passes it on.</summary>
    public class rect
    {
    }

    public class point
    {
        public float x, y;

        public point(float _x, float _y)
        {
            x = _x;
            y = _y;
        }
    }

    public class ipoint
    {
        public int x, y;

        public ipoint(int _x, int _y)
        {
            x = _x;
            y = _y;
        }
    }

    /// <summary>An event without a payload; the host raises it with Throw.</summary>
    public class SystemWeakEvent
    {
        private readonly SystemWeakEvent<object> m_event = new SystemWeakEvent<object>();

        public void DoEveryTime(Action _handler) => m_event.DoEveryTime(_handler);

        public void DoOnce(Action _handler) => m_event.DoOnce(_ => _handler());

        public void Throw() => m_event.Throw(null);
    }

    public class SystemWeakEvent<T>
    {
        private readonly List<SystemWeakEventRegistration<T>> m_handlers = new List<SystemWeakEventRegistration<T>>();

        public SystemWeakEventRegistration<T> DoEveryTime(Action<T> _handler) => Add(_handler, false);

        public SystemWeakEventRegistration<T> DoEveryTime(Action _handler) => Add(_ => _handler(), false);

        public void DoOnce(Action<T> _handler) => Add(_handler, true);

        public void Throw(T _args)
        {
            foreach (SystemWeakEventRegistration<T> registration in m_handlers.ToList())
            {
                if (registration.m_once)
                {
                    registration.Remove();
                }
                registration.m_handler(_args);
            }
        }

        private SystemWeakEventRegistration<T> Add(Action<T> _handler, bool _once)
        {
            SystemWeakEventRegistration<T> registration = new SystemWeakEventRegistration<T>(m_handlers, _handler, _once);
            m_handlers.Add(registration);
            return registration;
        }
    }

    public class SystemWeakEventRegistration<T>
    {
        private readonly List<SystemWeakEventRegistration<T>> m_handlers;
        internal readonly Action<T> m_handler;
        internal readonly bool m_once;

        internal SystemWeakEventRegistration(List<SystemWeakEventRegistration<T>> _handlers, Action<T> _handler, bool _once)
        {
            m_handlers = _handlers;
            m_handler = _handler;
            m_once = _once;
        }

        public void Remove()
        {
            m_handlers.Remove(this);
        }
    }

    public struct WeakEventStruct<T> where T : Delegate
    {
        private List<T> m_listeners;

        public bool HasListeners => m_listeners?.Count > 0;

        /// <summary>Host side: adds a listener.</summary>
        public void Add(T _listener)
        {
            (m_listeners ??= new List<T>()).Add(_listener);
        }

        public void Throw(object _sender, EventArgs _args)
        {
            foreach (T listener in m_listeners ?? new List<T>())
            {
                listener.DynamicInvoke(_sender, _args);
            }
        }
    }

    /// <summary>
    /// Records the public fields and settable properties of the affected objects (list contents
    /// copied) before an action runs; UndoLastAction writes the last record back through them.
    /// </summary>
    public static class UndoManager
    {
        private static readonly Stack<List<(object target, MemberInfo member, object value)>> ms_undo = new Stack<List<(object, MemberInfo, object)>>();

        public static void DoUndoableAction(string _name, List<object> _affected, Action _action, object _context)
        {
            ms_undo.Push(_affected.SelectMany(_o => Members(_o).Select(_m => (_o, _m, Copy(_m is FieldInfo f ? f.GetValue(_o) : ((PropertyInfo)_m).GetValue(_o))))).ToList());
            _action();
        }

        public static void UndoLastAction()
        {
            if (ms_undo.Count == 0)
            {
                return;
            }
            foreach ((object target, MemberInfo member, object value) in ms_undo.Pop())
            {
                if (member is FieldInfo field)
                {
                    field.SetValue(target, Copy(value));
                }
                else
                {
                    ((PropertyInfo)member).SetValue(target, Copy(value));
                }
            }
        }

        private static IEnumerable<MemberInfo> Members(object _target)
        {
            Type type = _target.GetType();
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(_f => !_f.IsInitOnly).Cast<MemberInfo>()
                .Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(_p => _p.GetSetMethod() != null && _p.GetGetMethod() != null && _p.GetIndexParameters().Length == 0));
        }

        private static object Copy(object _value)
        {
            return _value is IList list && !(_value is Array) ? Activator.CreateInstance(_value.GetType(), list) : _value;
        }
    }
}

namespace SolbeTec.Utils
{
    public static class MacroExpansion
    {
        public static string Expand(string _text)
        {
            return _text.Replace("${project_dir}", ProjectInfo.Current?.Folder ?? "");
        }
    }
}

namespace SolbeTec.User
{
    public static class UserPrefs
    {
        public static class ProjectLayout
        {
            /// <summary>Host side: raised with the layout's root when the project layout is written.</summary>
            public static readonly SystemWeakEvent<XmlElement> OnProjectNodeSave = new SystemWeakEvent<XmlElement>();
            /// <summary>Host side: raised with the layout's root when the project layout is read.</summary>
            public static readonly SystemWeakEvent<XmlElement> OnProjectNodeLoad = new SystemWeakEvent<XmlElement>();
        }
    }
}
