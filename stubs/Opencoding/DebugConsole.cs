// Stand-in for the Opencoding debug console (library not available here): runs registered commands typed as text lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Opencoding.CommandHandlers;

namespace Opencoding.Console {

    public class DebugConsoleSettings {
        public DebugConsoleSettings() {
            ShowOnException = true;
        }

        /// <summary>Whether the console would open itself when an exception is logged.</summary>
        public bool ShowOnException { get; set; }
    }

    /// <summary>
    /// The console has no on-screen window here (IsVisible is always false); the host hands it
    /// each command line through ExecuteCommand. "help" lists the registered commands.
    /// </summary>
    public class DebugConsole {
        static readonly DebugConsole _instance = new DebugConsole();

        DebugConsole() {
            Settings = new DebugConsoleSettings();
        }

        public static DebugConsole Instance {
            get { return _instance; }
        }

        public static bool IsVisible {
            get { return false; }
        }

        public DebugConsoleSettings Settings { get; private set; }

        /// <summary>
        /// Only a null reference gives false here, and the single instance built by the static
        /// field is never released, so the check always passes; Unity's conversion for engine
        /// objects also gives false once the object is destroyed.
        /// </summary>
        public static implicit operator bool(DebugConsole console) {
            return !ReferenceEquals(console, null);
        }

        /// <summary>
        /// Runs one console line: the command name, then its arguments separated by spaces (double
        /// quotes group words). Writes the answer to the log (stdout) and returns it.
        /// </summary>
        public static string ExecuteCommand(string line) {
            string answer = Run(line);
            if (answer.Length > 0) {
                global::System.Console.WriteLine(answer);
            }
            return answer;
        }

        static string Run(string line) {
            List<string> words = Split(line ?? "");
            if (words.Count == 0) {
                return "";
            }
            string name = words[0];
            words.RemoveAt(0);
            if (string.Equals(name, "help", StringComparison.OrdinalIgnoreCase)) {
                return Help();
            }
            RegisteredCommand command = Opencoding.CommandHandlerSystem.CommandHandlers.Find(name);
            if (command == null) {
                return "Unknown command: " + name + " (type help for the list)";
            }
            try {
                PropertyInfo property = command.Member as PropertyInfo;
                if (property != null) {
                    return RunProperty(command, property, words);
                }
                return RunMethod(command, (MethodInfo)command.Member, words);
            } catch (TargetInvocationException e) {
                Exception inner = e.InnerException ?? e;
                return "Command " + command.Name + " failed: " + inner.GetType().Name + ": " + inner.Message;
            }
        }

        static string RunMethod(RegisteredCommand command, MethodInfo method, List<string> words) {
            ParameterInfo[] parameters = method.GetParameters();
            object[] arguments = new object[parameters.Length];
            if (words.Count > parameters.Length) {
                return WrongArguments(command);
            }
            for (int i = 0; i < parameters.Length; i++) {
                if (i < words.Count) {
                    if (!TryConvert(words[i], parameters[i].ParameterType, out arguments[i])) {
                        return WrongArguments(command);
                    }
                } else if (parameters[i].HasDefaultValue) {
                    arguments[i] = parameters[i].DefaultValue;
                } else {
                    return WrongArguments(command);
                }
            }
            object result = method.Invoke(command.Target, arguments);
            if (method.ReturnType == typeof(void)) {
                return command.Name + ": done";
            }
            return command.Name + ": " + (result ?? "null");
        }

        static string RunProperty(RegisteredCommand command, PropertyInfo property, List<string> words) {
            if (words.Count > 1) {
                return WrongArguments(command);
            }
            if (words.Count == 1) {
                object value;
                MethodInfo setter = property.GetSetMethod(true);
                if (setter == null || !TryConvert(words[0], property.PropertyType, out value)) {
                    return WrongArguments(command);
                }
                setter.Invoke(command.Target, new[] { value });
            }
            MethodInfo getter = property.GetGetMethod(true);
            object current = getter != null ? getter.Invoke(command.Target, null) : null;
            return command.Name + " = " + (current ?? "null");
        }

        static string WrongArguments(RegisteredCommand command) {
            return "Wrong arguments for " + command.Name + ": usage " + command.Usage;
        }

        static string Help() {
            StringBuilder text = new StringBuilder("Commands:");
            foreach (RegisteredCommand command in Opencoding.CommandHandlerSystem.CommandHandlers.All()) {
                text.Append("\n  ").Append(command.Usage);
                if (!string.IsNullOrEmpty(command.Description)) {
                    text.Append(" - ").Append(command.Description);
                }
            }
            return text.ToString();
        }

        static bool TryConvert(string text, Type type, out object value) {
            value = null;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string)) {
                value = text;
                return true;
            }
            if (target == typeof(bool)) {
                switch (text.ToLowerInvariant()) {
                    case "true": case "1": case "yes": case "on": value = true; return true;
                    case "false": case "0": case "no": case "off": value = false; return true;
                    default: return false;
                }
            }
            if (target.IsEnum) {
                return Enum.TryParse(target, text, true, out value);
            }
            try {
                value = Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
                return true;
            } catch (FormatException) {
            } catch (OverflowException) {
            } catch (InvalidCastException) {
            }
            return false;
        }

        static List<string> Split(string line) {
            List<string> words = new List<string>();
            StringBuilder word = new StringBuilder();
            bool quoted = false;
            bool inWord = false;
            foreach (char c in line) {
                if (c == '"') {
                    quoted = !quoted;
                    inWord = true;
                } else if (char.IsWhiteSpace(c) && !quoted) {
                    if (inWord) {
                        words.Add(word.ToString());
                        word.Clear();
                        inWord = false;
                    }
                } else {
                    word.Append(c);
                    inWord = true;
                }
            }
            if (inWord) {
                words.Add(word.ToString());
            }
            return words;
        }
    }
}
