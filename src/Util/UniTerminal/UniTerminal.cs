// The in-game console: runs typed lines against every static [ConsoleCommand] method and suggests completions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace ZenleVia.Util.UniTerminal
{
    /// <summary>
    /// Command names match case-insensitively. Execute binds the typed tokens to a command's
    /// parameters by position, and GetSuggestions asks the command's named provider for the values
    /// of one argument.
    /// </summary>
    public static class UniTerminal
    {
        private const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static bool CheatsEnabled { get; set; }

        private static Dictionary<string, MethodInfo> commands;

        // Built on first use from this assembly and those referencing it (the only ones that can hold commands).
        private static Dictionary<string, MethodInfo> Commands
        {
            get
            {
                // The table is built once, so assemblies loaded after the first lookup are never
                // scanned.
                if (commands != null) return commands;

                commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
                Assembly own = typeof(UniTerminal).Assembly;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly != own && !assembly.GetReferencedAssemblies().Any(a => a.Name == own.GetName().Name)) continue;

                    foreach (Type type in assembly.GetTypes())
                        foreach (MethodInfo method in type.GetMethods(AnyStatic | BindingFlags.DeclaredOnly))
                        {
                            ConsoleCommandAttribute info = method.GetCustomAttribute<ConsoleCommandAttribute>();
                            // Commands whose names repeat or differ only in case keep just the
                            // last method found.
                            if (info != null) commands[info.Name] = method;
                        }
                }
                return commands;
            }
        }

        public static void Execute(string line)
        {
            List<string> tokens = Tokenize(line, out _);
            if (tokens.Count == 0) return;

            if (!Commands.TryGetValue(tokens[0], out MethodInfo method))
            {
                Debug.LogError($"Unknown command: {tokens[0]}");
                return;
            }

            ConsoleCommandAttribute info = method.GetCustomAttribute<ConsoleCommandAttribute>();
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            // Index of the next unbound token; token 0 is the command name.
            int next = 1;
            // Example: for Give(string item, int count = 1), "give sword" binds item and lets
            // count take its default of 1, while "give sword x" stops at count because "x" is not
            // an Int32.
            foreach (ParameterInfo p in parameters)
            {
                string problem = null;
                // A CommandResponseDelegate parameter consumes no token. It receives Respond,
                // which logs through Debug.Log on success and through Debug.LogError otherwise.
                if (p.ParameterType == typeof(CommandResponseDelegate))
                    args[p.Position] = (CommandResponseDelegate)Respond;
                else if (next < tokens.Count)
                    problem = TryConvert(tokens[next++], p.ParameterType, out args[p.Position]) ? null : $"invalid value '{tokens[next - 1]}' for {p.Name} ({p.ParameterType.Name})";
                else if (p.HasDefaultValue)
                    args[p.Position] = p.DefaultValue;
                else
                    problem = $"missing argument {p.Name} ({p.ParameterType.Name})";

                if (problem != null)
                {
                    Debug.LogError($"{info.Name}: {problem}. {info.Description}");
                    return;
                }
            }

            // Leftover tokens mean more values were typed than the method has non-delegate
            // parameters.
            if (next < tokens.Count)
            {
                Debug.LogError($"{info.Name}: too many arguments. {info.Description}");
                return;
            }

            // Exceptions thrown inside the command arrive wrapped by Invoke, so the inner
            // exception's type and message are logged instead.
            try
            {
                method.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{info.Name} failed: {e.InnerException.GetType().Name}: {e.InnerException.Message}");
            }
        }

        /// <summary>
        /// The command's AutoCompleteProvider values for the argument being typed, filtered by the
        /// typed prefix.
        /// </summary>
        public static IEnumerable<string> GetSuggestions(string partialLine)
        {
            List<string> tokens = Tokenize(partialLine ?? "", out bool typing);
            if (tokens.Count == 0 || !Commands.TryGetValue(tokens[0], out MethodInfo method))
                return Enumerable.Empty<string>();

            string providerName = method.GetCustomAttribute<ConsoleCommandAttribute>().AutoCompleteProvider;
            MethodInfo provider = providerName == null ? null : method.DeclaringType.GetMethod(providerName, AnyStatic);
            // "give sw" gives argIndex 0 and prefix "sw". "give sword " gives argIndex 1 and an
            // empty prefix, which every candidate matches. "give" alone gives -1 and no
            // suggestions.
            int argIndex = typing ? tokens.Count - 2 : tokens.Count - 1;
            string prefix = typing ? tokens[^1] : "";
            // A missing AutoCompleteProvider, a name not found on the declaring class, or a result
            // that is not an IEnumerable<string> each leave an empty list.
            var candidates = argIndex < 0 ? null : provider?.Invoke(null, new object[] { argIndex }) as IEnumerable<string>;
            return (candidates ?? Enumerable.Empty<string>()).Where(c => c.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static void Respond(string message, bool success)
        {
            if (success) Debug.Log(message);
            else Debug.LogError(message);
        }

        private static bool TryConvert(string text, Type type, out object value)
        {
            try
            {
                // Enum names match ignoring case, and Enum.Parse also accepts numeric text. Other
                // types go through Convert.ChangeType with the invariant culture, so "1.5" reads
                // the same whatever the machine's locale.
                value = type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                // Any conversion failure, such as a bad format or an overflow, becomes false for
                // Execute to report.
                value = null;
                return false;
            }
        }

        // Splits on whitespace. typing: the line ends inside its last token.
        private static List<string> Tokenize(string line, out bool typing)
        {
            typing = line.Length > 0 && !char.IsWhiteSpace(line[^1]);
            // A null separator array splits on any whitespace, and RemoveEmptyEntries drops runs
            // of it. There is no quoting, so an argument cannot contain spaces.
            return line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
