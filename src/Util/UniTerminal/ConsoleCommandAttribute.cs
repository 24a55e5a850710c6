// Marks a static method as a console command of UniTerminal, with its flags and response delegate type.
using System;

namespace ZenleVia.Util.UniTerminal
{
    [Flags]
    public enum CommandFlags
    {
        None = 0,
        Host = 1,
        Client = 2
    }

    /// <summary>Given to a command's parameter of this type: prints a success or an error.</summary>
    public delegate void CommandResponseDelegate(string message, bool success);

    [AttributeUsage(AttributeTargets.Method)]
    public class ConsoleCommandAttribute : Attribute
    {
        public string Name { get; }
        public string Description { get; }
        /// <summary>Name of a static `IEnumerable&lt;string&gt; M(int argIndex)` on the same class.</summary>
        public string AutoCompleteProvider { get; set; }
        public CommandFlags Flags { get; set; }

        public ConsoleCommandAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }
    }
}
