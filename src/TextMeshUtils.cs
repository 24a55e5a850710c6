// Helpers for world-space TextMeshPro labels: creation and billboarding.
using TMPro;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public static class TextMeshUtils
    {
        public static TextMeshPro CreateWorldText(string text, Transform parent, Vector3 localOffset, float fontSize, Color color, TextAlignmentOptions alignment, int sortingOrder)
        {
            var go = new GameObject("WorldText");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localOffset;

            var textMesh = go.AddComponent<TextMeshPro>();
            textMesh.text = text;
            textMesh.fontSize = fontSize;
            textMesh.color = color;
            textMesh.alignment = alignment;
            textMesh.sortingOrder = sortingOrder;
            return textMesh;
        }

        /// <summary>
        /// Turns the text so its front faces away from the main camera, which makes it readable.
        /// </summary>
        public static void LookAtCamera(TMP_Text text)
        {
            var cam = Camera.main;
            if (cam == null)
                return;

            text.transform.rotation = Quaternion.LookRotation(text.transform.position - cam.transform.position);
        }
    }
}
