// Stand-in for the Opencoding debug console's command attributes (library not available here).
using System;

namespace Opencoding.CommandHandlerSystem {

    /// <summary>
    /// Marks a method or property as a console command. Without a Name the member's name is the
    /// command name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class CommandHandlerAttribute : Attribute {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Names a static method (of the given type) that lists suggested values for a parameter.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class AutocompleteAttribute : Attribute {
        public AutocompleteAttribute(Type type, string methodName) {
            Type = type;
            MethodName = methodName;
        }

        public Type Type { get; private set; }
        public string MethodName { get; private set; }
    }
}
