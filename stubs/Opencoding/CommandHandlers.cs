// Stand-in for the Opencoding debug console's command registry (library not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Opencoding.CommandHandlers;

namespace Opencoding.CommandHandlerSystem {

    /// <summary>
    /// Keeps the [CommandHandler] members that objects (instance members) and types (static
    /// members) register. A later registration of the same command name hides an earlier one.
    /// Static classes cannot register themselves, so their static handlers are found by a scan of
    /// the loaded assemblies the first time the console looks up a command.
    /// </summary>
    public static class CommandHandlers {
        static readonly List<RegisteredCommand> _commands = new List<RegisteredCommand>();
        static bool _scannedStaticClasses;

        const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const BindingFlags StaticMembers = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void RegisterCommandHandlers(object target) {
            if (target is Type) {
                RegisterCommandHandlers((Type)target);
                return;
            }
            for (Type type = target.GetType(); type != null && type != typeof(object); type = type.BaseType) {
                Add(type, target, InstanceMembers);
            }
        }

        public static void RegisterCommandHandlers(Type type) {
            Add(type, null, StaticMembers);
        }

        public static void UnregisterCommandHandlers(object target) {
            if (target is Type) {
                UnregisterCommandHandlers((Type)target);
                return;
            }
            _commands.RemoveAll(c => ReferenceEquals(c.Target, target));
        }

        /// <summary>Removes the static handlers registered for the type (not those of its instances).</summary>
        public static void UnregisterCommandHandlers(Type type) {
            _commands.RemoveAll(c => c.Target == null && c.Member.DeclaringType == type);
        }

        static void Add(Type type, object target, BindingFlags flags) {
            foreach (MemberInfo member in type.GetMembers(flags)) {
                if (!(member is MethodInfo) && !(member is PropertyInfo)) {
                    continue;
                }
                CommandHandlerAttribute attribute = member.GetCustomAttribute<CommandHandlerAttribute>(false);
                if (attribute == null) {
                    continue;
                }
                _commands.RemoveAll(c => c.Member == member && ReferenceEquals(c.Target, target));
                _commands.Add(new RegisteredCommand(attribute.Name ?? member.Name, attribute.Description, member, target));
            }
        }

        static void ScanStaticClasses() {
            if (_scannedStaticClasses) {
                return;
            }
            _scannedStaticClasses = true;
            string ownName = typeof(CommandHandlerAttribute).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                // Only assemblies that can use the attribute: this one and those referencing it.
                if (assembly != typeof(CommandHandlerAttribute).Assembly && !assembly.GetReferencedAssemblies().Any(n => n.Name == ownName)) {
                    continue;
                }
                Type[] types;
                try {
                    types = assembly.GetTypes();
                } catch (ReflectionTypeLoadException e) {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types) {
                    if (type.IsAbstract && type.IsSealed && type.IsClass) {
                        Add(type, null, StaticMembers);
                    }
                }
            }
        }

        /// <summary>The command currently answering to the name (case-insensitive), or null.</summary>
        internal static RegisteredCommand Find(string name) {
            ScanStaticClasses();
            _commands.RemoveAll(c => !c.IsAlive);
            for (int i = _commands.Count - 1; i >= 0; i--) {
                if (string.Equals(_commands[i].Name, name, StringComparison.OrdinalIgnoreCase)) {
                    return _commands[i];
                }
            }
            return null;
        }

        /// <summary>The commands that answer to their names, sorted by name.</summary>
        internal static List<RegisteredCommand> All() {
            ScanStaticClasses();
            _commands.RemoveAll(c => !c.IsAlive);
            return _commands.Select(c => c.Name.ToLowerInvariant()).Distinct().Select(Find).OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}

namespace Opencoding.CommandHandlers {

    /// <summary>One registered console command: a method or property, on an object or static.</summary>
    public class RegisteredCommand {
        public RegisteredCommand(string name, string description, MemberInfo member, object target) {
            Name = name;
            Description = description;
            Member = member;
            Target = target;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public MemberInfo Member { get; private set; }
        /// <summary>The object whose member runs; null for a static member.</summary>
        public object Target { get; private set; }

        /// <summary>False once the target is gone (an engine object that was destroyed equals null).</summary>
        public bool IsAlive {
            get { return Target == null || !Target.Equals(null); }
        }

        /// <summary>The command line shape, e.g. "WinGameWithTurnsLeft &lt;int turns&gt;".</summary>
        public string Usage {
            get {
                string usage = Name;
                PropertyInfo property = Member as PropertyInfo;
                if (property != null) {
                    return usage + " [<" + TypeName(property.PropertyType) + ">]";
                }
                foreach (ParameterInfo parameter in ((MethodInfo)Member).GetParameters()) {
                    string text = "<" + TypeName(parameter.ParameterType) + " " + parameter.Name + ">";
                    if (parameter.HasDefaultValue) {
                        text = "[" + text + " = " + (parameter.DefaultValue ?? "null") + "]";
                    }
                    usage += " " + text;
                }
                return usage;
            }
        }

        static string TypeName(Type type) {
            if (type == typeof(int)) return "int";
            if (type == typeof(long)) return "long";
            if (type == typeof(float)) return "float";
            if (type == typeof(double)) return "double";
            if (type == typeof(bool)) return "bool";
            if (type == typeof(string)) return "string";
            if (type.IsEnum) return string.Join("|", Enum.GetNames(type));
            return type.Name;
        }
    }
}
