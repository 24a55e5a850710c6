// The plainest popup view: prints the popup to the console and keeps it open until Press closes it.
using System;
using UnityEngine;

namespace ZenleVia.UnityUtils.Common
{
    public static class PopupHelper
    {
        public class Popup
        {
            public string Title, Message, CloseText, AcceptText;
            internal Action<bool> OnClose;
        }

        /// <summary>The open popup, or null. Showing another popup replaces it.</summary>
        public static Popup Current { get; private set; }

        public static void ShowPopup(string title, string message, Action<bool> onClose = null, string closeText = "Close", string acceptText = null)
        {
            Current = new Popup { Title = title, Message = message, CloseText = closeText, AcceptText = acceptText, OnClose = onClose };
            string buttons = acceptText == null ? $"[{closeText}]" : $"[{closeText}] [{acceptText}]";
            Debug.Log($"[Popup] {title}\n{message}\n{buttons}");
        }

        /// <summary>Presses the close button (false) or the accept button (true) of the open popup.</summary>
        public static void Press(bool accept)
        {
            Popup popup = Current;
            if (popup == null || (accept && popup.AcceptText == null))
            {
                Debug.LogWarning("[Popup] No such button is open.");
                return;
            }

            // Cleared first so onClose may show the next popup.
            Current = null;
            popup.OnClose?.Invoke(accept);
        }
    }
}
