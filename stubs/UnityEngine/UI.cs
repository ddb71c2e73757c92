// Stand-in for the Unity engine's UI, written for this project: components that hold their values.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public abstract class Graphic : MonoBehaviour
{
    public Color color { get; set; } = Color.white;
    public bool raycastTarget { get; set; } = true;
    public RectTransform rectTransform => transform as RectTransform;
}

public class Image : Graphic
{
    public Sprite sprite { get; set; }
    public bool preserveAspect { get; set; }
    public float fillAmount { get; set; } = 1f;
}

public class Text : Graphic
{
    public string text { get; set; } = "";
}

[RequireComponent(typeof(RectTransform))]
public class Selectable : MonoBehaviour
{
    public bool interactable { get; set; } = true;
    public Graphic targetGraphic { get; set; }
    // As the editor does when a button is added, an Image on the same object is the target.
    public Image image { get { return targetGraphic as Image ?? GetComponent<Image>(); } set { targetGraphic = value; } }
}

public class Button : Selectable
{
    [Serializable] public class ButtonClickedEvent : UnityEvent { }
    public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
}

public class Slider : Selectable
{
    float m_Value;
    public float minValue { get; set; }
    public float maxValue { get; set; } = 1f;
    /// <summary>
    /// Setting value only clamps it to the current range. Unity's Slider also fires onValueChanged,
    /// which this stub lacks. Unity also re-clamps the value when minValue or maxValue change,
    /// which these plain setters do not.
    /// </summary>
    public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, minValue, maxValue); } }
}

[RequireComponent(typeof(RectTransform))]
public class ScrollRect : MonoBehaviour
{
    public RectTransform content { get; set; }
    public RectTransform viewport { get; set; }
    public bool horizontal { get; set; } = true;
    public bool vertical { get; set; } = true;
    public float horizontalNormalizedPosition { get; set; }
    public float verticalNormalizedPosition { get; set; }
    protected virtual void OnDestroy() { }
}

[RequireComponent(typeof(RectTransform))]
public class LayoutElement : MonoBehaviour
{
    public bool ignoreLayout { get; set; }
    public float minWidth { get; set; } = -1;
    public float minHeight { get; set; } = -1;
    public float preferredWidth { get; set; } = -1;
    public float preferredHeight { get; set; } = -1;
    public float flexibleWidth { get; set; } = -1;
    public float flexibleHeight { get; set; } = -1;
}

[RequireComponent(typeof(Canvas))]
public class CanvasScaler : MonoBehaviour
{
    public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    public float matchWidthOrHeight { get; set; }
}

[RequireComponent(typeof(Canvas))]
public class GraphicRaycaster : MonoBehaviour { }
