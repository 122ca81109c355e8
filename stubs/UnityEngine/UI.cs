// Stand-in for Unity's UI package (UnityEngine.UI, UnityEngine.EventSystems): plain components
// that keep their state and build their meshes as triangle streams.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public Camera pressEventCamera { get; set; }
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }

        protected virtual void OnEnable() { }

        protected virtual void OnDisable() { }

        protected virtual void Start() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds the mesh as a triangle stream, three vertices a triangle.
    /// </summary>
    public class VertexHelper
    {
        readonly List<UIVertex> m_Stream = new List<UIVertex>();

        public int currentVertCount { get { return m_Stream.Count; } }

        public void Clear() { m_Stream.Clear(); }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            stream.AddRange(m_Stream);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts) { m_Stream.AddRange(verts); }

        /// <summary>
        /// Two triangles (0, 1, 2) and (2, 3, 0) of a quad given bottom-left, top-left, top-right,
        /// bottom-right.
        /// </summary>
        internal void AddQuad(Vector2 min, Vector2 max, Vector2 uvMin, Vector2 uvMax)
        {
            var quad = new UIVertex[4];
            quad[0] = Vertex(min.x, min.y, uvMin.x, uvMin.y);
            quad[1] = Vertex(min.x, max.y, uvMin.x, uvMax.y);
            quad[2] = Vertex(max.x, max.y, uvMax.x, uvMax.y);
            quad[3] = Vertex(max.x, min.y, uvMax.x, uvMin.y);
            foreach (var i in new[] { 0, 1, 2, 2, 3, 0 }) m_Stream.Add(quad[i]);
        }

        static UIVertex Vertex(float x, float y, float u, float v)
        {
            var vertex = new UIVertex();
            vertex.position = new Vector3(x, y);
            vertex.color = new Color32(255, 255, 255, 255);
            vertex.uv0 = new Vector4(u, v, 0, 0);
            return vertex;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        internal readonly List<UIVertex> m_Mesh = new List<UIVertex>();

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        protected bool useLegacyMeshGeneration { get; set; }

        /// <summary>
        /// Returns the rect unchanged; Unity's Graphic snaps it to pixels when the canvas is pixel
        /// perfect.
        /// </summary>
        public Rect GetPixelAdjustedRect() { return rectTransform.rect; }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            vh.Clear();
            vh.AddQuad(new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMax), Vector2.zero, new Vector2(1, 1));
        }

        /// <summary>
        /// Rebuilds the mesh: OnPopulateMesh, then every enabled mesh effect on the object.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
            // Rebuilds at once and leaves the triangles in m_Mesh; Unity's SetVerticesDirty only
            // registers the graphic, and the mesh is rebuilt later in the canvas update.
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (var effect in gameObject.GetComponents<BaseMeshEffect>())
            {
                if (effect.enabled) effect.ModifyMesh(vh);
            }
            vh.GetUIVertexStream(m_Mesh);
        }

        protected override void OnEnable() { SetVerticesDirty(); }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public Graphic graphic { get { return GetComponent<Graphic>(); } }

        public abstract void ModifyMesh(VertexHelper vh);

        protected override void OnEnable() { Refresh(); }

        protected override void OnDisable() { Refresh(); }

        void Refresh()
        {
            if (graphic != null) graphic.SetVerticesDirty();
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled,
        }

        public Type type;
        public Sprite sprite;

        public float pixelsPerUnit { get { return sprite == null ? 1f : sprite.pixelsPerUnit / 100f; } }

        /// <summary>
        /// Simple and Filled: one quad. Sliced: a 3x3 grid split at the borders. Tiled: the rect
        /// covered by sprite-sized tiles, the last ones cut with their UVs.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Filled draws the full rect as one quad here; Unity's Image cuts it by its fill
            // amount and fill method.
            if (sprite == null || type == Type.Simple || type == Type.Filled)
            {
                base.OnPopulateMesh(vh);
                return;
            }
            vh.Clear();
            var r = GetPixelAdjustedRect();
            var inner = global::Sprites.DataUtility.GetInnerUV(sprite);
            var border = sprite.border / pixelsPerUnit;
            if (type == Type.Sliced)
            {
                float[] xs = { r.xMin, r.xMin + border.x, r.xMax - border.z, r.xMax };
                float[] ys = { r.yMin, r.yMin + border.y, r.yMax - border.w, r.yMax };
                float[] us = { 0, inner.x, inner.z, 1 };
                float[] vs = { 0, inner.y, inner.w, 1 };
                for (int x = 0; x < 3; x++)
                {
                    for (int y = 0; y < 3; y++)
                    {
                        vh.AddQuad(new Vector2(xs[x], ys[y]), new Vector2(xs[x + 1], ys[y + 1]), new Vector2(us[x], vs[y]), new Vector2(us[x + 1], vs[y + 1]));
                    }
                }
                return;
            }
            float width = sprite.rect.width / pixelsPerUnit;
            float height = sprite.rect.height / pixelsPerUnit;
            for (float y = r.yMin; y < r.yMax; y += height)
            {
                for (float x = r.xMin; x < r.xMax; x += width)
                {
                    float x2 = Mathf.Min(x + width, r.xMax);
                    float y2 = Mathf.Min(y + height, r.yMax);
                    var uvMax = new Vector2(inner.x + (inner.z - inner.x) * (x2 - x) / width, inner.y + (inner.w - inner.y) * (y2 - y) / height);
                    vh.AddQuad(new Vector2(x, y), new Vector2(x2, y2), new Vector2(inner.x, inner.y), uvMax);
                }
            }
        }
    }

    public class Text : MaskableGraphic
    {
        /// <summary>
        /// Only holds the string, so the mesh is the inherited plain quad; Unity's Text builds a
        /// quad for each glyph.
        /// </summary>
        public string text { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool interactable = true;

        protected Selectable() { }

        public virtual bool IsInteractable() { return interactable; }

        /// <summary>
        /// Empty here; Unity's Selectable takes selection and updates its transition state on a
        /// left-button press.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }

        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable
    {
        protected Button() { }

        /// <summary>
        /// Empty here; Unity's Button invokes onClick when it is active and interactable.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }

    public class Slider : Selectable
    {
        float m_Value;

        /// <summary>
        /// Clamps to a fixed 0 to 1 and raises no event; Unity clamps to minValue and maxValue, can
        /// round to whole numbers and invokes onValueChanged.
        /// </summary>
        public float value { get { return m_Value; } set { m_Value = value < 0f ? 0f : value > 1f ? 1f : value; } }
    }

    /// <summary>
    /// Dragging moves the content by the pointer's delta.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            // Adds the raw pointer delta; Unity works from the pointer's local position against
            // the drag start and applies the movement type's limits.
            SetContentAnchoredPosition(content.anchoredPosition + eventData.delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }

        protected virtual void SetContentAnchoredPosition(Vector2 position) { content.anchoredPosition = position; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public float preferredWidth { get; protected set; }

        public float preferredHeight { get; protected set; }

        protected List<RectTransform> rectChildren
        {
            get
            {
                var children = new List<RectTransform>();
                foreach (Transform child in transform)
                {
                    if (child is RectTransform rect && child.gameObject.activeInHierarchy) children.Add(rect);
                }
                return children;
            }
        }

        public abstract void CalculateLayoutInputHorizontal();

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
    }

    /// <summary>
    /// Stacks the active child rects from the top down, aligned to the left edge.
    /// </summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            float width = 0;
            foreach (var child in rectChildren) width = Mathf.Max(width, child.rect.width);
            preferredWidth = width;
        }

        public override void CalculateLayoutInputVertical()
        {
            var children = rectChildren;
            float height = 0;
            foreach (var child in children) height += child.rect.height;
            preferredHeight = height + spacing * Mathf.Max(0, children.Count - 1);
        }

        public override void SetLayoutHorizontal()
        {
            var left = ((RectTransform)transform).rect.xMin;
            foreach (var child in rectChildren)
            {
                child.anchoredPosition = new Vector2(left + child.rect.width * child.pivot.x, child.anchoredPosition.y);
            }
        }

        public override void SetLayoutVertical()
        {
            var top = ((RectTransform)transform).rect.yMax;
            foreach (var child in rectChildren)
            {
                var height = child.rect.height;
                child.anchoredPosition = new Vector2(child.anchoredPosition.x, top - height * (1f - child.pivot.y));
                top -= height + spacing;
            }
        }
    }
}
