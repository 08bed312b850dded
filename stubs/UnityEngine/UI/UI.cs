// Stand-in for UnityEngine.UI (Unity's UI package), written for the .NET build: graphics, texts and layout groups keep their values;
// Button invokes onClick on submit; Selectable navigates explicitly or to the nearest interactable Selectable in a direction.
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        /// <summary>
        /// The setter only stores the color, while Unity's Graphic also marks its vertices dirty
        /// for a redraw.
        /// </summary>
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] TextAnchor m_Alignment;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow;
        [SerializeField] float m_LineSpacing = 1f;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set => m_HorizontalOverflow = value; }
        public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }
    }

    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    /// <summary>
    /// Only move events are handled, while Unity's Selectable also takes pointer and
    /// select/deselect events to run its transitions.
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler
    {
        // Navigation is kept field by field so that Instantiate points explicit targets into the clone.
        [SerializeField] Navigation.Mode m_NavigationMode = Navigation.Mode.Automatic;
        [SerializeField] Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;
        [SerializeField] bool m_Interactable = true;
        public Navigation navigation
        {
            get => new Navigation { mode = m_NavigationMode, selectOnUp = m_SelectOnUp, selectOnDown = m_SelectOnDown, selectOnLeft = m_SelectOnLeft, selectOnRight = m_SelectOnRight };
            set { m_NavigationMode = value.mode; m_SelectOnUp = value.selectOnUp; m_SelectOnDown = value.selectOnDown; m_SelectOnLeft = value.selectOnLeft; m_SelectOnRight = value.selectOnRight; }
        }
        /// <summary>
        /// Switching this off keeps the object selected. Unity's setter deselects it when it is the
        /// EventSystem's current selection.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        // Interactable unless switched off here or by a CanvasGroup above (up to one that ignores its parents).
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group && group.enabled)
                {
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) break;
                }
            }
            return true;
        }

        public virtual Selectable FindSelectableOnLeft() => Find(Navigation.Mode.Horizontal, m_SelectOnLeft, Vector3.left);
        public virtual Selectable FindSelectableOnRight() => Find(Navigation.Mode.Horizontal, m_SelectOnRight, Vector3.right);
        public virtual Selectable FindSelectableOnUp() => Find(Navigation.Mode.Vertical, m_SelectOnUp, Vector3.up);
        public virtual Selectable FindSelectableOnDown() => Find(Navigation.Mode.Vertical, m_SelectOnDown, Vector3.down);

        Selectable Find(Navigation.Mode axis, Selectable explicitTarget, Vector3 localDir)
        {
            if (m_NavigationMode == Navigation.Mode.Explicit) return explicitTarget;
            return (m_NavigationMode & axis) != 0 ? FindSelectable(transform.rotation * localDir) : null;
        }

        // The active interactable Selectable that lies most nearly in the direction, weighing closeness (dot / squared distance).
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 from = transform.TransformPoint(EdgePoint(transform as RectTransform, Quaternion.Inverse(transform.rotation) * dir));
            Selectable best = null;
            float bestScore = 0f;
            foreach (var s in FindObjectsOfType<Selectable>())
            {
                if (s == this || !s.isActiveAndEnabled || !s.IsInteractable() || s.m_NavigationMode == Navigation.Mode.None) continue;
                var rt = s.transform as RectTransform;
                Vector3 to = s.transform.TransformPoint(rt != null ? (Vector3)rt.rect.center : Vector3.zero) - from;
                float dot = Vector3.Dot(dir, to);
                if (dot <= 0f) continue;
                float score = dot / to.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = s; }
            }
            return best;
        }

        static Vector3 EdgePoint(RectTransform rt, Vector3 dir)
        {
            if (rt == null) return Vector3.zero;
            float m = Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            Vector2 d = m > 0f ? new Vector2(dir.x / m, dir.y / m) : Vector2.zero;
            var r = rt.rect;
            return r.center + Vector2.Scale(r.size, d * 0.5f);
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next && next.IsActive()) eventData.selectedObject = next.gameObject;
        }
    }

    public class Button : Selectable, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            // Only submit invokes onClick here. Unity's Button also invokes it on a pointer click
            // and plays a pressed transition.
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    /// <summary>
    /// Empty here, so nothing scrolls, unlike Unity's ScrollRect, which moves its content.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float m_Spacing;
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    /// <summary>
    /// This stores spacing but arranges nothing, unlike Unity's HorizontalLayoutGroup, which lays
    /// its children out in a row.
    /// </summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
