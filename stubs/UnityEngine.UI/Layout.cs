// Stand-in for the engine UI library's layout: layout elements, the row, column and size-fitting controllers, the
// canvas scaler and rect mask. Sizes are worked out when a rebuild is forced; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    // Sizes a layout asks for; -1 leaves the value to the other elements of the object.
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        /// <summary>
        /// These setters only store the value; Unity's layout element marks the layout for rebuild
        /// when one changes.
        /// </summary>
        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
        public virtual int layoutPriority { get; set; } = 1;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis)
        {
            return GetLayoutProperty(rect, e => axis == 0 ? e.minWidth : e.minHeight);
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return Mathf.Max(GetMinSize(rect, axis), GetLayoutProperty(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight));
        }

        public static float GetFlexibleSize(RectTransform rect, int axis)
        {
            return GetLayoutProperty(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight);
        }

        // The value of the element with the highest priority that sets one (>= 0), the largest among equals; else 0.
        public static float GetLayoutProperty(RectTransform rect, System.Func<ILayoutElement, float> property)
        {
            float result = 0f;
            int priority = int.MinValue;
            if (rect == null)
                return result;
            foreach (Component c in rect.GetComponents<Component>())
            {
                if (!(c is ILayoutElement e) || (c is Behaviour b && !b.isActiveAndEnabled))
                    continue;
                float v = property(e);
                if (v < 0f || e.layoutPriority < priority)
                    continue;
                result = e.layoutPriority > priority ? v : Mathf.Max(result, v);
                priority = e.layoutPriority;
            }
            return result;
        }
    }

    public static class LayoutRebuilder
    {
        // Works out the sizes under layoutRoot: inputs bottom up, then placements top down, width before height.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
                return;
            Calculate(layoutRoot, 0);
            Place(layoutRoot, 0);
            Calculate(layoutRoot, 1);
            Place(layoutRoot, 1);
        }

        // No canvas update runs in the stand-in, so a marked layout waits for a forced rebuild.
        public static void MarkLayoutForRebuild(RectTransform rect) { }

        private static IEnumerable<T> Active<T>(Transform t)
        {
            foreach (Component c in t.GetComponents<Component>())
            {
                if (c is T x && (!(c is Behaviour b) || b.isActiveAndEnabled))
                    yield return x;
            }
        }

        /// <summary>
        /// Every active object under the root is visited here; Unity's rebuilder skips an object's
        /// children when that object has no enabled layout element and no layout group.
        /// </summary>
        private static void Calculate(Transform t, int axis)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            for (int i = 0; i < t.childCount; i++)
                Calculate(t.GetChild(i), axis);
            foreach (ILayoutElement e in Active<ILayoutElement>(t))
            {
                if (axis == 0)
                    e.CalculateLayoutInputHorizontal();
                else
                    e.CalculateLayoutInputVertical();
            }
        }

        /// <summary>
        /// Placement here reaches every active descendant; Unity's rebuilder only descends through
        /// objects that have an enabled layout controller.
        /// </summary>
        private static void Place(Transform t, int axis)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            // An object sizes itself before it places its children.
            foreach (ILayoutController c in Active<ILayoutController>(t).OrderBy(c => c is ILayoutSelfController ? 0 : 1))
            {
                if (axis == 0)
                    c.SetLayoutHorizontal();
                else
                    c.SetLayoutVertical();
            }
            for (int i = 0; i < t.childCount; i++)
                Place(t.GetChild(i), axis);
        }
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        protected DrivenRectTransformTracker m_Tracker;
        private Vector2 m_TotalMinSize, m_TotalPreferredSize, m_TotalFlexibleSize;
        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        public RectOffset padding { get { return m_Padding; } set { SetProperty(ref m_Padding, value); } }
        protected RectTransform rectTransform => transform as RectTransform;
        protected List<RectTransform> rectChildren => m_RectChildren;

        // Gathers the active children that take part in the layout.
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (int i = 0; i < rectTransform.childCount; i++)
            {
                RectTransform child = rectTransform.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy)
                    continue;
                // Only the first ignorer on the child is read; Unity keeps a child in the layout
                // when any of its ignorers does not ignore layout.
                ILayoutIgnorer ignorer = child.GetComponent<ILayoutIgnorer>();
                if (ignorer == null || !ignorer.ignoreLayout)
                    m_RectChildren.Add(child);
            }
            m_Tracker.Clear();
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public virtual float minWidth => GetTotalMinSize(0);
        public virtual float preferredWidth => GetTotalPreferredSize(0);
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);
        public virtual float minHeight => GetTotalMinSize(1);
        public virtual float preferredHeight => GetTotalPreferredSize(1);
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);
        public virtual int layoutPriority => 0;

        protected float GetTotalMinSize(int axis) { return m_TotalMinSize[axis]; }
        protected float GetTotalPreferredSize(int axis) { return m_TotalPreferredSize[axis]; }
        protected float GetTotalFlexibleSize(int axis) { return m_TotalFlexibleSize[axis]; }

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMinSize[axis] = totalMin;
            m_TotalPreferredSize[axis] = totalPreferred;
            m_TotalFlexibleSize[axis] = totalFlexible;
        }

        // Where content of the given size starts inside the padding, by the child alignment (0 left/top, 0.5 middle,
        // 1 right/bottom).
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float available = rectTransform.rect.size[axis];
            int anchor = (int)m_ChildAlignment;
            float alignment = axis == 0 ? (anchor % 3) * 0.5f : (anchor / 3) * 0.5f;
            return (axis == 0 ? padding.left : padding.top) + (available - required) * alignment;
        }

        // Places the child at pos from the left (axis 0) or top (axis 1) edge, size long.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
                return;
            float edge = axis == 0 ? 0f : 1f;
            Vector2 anchorMin = rect.anchorMin, anchorMax = rect.anchorMax, sizeDelta = rect.sizeDelta;
            anchorMin[axis] = anchorMax[axis] = edge;
            sizeDelta[axis] = size;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = sizeDelta;
            Vector2 position = rect.anchoredPosition;
            position[axis] = axis == 0 ? pos + size * rect.pivot.x : -pos - size * (1f - rect.pivot.y);
            rect.anchoredPosition = position;
        }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
                return;
            currentValue = newValue;
            SetDirty();
        }

        protected void SetDirty()
        {
            if (rectTransform != null)
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { m_Tracker.Clear(); base.OnDisable(); }
        protected override void OnRectTransformDimensionsChange() { base.OnRectTransformDimensionsChange(); SetDirty(); }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        public float spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { SetProperty(ref m_ChildForceExpandWidth, value); } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { SetProperty(ref m_ChildForceExpandHeight, value); } }

        private void ChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
        {
            if (axis == 0 ? m_ChildControlWidth : m_ChildControlHeight)
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            else
            {
                min = preferred = child.sizeDelta[axis];
                flexible = 0f;
            }
            if (axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight)
                flexible = Mathf.Max(flexible, 1f);
        }

        // Along the main axis the children's sizes add up with the spacing; across it the largest counts.
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            bool along = isVertical == (axis == 1);
            float totalMin = pad, totalPreferred = pad, totalFlexible = 0f;
            foreach (RectTransform child in rectChildren)
            {
                ChildSizes(child, axis, out float min, out float preferred, out float flexible);
                if (along)
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
                else
                {
                    totalMin = Mathf.Max(min + pad, totalMin);
                    totalPreferred = Mathf.Max(preferred + pad, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
            }
            if (along && rectChildren.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }
            SetLayoutInputForAxis(totalMin, Mathf.Max(totalMin, totalPreferred), totalFlexible, axis);
        }

        // Along the main axis each child gets its minimum, then a share of the room up to its preferred size, then a
        // share of what is left by its flexible size; across it each child fills the room its sizes allow.
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            // With child size control off, Unity keeps each child's own size, moves it, and
            // offsets it inside its cell by the alignment. Here the computed size is always
            // written to the child, so a force-expanded child is stretched.
            float size = rectTransform.rect.size[axis];
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            if (isVertical != (axis == 1))
            {
                foreach (RectTransform child in rectChildren)
                {
                    ChildSizes(child, axis, out float min, out float preferred, out float flexible);
                    float childSize = Mathf.Clamp(size - pad, min, flexible > 0f ? size : preferred);
                    SetChildAlongAxis(child, axis, GetStartOffset(axis, childSize), childSize);
                }
                return;
            }
            float pos = axis == 0 ? padding.left : padding.top;
            float totalMin = GetTotalMinSize(axis), totalPreferred = GetTotalPreferredSize(axis), totalFlexible = GetTotalFlexibleSize(axis);
            if (totalFlexible == 0f && totalPreferred < size)
                pos = GetStartOffset(axis, totalPreferred - pad);
            float toPreferred = totalMin != totalPreferred ? Mathf.Clamp01((size - totalMin) / (totalPreferred - totalMin)) : 0f;
            float perFlexible = size > totalPreferred && totalFlexible > 0f ? (size - totalPreferred) / totalFlexible : 0f;
            foreach (RectTransform child in rectChildren)
            {
                ChildSizes(child, axis, out float min, out float preferred, out float flexible);
                float childSize = Mathf.Lerp(min, preferred, toPreferred) + flexible * perFlexible;
                SetChildAlongAxis(child, axis, pos, childSize);
                pos += childSize + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, false); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, true); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
    }

    // Sets its own object's size to the minimum or preferred size of its layout.
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        public FitMode horizontalFit;
        public FitMode verticalFit;

        private void Fit(int axis)
        {
            FitMode mode = axis == 0 ? horizontalFit : verticalFit;
            RectTransform rect = transform as RectTransform;
            if (mode == FitMode.Unconstrained || rect == null)
                return;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rect, axis) : LayoutUtility.GetPreferredSize(rect, axis);
            rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        public virtual void SetLayoutHorizontal() { Fit(0); }
        public virtual void SetLayoutVertical() { Fit(1); }
    }

    // Keeps the scale factor it works out; with no screen to match, the constant pixel size mode uses the set factor.
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum Unit { Centimeters = 0, Millimeters = 1, Inches = 2, Points = 3, Picas = 4 }

        [SerializeField] protected ScaleMode m_UiScaleMode;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] protected float m_FallbackScreenDPI = 96f;
        [SerializeField] protected float m_DefaultSpriteDPI = 96f;
        private Canvas m_Canvas;
        private float appliedReferencePixelsPerUnit;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Canvas = GetComponent<Canvas>();
            Handle();
        }

        protected virtual void Update() { Handle(); }

        /// <summary>
        /// Scale with screen size falls into the constant pixel size branch here and uses the set
        /// factor; Unity works that factor out from the screen size and the reference resolution.
        /// </summary>
        protected virtual void Handle()
        {
            if (m_UiScaleMode == ScaleMode.ConstantPhysicalSize)
                HandleConstantPhysicalSize();
            else
                HandleConstantPixelSize();
        }

        protected virtual void HandleConstantPixelSize()
        {
            SetScaleFactor(m_ScaleFactor);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        /// <summary>
        /// The physical unit is ignored and always treated as points, and the fallback DPI always
        /// stands in for the screen's. Unity reads the screen DPI, uses the fallback only when that
        /// is zero, and converts by the chosen unit.
        /// </summary>
        protected virtual void HandleConstantPhysicalSize()
        {
            SetScaleFactor(m_FallbackScreenDPI / 72f);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit * 72f / m_DefaultSpriteDPI);
        }

        protected void SetScaleFactor(float scaleFactor)
        {
            if (m_Canvas != null)
                m_Canvas.scaleFactor = scaleFactor;
        }

        /// <summary>
        /// The value is only kept in this field; Unity writes it to the canvas's reference pixels
        /// per unit.
        /// </summary>
        protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit)
        {
            appliedReferencePixelsPerUnit = referencePixelsPerUnit;
        }
    }

    /// <summary>
    /// Nothing is clipped; Unity's RectMask2D clips the graphics under it to its rect.
    /// </summary>
    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
    }
}
