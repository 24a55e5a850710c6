// Inspector-only field attributes (no effect at run time): ReadOnlyField, InlineInspector, InfoBox.
using System;

namespace ZenleVia.UnityUtils.Common.Attributes
{
    public class ReadOnlyFieldAttribute : Attribute
    {
    }

    public class InlineInspectorAttribute : Attribute
    {
    }

    public class InfoBoxAttribute : Attribute
    {
        /// <summary>
        /// None is the first value, so a default MessageSeverity is None, while the constructor
        /// below defaults to Info.
        /// </summary>
        public enum MessageSeverity { None, Info, Warning, Error }

        public string Message { get; }
        public MessageSeverity Severity { get; }

        /// <summary>
        /// Severity is Info when omitted; the message is stored as given.
        /// </summary>
        public InfoBoxAttribute(string message, MessageSeverity severity = MessageSeverity.Info)
        {
            Message = message;
            Severity = severity;
        }
    }
}
