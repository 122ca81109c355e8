/*
 * A mesh effect for a UI Image that draws the sprite into one half or one quarter of the rect and
 * mirrors it to fill the rest. ModifyMesh takes the Image's triangle stream and branches on the
 * Image type. Simple and Sliced meshes are squeezed into the left and/or bottom part, flipped
 * there when m_IsReverse is set, and then copied mirrored about the rect's center. Tiled meshes
 * keep their geometry and instead flip the UVs of every other tile, while Filled meshes pass
 * through unchanged. The serialized m_Type picks the axis, Quarter applies both, and setting it
 * through MirrorType rebuilds the mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class UIMirror : BaseMeshEffect
{
    // 防止精度丢失
    private const float _EPSILON = 0.001f;

    /// <summary>
    /// Horizontal mirrors across the vertical center line and Vertical across the horizontal one;
    /// Quarter does both and yields four copies.
    /// </summary>
    public enum Type
    {
        Horizontal,
        Vertical,
        Quarter,
    }
    [SerializeField] private Type m_Type;
    /// <summary>
    /// Flips the drawn part before mirroring, or, in tiled mode, flips every UV first.
    /// </summary>
    [SerializeField] private bool m_IsReverse;

    public Type MirrorType
    {
        get
        {
            return m_Type;
        }
        // Assigning the current value does nothing; a new value marks the vertices dirty so that
        // ModifyMesh runs again.
        set
        {
            if (m_Type == value)
            {
                return;
            }
            m_Type = value;
            graphic.SetVerticesDirty();
        }
    }

    /// <summary>
    /// Does nothing while the component is inactive. The stream holds three vertices per triangle,
    /// and the mesh is rebuilt from the modified list, so vertices appended by mirroring become
    /// extra triangles.
    /// </summary>
    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        var vertices = new List<UIVertex>();
        vh.GetUIVertexStream(vertices);
        switch ((graphic as Image).type)
        {
            case Image.Type.Simple:
                DrawSimple(vertices);
                break;

            case Image.Type.Sliced:
                DrawSliced(vertices);
                break;

            case Image.Type.Tiled:
                DrawTiled(vertices);
                break;

            case Image.Type.Filled:
                break;
        }
        vh.Clear();
        vh.AddUIVertexTriangleStream(vertices);
    }

    /// <summary>
    /// Sizes the rect to the sprite's native size in UI units, doubled along each mirrored axis: a
    /// 100 by 40 pixel sprite at 1 pixel per unit becomes 200 by 40 for Horizontal and 200 by 80
    /// for Quarter. Without a sprite, nothing changes.
    /// </summary>
    public void SetNativeSize()
    {
        var sprite = (graphic as Image).sprite;
        if (sprite != null)
        {
            float width = sprite.rect.width / (graphic as Image).pixelsPerUnit;
            float height = sprite.rect.height / (graphic as Image).pixelsPerUnit;
            var rectTransform = GetComponent<RectTransform>();
            // Collapsing the anchors to one point makes sizeDelta equal the rect's actual size.
            rectTransform.anchorMax = rectTransform.anchorMin;
            switch (m_Type)
            {
                case Type.Horizontal:
                    rectTransform.sizeDelta = new Vector2(width * 2f, height);
                    break;

                case Type.Vertical:
                    rectTransform.sizeDelta = new Vector2(width, height * 2f);
                    break;

                case Type.Quarter:
                    rectTransform.sizeDelta = new Vector2(width * 2f, height * 2f);
                    break;
            }
            graphic.SetVerticesDirty();
        }
    }

    /// <summary>
    /// The squeeze comes first because ReverseVertices expects the mesh to be in the left or bottom
    /// half already, and the mirror copies whatever that half then holds.
    /// </summary>
    private void DrawSimple(List<UIVertex> vertices)
    {
        var rect = graphic.GetPixelAdjustedRect();
        ZoomSimple(rect, vertices);
        if (m_IsReverse)
        {
            ReverseVertices(rect, vertices);
        }
        switch (m_Type)
        {
            case Type.Horizontal:
                MirrorHorizontal(rect, vertices);
                break;

            case Type.Vertical:
                MirrorVertical(rect, vertices);
                break;

            case Type.Quarter:
                MirrorHorizontal(rect, vertices);
                MirrorVertical(rect, vertices);
                break;
        }
    }

    /// <summary>
    /// Pulls each coordinate halfway toward the rect's min edge, x' = (x + rect.x) / 2. With rect.x
    /// = -50 and width 100, x = 50 goes to 0 and x = -50 stays, so the mesh covers -50 to 0.
    /// </summary>
    private void ZoomSimple(Rect rect, List<UIVertex> vertices)
    {
        int count = vertices.Count;
        for (int i = 0; i < count; i++)
        {
            var vertex = vertices[i];
            var position = vertex.position;
            switch (m_Type)
            {
                case Type.Horizontal:
                    position.x = (position.x + rect.x) * 0.5f;
                    break;

                case Type.Vertical:
                    position.y = (position.y + rect.y) * 0.5f;
                    break;

                case Type.Quarter:
                    position.x = (position.x + rect.x) * 0.5f;
                    position.y = (position.y + rect.y) * 0.5f;
                    break;
            }
            vertex.position = position;
            vertices[i] = vertex;
        }
    }

    /// <summary>
    /// The same steps as DrawSimple, with one more that removes the triangles collapsed by the
    /// border-aware squeeze.
    /// </summary>
    private void DrawSliced(List<UIVertex> vertices)
    {
        var rect = graphic.GetPixelAdjustedRect();
        ZoomSliced(rect, vertices);
        RemoveIllegalVertices(vertices);
        if (m_IsReverse)
        {
            ReverseVertices(rect, vertices);
        }
        switch (m_Type)
        {
            case Type.Horizontal:
                MirrorHorizontal(rect, vertices);
                break;

            case Type.Vertical:
                MirrorVertical(rect, vertices);
                break;

            case Type.Quarter:
                MirrorHorizontal(rect, vertices);
                MirrorVertical(rect, vertices);
                break;
        }
    }

    private void ZoomSliced(Rect rect, List<UIVertex> vertices)
    {
        // Sprite.border is (left, bottom, right, top) in pixels, and dividing by pixelsPerUnit
        // puts it in rect units. Index i pairs left with right against the width, and bottom with
        // top against the height.
        var border = (graphic as Image).sprite.border;
        border /= (graphic as Image).pixelsPerUnit;

        for (int i = 0; i <= 1; i++)
        {
            float borderWidth = border[i] + border[i + 2];
            // When the rect is smaller than both borders together, both shrink in proportion:
            // width 30 with borders of 20 and 20 gives scale 0.75 and borders of 15 each. A zero
            // total is skipped, so there is no division by zero.
            if (rect.size[i] < borderWidth && borderWidth != 0)
            {
                float scale = rect.size[i] / borderWidth;
                border[i] *= scale;
                border[i + 2] *= scale;
            }
        }

        float halfWidth = rect.width * 0.5f;
        float halfHeight = rect.height * 0.5f;
        int count = vertices.Count;
        for (int i = 0; i < count; i++)
        {
            var vertex = vertices[i];
            var position = vertex.position;
            switch (m_Type)
            {
                case Type.Horizontal:
                    // If the left border alone is wider than half the rect, vertices at or right
                    // of the center are clamped to it, so the border is cut at the seam.
                    // Otherwise, with xMin 0, width 100 and a left border of 20, x = 20 stays, x =
                    // 80 goes to 40 and x = 100 goes to 50.
                    if (halfWidth < border.x && position.x >= rect.center.x)
                    {
                        position.x = rect.center.x;
                    }
                    // Otherwise only what lies past the left border, measured from the rect's left
                    // edge, is halved, so the border keeps its width.
                    else if (position.x - rect.xMin >= border.x + _EPSILON)
                    {
                        position.x = (position.x + rect.x) * 0.5f;
                    }
                    break;

                case Type.Vertical:
                    if (halfHeight < border.y && position.y >= rect.center.y)
                    {
                        position.y = rect.center.y;
                    }
                    else if (position.y - rect.yMin >= border.y + _EPSILON)
                    {
                        position.y = (position.y + rect.y) * 0.5f;
                    }
                    break;

                // Quarter applies the horizontal and the vertical rules to the same vertex, one
                // after the other.
                case Type.Quarter:
                    if (halfWidth < border.x && position.x >= rect.center.x)
                    {
                        position.x = rect.center.x;
                    }
                    else if (position.x - rect.xMin >= border.x + _EPSILON)
                    {
                        position.x = (position.x + rect.x) * 0.5f;
                    }

                    if (halfHeight < border.y && position.y >= rect.center.y)
                    {
                        position.y = rect.center.y;
                    }
                    else if (position.y - rect.yMin >= border.y + _EPSILON)
                    {
                        position.y = (position.y + rect.y) * 0.5f;
                    }
                    break;
            }
            vertex.position = position;
            vertices[i] = vertex;
        }
    }

    /// <summary>
    /// Drops each triangle with two equal corner positions by copying the last live triangle into
    /// its slot and shrinking total. Index does not advance then, so the moved triangle is checked
    /// as well. The surviving triangles change order, and the list is trimmed once at the end. The
    /// count must be divisible by three, as the triangle stream is.
    /// </summary>
    private void RemoveIllegalVertices(List<UIVertex> vertices)
    {
        int origin = vertices.Count;
        int total = vertices.Count;
        int index = 0;
        while (index < total)
        {
            var v1 = vertices[index];
            var v2 = vertices[index + 1];
            var v3 = vertices[index + 2];
            if (v1.position == v2.position || v2.position == v3.position || v3.position == v1.position)
            {
                vertices[index] = vertices[total - 3];
                vertices[index + 1] = vertices[total - 2];
                vertices[index + 2] = vertices[total - 1];
                total -= 3;
            }
            else
            {
                index += 3;
            }
        }
        if (total < origin)
        {
            vertices.RemoveRange(total, origin - total);
        }
    }

    /// <summary>
    /// Tiled meshes keep their positions, and mirroring happens in UV space. A tile's size in rect
    /// units is the sprite's pixel size over pixelsPerUnit, and innerUV holds the left, bottom,
    /// right and top UVs a tile samples.
    /// </summary>
    private void DrawTiled(List<UIVertex> vertices)
    {
        var sprite = (graphic as Image).sprite;
        var rect = graphic.GetPixelAdjustedRect();
        var innerUV = Sprites.DataUtility.GetInnerUV(sprite);
        float width = sprite.rect.width / (graphic as Image).pixelsPerUnit;
        float height = sprite.rect.height / (graphic as Image).pixelsPerUnit;
        int total = vertices.Count / 3;
        // With m_IsReverse, every UV is flipped first, so the flip below restores odd tiles and
        // leaves even tiles reversed.
        if (m_IsReverse)
        {
            ReverseUV(rect, vertices);
        }
        for (int i = 0; i < total; i++)
        {
            var v1 = vertices[i * 3];
            var v2 = vertices[i * 3 + 1];
            var v3 = vertices[i * 3 + 2];
            float centerX, centerY;
            GetCenter(v1.position, v2.position, v3.position, out centerX, out centerY);
            switch (m_Type)
            {
                // Example: with a tile width of 40 from xMin 0, a triangle centered at x = 50
                // falls in tile 1, which is odd. Its u values are reflected within the inner
                // range, so with inner u from 0 to 1, u = 0.25 becomes 0.75.
                case Type.Horizontal:
                    // x-center和width保证了必须完整显示在x轴上第几个图片
                    if (Mathf.FloorToInt((centerX - rect.xMin) / width) % 2 == 1)
                    {
                        v1.uv0.x = innerUV.z - v1.uv0.x + innerUV.x;
                        v2.uv0.x = innerUV.z - v2.uv0.x + innerUV.x;
                        v3.uv0.x = innerUV.z - v3.uv0.x + innerUV.x;
                    }
                    break;

                case Type.Vertical:
                    // y-center和height保证了必须完整显示在y轴上第几个图片
                    if (Mathf.FloorToInt((centerY - rect.yMin) / height) % 2 == 1)
                    {
                        v1.uv0.y = innerUV.w - v1.uv0.y + innerUV.y;
                        v2.uv0.y = innerUV.w - v2.uv0.y + innerUV.y;
                        v3.uv0.y = innerUV.w - v3.uv0.y + innerUV.y;
                    }
                    break;

                // Column and row are tested independently, so a tile may be flipped on one axis,
                // on both or on neither.
                case Type.Quarter:
                    if (Mathf.FloorToInt((centerX - rect.xMin) / width) % 2 == 1)
                    {
                        v1.uv0.x = innerUV.z - v1.uv0.x + innerUV.x;
                        v2.uv0.x = innerUV.z - v2.uv0.x + innerUV.x;
                        v3.uv0.x = innerUV.z - v3.uv0.x + innerUV.x;
                    }
                    if (Mathf.FloorToInt((centerY - rect.yMin) / height) % 2 == 1)
                    {
                        v1.uv0.y = innerUV.w - v1.uv0.y + innerUV.y;
                        v2.uv0.y = innerUV.w - v2.uv0.y + innerUV.y;
                        v3.uv0.y = innerUV.w - v3.uv0.y + innerUV.y;
                    }
                    break;
            }
            vertices[i * 3] = v1;
            vertices[i * 3 + 1] = v2;
            vertices[i * 3 + 2] = v3;
        }
    }

    /// <summary>
    /// Takes the center of the triangle's bounding box, not its centroid. Both triangles of an
    /// axis-aligned tile quad share that box, so they get the quad's middle and are classified
    /// alike.
    /// </summary>
    private void GetCenter(Vector3 p1, Vector3 p2, Vector3 p3, out float centerX, out float centerY)
    {
        float xMin = Mathf.Min(Mathf.Min(p1.x, p2.x), p3.x);
        float xMax = Mathf.Max(Mathf.Max(p1.x, p2.x), p3.x);
        centerX = (xMin + xMax) / 2f;
        float yMin = Mathf.Min(Mathf.Min(p1.y, p2.y), p3.y);
        float yMax = Mathf.Max(Mathf.Max(p1.y, p2.y), p3.y);
        centerY = (yMin + yMax) / 2f;
    }

    /// <summary>
    /// Reflects UVs within the inner range, u' = right - u + left, so the inner left and right
    /// edges swap: with a range of 0.1 to 0.9, u = 0.1 becomes 0.9.
    /// </summary>
    private void ReverseUV(Rect rect, List<UIVertex> vertices)
    {
        int count = vertices.Count;
        var innerUV = Sprites.DataUtility.GetInnerUV((graphic as Image).sprite);
        for (int i = 0; i < count; i++)
        {
            var vertex = vertices[i];
            switch (m_Type)
            {
                case Type.Horizontal:
                    vertex.uv0.x = innerUV.z - vertex.uv0.x + innerUV.x;
                    break;

                case Type.Vertical:
                    vertex.uv0.y = innerUV.w - vertex.uv0.y + innerUV.y;
                    break;

                case Type.Quarter:
                    vertex.uv0.x = innerUV.z - vertex.uv0.x + innerUV.x;
                    vertex.uv0.y = innerUV.w - vertex.uv0.y + innerUV.y;
                    break;
            }
            vertices[i] = vertex;
        }
    }

    /// <summary>
    /// Flips the squeezed mesh within its half along each mirrored axis; Quarter flips on both.
    /// </summary>
    private void ReverseVertices(Rect rect, List<UIVertex> vertices)
    {
        switch (m_Type)
        {
            case Type.Horizontal:
                ReverseHorizontal(rect, vertices);
                break;

            case Type.Vertical:
                ReverseVertical(rect, vertices);
                break;

            case Type.Quarter:
                ReverseHorizontal(rect, vertices);
                ReverseVertical(rect, vertices);
                break;
        }
    }

    /// <summary>
    /// x' = 2 * center - x - width / 2 reflects within the left half: with center 0 and width 100,
    /// x = -50 goes to 0 and x = 0 goes to -50.
    /// </summary>
    private void ReverseHorizontal(Rect rect, List<UIVertex> vertices)
    {
        int count = vertices.Count;
        for (int i = 0; i < count; i++)
        {
            var vertex = vertices[i];
            var position = vertex.position;
            position.x = rect.center.x * 2f - position.x - rect.width * 0.5f;
            vertex.position = position;
            vertices[i] = vertex;
        }
    }

    private void ReverseVertical(Rect rect, List<UIVertex> vertices)
    {
        int count = vertices.Count;
        for (int i = 0; i < count; i++)
        {
            var vertex = vertices[i];
            var position = vertex.position;
            // Same flip as ReverseHorizontal, applied to y within the bottom half.
            position.y = rect.center.y * 2f - position.y - rect.height * 0.5f;
            vertex.position = position;
            vertices[i] = vertex;
        }
    }

    /// <summary>
    /// Appends a copy of each existing vertex reflected about the center line, x' = 2 * center - x.
    /// Count is read first, so the copies are not copied again.
    /// </summary>
    private void MirrorHorizontal(Rect rect, List<UIVertex> vertices)
    {
        int count = vertices.Count;
        for (int i = 0; i < count; i++)
        {
            var vertex = vertices[i];
            var position = vertex.position;
            position.x = rect.center.x * 2f - position.x;
            vertex.position = position;
            vertices.Add(vertex);
        }
    }

    /// <summary>
    /// In Quarter mode this runs after MirrorHorizontal, so it reflects both halves, and the list
    /// ends at four times its original size.
    /// </summary>
    private void MirrorVertical(Rect rect, List<UIVertex> vertices)
    {
        int count = vertices.Count;
        for (int i = 0; i < count; i++)
        {
            var vertex = vertices[i];
            var position = vertex.position;
            position.y = rect.center.y * 2f - position.y;
            vertex.position = position;
            vertices.Add(vertex);
        }
    }
}
