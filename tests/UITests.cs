/*
 * Builds UI components in code and checks the meshes and transforms they produce: UIMirror on
 * Simple, Sliced and Tiled Images, ScrollCircle's clamping of its knob, Empty4Raycast's empty mesh
 * and ButtonEx's press response. Mirror sets UIMirror's private serialized fields by reflection
 * while the GameObject is inactive and only then activates it. Mesh reads the graphic's vertex
 * list, three vertices per triangle. The original vertices come first and each mirrored copy
 * follows as a block of the same size, so vertex i and vertex i plus the block size are the same
 * corner reflected.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UITests
{
    /// <summary>
    /// An Image of the given size and sprite with a UIMirror on it, its serialized fields set.
    /// </summary>
    static UIMirror Mirror(Image.Type type, UIMirror.Type mirror, Vector2 size, Sprite sprite, bool reverse = false)
    {
        var go = new GameObject("Image", typeof(RectTransform));
        ((RectTransform)go.transform).sizeDelta = size;
        // Kept inactive until both fields are set, so they are in place before the components are
        // enabled.
        go.SetActive(false);
        var image = go.AddComponent<Image>();
        image.type = type;
        image.sprite = sprite;
        var effect = go.AddComponent<UIMirror>();
        // m_Type and m_IsReverse are private, so reflection is the only way in from here.
        typeof(UIMirror).GetField("m_Type", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(effect, mirror);
        typeof(UIMirror).GetField("m_IsReverse", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(effect, reverse);
        go.SetActive(true);
        return effect;
    }

    static List<UIVertex> Mesh(UIMirror mirror) { return mirror.graphic.m_Mesh; }

    static Sprite Sprite(float width, float height, Vector4 border = default(Vector4))
    {
        // A sprite border is (left, bottom, right, top), so Vector4(60, 10, 20, 10) means a left
        // border of 60 and a right border of 20.
        return new Sprite { rect = new Rect(0, 0, width, height), border = border };
    }

    [Fact]
    public void UIMirrorReflectsASimpleImageAboutItsCentre()
    {
        using (new TestHost())
        {
            // A simple quad is 6 vertices, and a horizontal mirror adds a reflected copy for 12.
            // With a centred 100 by 50 rect, the original spans x from -50 to 0 and its copy the
            // negated x from 0 to 50.
            var horizontal = Mesh(Mirror(Image.Type.Simple, UIMirror.Type.Horizontal, new Vector2(100, 50), null));
            Assert.Equal(12, horizontal.Count);
            for (int i = 0; i < 6; i++)
            {
                Assert.InRange(horizontal[i].position.x, -50f, 0f);
                Assert.Equal(-horizontal[i].position.x, horizontal[i + 6].position.x);
                Assert.Equal(horizontal[i].position.y, horizontal[i + 6].position.y);
            }

            var vertical = Mesh(Mirror(Image.Type.Simple, UIMirror.Type.Vertical, new Vector2(100, 50), null));
            Assert.Equal(12, vertical.Count);
            // Vertex 7 is vertex 1 of the mirrored block, with y negated.
            Assert.Equal(-vertical[1].position.y, vertical[7].position.y);

            // Quarter makes four blocks of 6 for 24: the block at 6 reflects x and the block at 12
            // reflects y.
            var quarter = Mirror(Image.Type.Simple, UIMirror.Type.Quarter, new Vector2(100, 50), null);
            Assert.Equal(24, Mesh(quarter).Count);
            Assert.Equal(-Mesh(quarter)[2].position.x, Mesh(quarter)[8].position.x);
            Assert.Equal(-Mesh(quarter)[2].position.y, Mesh(quarter)[14].position.y);

            // Setting MirrorType rebuilds the mesh at once, back to 12 vertices.
            quarter.MirrorType = UIMirror.Type.Horizontal;
            Assert.Equal(12, Mesh(quarter).Count);
        }
    }

    [Fact]
    public void UIMirrorReverseFlipsTheOriginalHalf()
    {
        using (new TestHost())
        {
            var plain = Mesh(Mirror(Image.Type.Simple, UIMirror.Type.Horizontal, new Vector2(100, 50), null));
            var reversed = Mesh(Mirror(Image.Type.Simple, UIMirror.Type.Horizontal, new Vector2(100, 50), null, true));
            Assert.Equal(-50f, plain[0].position.x);
            // Reverse moves the first vertex from -50 to 0 but keeps its uv, so the original half
            // draws the texture flipped.
            Assert.Equal(0f, reversed[0].position.x);
            Assert.Equal(plain[0].uv0.x, reversed[0].uv0.x);
        }
    }

    [Fact]
    public void UIMirrorDropsTheTrianglesASlicedImageCollapses()
    {
        using (new TestHost())
        {
            // The left border of 60 alone is wider than the 50-unit original half, so some slices
            // come out with no width. Only 36 vertices remain, and no remaining triangle has two
            // equal corners.
            var sprite = Sprite(100, 100, new Vector4(60, 10, 20, 10));
            var mesh = Mesh(Mirror(Image.Type.Sliced, UIMirror.Type.Horizontal, new Vector2(100, 50), sprite));
            Assert.Equal(36, mesh.Count);
            for (int i = 0; i < mesh.Count; i += 3)
            {
                Assert.False(mesh[i].position == mesh[i + 1].position || mesh[i + 1].position == mesh[i + 2].position || mesh[i].position == mesh[i + 2].position);
            }
        }
    }

    [Fact]
    public void UIMirrorEndsTheOriginalHalfOfASlicedImageAtTheCentreWithItsBorder()
    {
        using (new TestHost())
        {
            // A 60 by 40 sprite with borders of 20 on the sides and 10 top and bottom.
            var sprite = Sprite(60, 40, new Vector4(20, 10, 20, 10));
            foreach (var type in new[] { UIMirror.Type.Horizontal, UIMirror.Type.Vertical, UIMirror.Type.Quarter })
            {
                foreach (var pivot in new[] { new Vector2(0.5f, 0.5f), Vector2.zero })
                {
                    // A zero pivot uses a 100-wide rect so xMin is not at the centre. The original
                    // part must stay between the rect's minimum and its centre, reach the centre,
                    // and place the border edge 20 in from xMin or 10 up from yMin.
                    var mirror = Mirror(Image.Type.Sliced, type, new Vector2(pivot.x == 0 ? 100 : 60, 40), sprite);
                    ((RectTransform)mirror.transform).pivot = pivot;
                    mirror.graphic.SetVerticesDirty();
                    var rect = mirror.graphic.GetPixelAdjustedRect();
                    // The original vertices are the first half, or the first quarter for Quarter.
                    var original = Mesh(mirror).GetRange(0, Mesh(mirror).Count / (type == UIMirror.Type.Quarter ? 4 : 2));
                    if (type != UIMirror.Type.Vertical)
                    {
                        Assert.All(original, v => Assert.InRange(v.position.x, rect.xMin, rect.center.x));
                        Assert.Contains(original, v => v.position.x == rect.xMin + 20);
                        Assert.Contains(original, v => v.position.x == rect.center.x);
                    }
                    if (type != UIMirror.Type.Horizontal)
                    {
                        Assert.All(original, v => Assert.InRange(v.position.y, rect.yMin, rect.center.y));
                        Assert.Contains(original, v => v.position.y == rect.yMin + 10);
                        Assert.Contains(original, v => v.position.y == rect.center.y);
                    }
                }
            }
        }
    }

    [Fact]
    public void UIMirrorFlipsTheUVsOfOddTiles()
    {
        using (new TestHost())
        {
            // A 100-wide rect with 50-wide tiles gives one tile per half, 12 vertices. The
            // mirrored tile's first vertex at index 6 starts at u 1 where the original starts at
            // 0, while index 8 stays at 0.
            var mesh = Mesh(Mirror(Image.Type.Tiled, UIMirror.Type.Horizontal, new Vector2(100, 50), Sprite(50, 50)));
            Assert.Equal(12, mesh.Count);
            Assert.Equal(0f, mesh[0].uv0.x);
            Assert.Equal(1f, mesh[6].uv0.x);
            Assert.Equal(0f, mesh[8].uv0.x);
        }
    }

    [Fact]
    public void UIMirrorSetNativeSizeDoublesTheMirroredAxes()
    {
        using (new TestHost())
        {
            // Native size takes the 100 by 50 sprite and doubles the mirrored axes: 200 by 50 for
            // Horizontal and 200 by 100 for Quarter. It also collapses anchorMax onto anchorMin,
            // which is why anchorMax is spread to (1, 1) first.
            var mirror = Mirror(Image.Type.Simple, UIMirror.Type.Horizontal, new Vector2(10, 10), Sprite(100, 50));
            var rect = (RectTransform)mirror.transform;
            rect.anchorMax = new Vector2(1, 1);
            mirror.SetNativeSize();
            Assert.Equal(new Vector2(200, 50), rect.sizeDelta);
            Assert.Equal(rect.anchorMin, rect.anchorMax);
            mirror.MirrorType = UIMirror.Type.Quarter;
            mirror.SetNativeSize();
            Assert.Equal(new Vector2(200, 100), rect.sizeDelta);
        }
    }

    [Fact]
    public void ScrollCircleKeepsTheKnobInsideItsRadius()
    {
        using (var host = new TestHost())
        {
            // A 200 by 200 pad gives the knob a radius of 100, as the clamp of (-300, 0) to (-100,
            // 0) below shows.
            var pad = new GameObject("Pad", typeof(RectTransform));
            ((RectTransform)pad.transform).sizeDelta = new Vector2(200, 200);
            var knob = new GameObject("Knob", typeof(RectTransform));
            knob.transform.SetParent(pad.transform);
            var circle = pad.AddComponent<ScrollCircle>();
            circle.content = (RectTransform)knob.transform;
            circle.viewport = (RectTransform)pad.transform;
            var events = new List<string>();
            circle.onPointerDown = data => events.Add("down");
            circle.onPointerUp = data => events.Add("up");
            host.Tick();

            circle.OnPointerDown(new PointerEventData { position = new Vector2(30, 40) });
            Assert.Equal(new Vector2(30, 40), circle.content.anchoredPosition);
            // ForceVector is the direction only: (30, 40) has length 50 and normalizes to (0.6,
            // 0.8), though the knob sits at half the radius.
            Assert.Equal(new Vector2(0.6f, 0.8f), circle.ForceVector);

            circle.OnBeginDrag(new PointerEventData());
            // The drag delta moves the knob from (30, 40) to (300, 400), length 500, which is
            // clamped along the same direction to the radius: (60, 80).
            circle.OnDrag(new PointerEventData { delta = new Vector2(270, 360) });
            Assert.Equal(new Vector2(60, 80), circle.content.anchoredPosition);
            Assert.Equal(new Vector2(0.6f, 0.8f), circle.ForceVector);

            circle.OnEndDrag(new PointerEventData());
            Assert.Equal(Vector2.zero, circle.content.anchoredPosition);
            circle.OnPointerDown(new PointerEventData { position = new Vector2(-300, 0) });
            Assert.Equal(new Vector2(-100, 0), circle.content.anchoredPosition);
            circle.OnPointerUp(new PointerEventData());
            Assert.Equal(Vector2.zero, circle.content.anchoredPosition);
            Assert.Equal(Vector2.zero, circle.ForceVector);
            // OnEndDrag re-centres the knob without raising onPointerUp, so only the two presses
            // and the one release are recorded.
            Assert.Equal(new[] { "down", "down", "up" }, events);
        }
    }

    [Fact]
    public void Empty4RaycastDrawsNothing()
    {
        using (new TestHost())
        {
            var empty = new GameObject("Hit", typeof(RectTransform)).AddComponent<Empty4Raycast>();
            ((RectTransform)empty.transform).sizeDelta = new Vector2(100, 100);
            empty.SetVerticesDirty();
            // Even with a 100 by 100 rect, the graphic produces no vertices.
            Assert.Empty(empty.m_Mesh);
        }
    }

    [Fact]
    public void ButtonExPushesDownAndCallsPointerListenersOnlyWhileActiveAndInteractable()
    {
        using (new TestHost())
        {
            var button = new GameObject("Button", typeof(RectTransform)).AddComponent<ButtonEx>();
            var events = new List<string>();
            button.onDown.AddListener(data => events.Add("down"));
            button.onUp.AddListener(data => events.Add("up"));
            button.transform.localScale = new Vector3(2, 2, 2);
            button.OnPointerDown(new PointerEventData());
            // A press scales by 0.85, from 2 to 1.7, and the release restores the scale; with
            // pushDownAnim off, the scale stays put.
            Assert.Equal(new Vector3(1.7f, 1.7f, 1.7f), button.transform.localScale);
            button.OnPointerUp(new PointerEventData());
            Assert.Equal(new Vector3(2, 2, 2), button.transform.localScale);
            button.pushDownAnim = false;
            button.OnPointerDown(new PointerEventData());
            Assert.Equal(new Vector3(2, 2, 2), button.transform.localScale);
            button.pushDownAnim = true;
            button.interactable = false;
            button.OnPointerDown(new PointerEventData());
            button.interactable = true;
            button.enabled = false;
            button.OnPointerUp(new PointerEventData());
            // The press while not interactable and the release while disabled add no events, so
            // only the first press, its release and the press with the animation off are recorded.
            Assert.Equal(new[] { "down", "up", "down" }, events);
        }
    }
}
