// Stand-in for the IDE: the plugin interfaces and the command registry that the IDE gives its plugins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolbeTec.Core.Plugins;

namespace CorePlugins
{
    public interface IPlugin
    {
        string Name { get; }
        string FeatureFlag { get; }
        void Initialise(out List<PluginFunction> pluginCommands);
        void Unload();
    }

    public interface IProvideIDE
    {
        void Initialise(ModulePackage _ide);
        ModulePackage Package { get; }
    }

    public class PluginFunction
    {
        public readonly string name, command, description, kind;
        public readonly Type type;

        public PluginFunction(string _name, string _command, string _description, string _kind, Type _type = null)
        {
            name = _name;
            command = _command;
            description = _description;
            kind = _kind;
            type = _type;
        }
    }

    /// <summary>
    /// The registry from a command to the delegates added under it, run in the order they were added.
    /// </summary>
    public static class Command
    {
        private static readonly Dictionary<string, List<Delegate>> ms_commands = new Dictionary<string, List<Delegate>>();

        /// <summary>Host side: every command that has something added under it.</summary>
        public static IEnumerable<string> Commands => ms_commands.Keys;

        public static void add(Delegate _function, string _command, string _name, string _description, string _kind)
        {
            if (!ms_commands.TryGetValue(_command, out List<Delegate> functions))
            {
                ms_commands[_command] = functions = new List<Delegate>();
            }
            functions.Add(_function);
        }

        public static void execute(string _command, params object[] _args)
        {
            foreach (object _ in Run(_command, _args))
            {
            }
        }

        /// <summary>Runs the command's delegates until one gives a result other than null.</summary>
        public static object execute_object(string _command, object _arg)
        {
            return Run(_command, new[] { _arg }).FirstOrDefault(_result => _result != null);
        }

        /// <summary>
        /// Gives each delegate the arguments its parameters take: missing ones are null, and a last
        /// parameter of type object[] takes all the arguments left.
        /// </summary>
        private static IEnumerable<object> Run(string _command, object[] _args)
        {
            if (!ms_commands.TryGetValue(_command, out List<Delegate> functions))
            {
                yield break;
            }
            foreach (Delegate function in functions.ToList())
            {
                ParameterInfo[] parameters = function.Method.GetParameters();
                object[] args = new object[parameters.Length];
                int last = parameters.Length - 1;
                bool takesRest = last >= 0 && parameters[last].ParameterType == typeof(object[]);
                Array.Copy(_args, args, Math.Min(_args.Length, takesRest ? last : args.Length));
                if (takesRest)
                {
                    args[last] = _args.Skip(last).ToArray();
                }
                yield return function.DynamicInvoke(args);
            }
        }
    }
}

namespace CorePlugins.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public readonly string name, description;

        public ModuleAttribute(string _name, string _description)
        {
            name = _name;
            description = _description;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PluginFunctionAttribute : Attribute
    {
        public readonly PluginFunction function;

        public PluginFunctionAttribute(string _name, string _command, string _description, string _kind, Type _type = null)
        {
            function = new PluginFunction(_name, _command, _description, _kind, _type);
        }
    }
}
