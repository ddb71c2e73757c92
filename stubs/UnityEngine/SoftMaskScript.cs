// Stand-in for the UI Extensions soft mask, written for this project: it holds its values.
namespace UnityEngine.UI.Extensions;

public class SoftMaskScript : MonoBehaviour
{
    public RectTransform MaskArea;
    public float GrayscaleAmount;
}
