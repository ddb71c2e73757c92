// Stand-in for TextMeshPro, written for this project: a UI text that holds its values.
using UnityEngine.UI;

namespace TMPro;

public class TextMeshProUGUI : Graphic
{
    public string text { get; set; } = "";
    public float fontSize { get; set; } = 36f;
    public float fontSizeMin { get; set; } = 18f;
    public float fontSizeMax { get; set; } = 72f;
    public bool enableAutoSizing { get; set; }
}
