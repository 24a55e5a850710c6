// Developer logging: a named, coloured log category and DLogger printing "[Category] message" through Debug.
using UnityEngine;

namespace ZenleVia.Logging
{
    /// <summary>
    /// A name and colour fixed at construction; Format reads only the name, so the colour never
    /// reaches the logged text.
    /// </summary>
    public class DLogCategory
    {
        public string Name { get; }
        public Color Color { get; }

        public DLogCategory(string name, Color color)
        {
            Name = name;
            Color = color;
        }
    }

    public static class DLogger
    {
        /// <summary>
        /// Each of the three methods passes the formatted text and the optional context object to
        /// the matching Debug call.
        /// </summary>
        public static void LogDev(string msg, Object context = null, DLogCategory category = null)
        {
            Debug.Log(Format(msg, category), context);
        }

        public static void LogDevError(string msg, Object context = null, DLogCategory category = null)
        {
            Debug.LogError(Format(msg, category), context);
        }

        public static void LogWarning(string msg, Object context = null, DLogCategory category = null)
        {
            Debug.LogWarning(Format(msg, category), context);
        }

        private static string Format(string msg, DLogCategory category)
        {
            // With no category the message passes through unchanged; otherwise name "Net" and msg
            // "joined" give "[Net] joined".
            return category == null ? msg : $"[{category.Name}] {msg}";
        }
    }
}
