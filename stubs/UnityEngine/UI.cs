// Stand-in for the Unity engine API (uGUI, EventSystems and UnityEvents), so the game's scripts
// build and run without Unity. Plain holders of the values the game sets; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
}

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        // A root or canvas rect fills the screen; others take their anchors' share of the parent.
        public Rect rect
        {
            get
            {
                RectTransform p = parent as RectTransform;
                Vector2 parentSize = p == null || gameObject.GetComponent<Canvas>() != null
                    ? new Vector2(Screen.width, Screen.height) : p.rect.size;
                // A root canvas is screen-sized here whatever the CanvasScaler says; in Unity its
                // rect is the screen size divided by the canvas scale factor.
                if (p == null && gameObject.GetComponent<Canvas>() != null) return new Rect(-parentSize * 0.5f, parentSize);
                Vector2 size = Vector2.Scale(parentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-Vector2.Scale(size, pivot), size);
            }
        }
    }

    public static class RectTransformUtility
    {
        // Overlay canvases only (the camera is null there): the canvas fills the screen, its centre
        // at the screen's centre, and each child's pivot sits at its anchors plus anchoredPosition.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - ScreenPivot(rect);
            return true;
        }

        private static Vector2 ScreenPivot(RectTransform r)
        {
            RectTransform p = r.parent as RectTransform;
            if (p == null || r.GetComponent<Canvas>() != null) return new Vector2(Screen.width, Screen.height) * 0.5f;
            Rect pr = p.rect;
            Vector2 anchor = new Vector2(Mathf.Lerp(r.anchorMin.x, r.anchorMax.x, r.pivot.x), Mathf.Lerp(r.anchorMin.y, r.anchorMax.y, r.pivot.y));
            return ScreenPivot(p) + pr.min + Vector2.Scale(pr.size, anchor) + r.anchoredPosition;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public sealed class Font : Object { }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public bool supportRichText { get; set; } = true;
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;
        // One line of fontSize per text line, as a layout would measure it.
        public float preferredHeight => (string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length) * fontSize * lineSpacing * 1.15f;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
    }

    // Outline is a Shadow drawn on four sides, as in Unity, so GetComponent<Shadow> can find either.
    public class Shadow : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
    }

    public class Outline : Shadow { }

    public class Button : MonoBehaviour
    {
        public sealed class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}
