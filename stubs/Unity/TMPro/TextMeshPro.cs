// Stand-in for TextMeshPro: TMP_Text and TextMeshPro components holding text, color, font size and alignment (no drawing).
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// Only stores text settings; unlike TextMeshPro, changing them builds no text mesh.
    /// </summary>
    public enum TextAlignmentOptions { TopLeft, Midline }

    public abstract class TMP_Text : MonoBehaviour
    {
        [field: SerializeField] public string text { get; set; } = "";
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public float fontSize { get; set; } = 36f;
        [field: SerializeField] public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder
        {
            get => GetComponent<MeshRenderer>().sortingOrder;
            set => GetComponent<MeshRenderer>().sortingOrder = value;
        }
    }
}
