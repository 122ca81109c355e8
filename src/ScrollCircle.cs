/*
 * Turns a scroll rect into a circular joystick whose content is a knob clamped to a circle of half
 * the rect's width, with ForceVector as the knob's unit direction. A press moves the knob toward
 * the press point, and a drag lets the base scroll logic move it before clamping. Release
 * recenters the knob, zeroes the force and invokes the optional callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollCircle : ScrollRect, IPointerDownHandler, IPointerUpHandler
{
    public ScrollCirclePointerCallBack onPointerUp;
    public ScrollCirclePointerCallBack onPointerDown;

    Vector2 m_ForceVector;
    public Vector2 ForceVector
    {
        get
        {
            return m_ForceVector;
        }
        private set { }
    }

    protected float m_Radius;

    protected override void Start()
    {
        // The radius is read only here, so resizing the rect later keeps the old radius.
        m_Radius = (transform as RectTransform).sizeDelta.x * 0.5f;
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        var contentPosition = this.content.anchoredPosition;
        // With radius 50, (60, 80) of length 100 becomes (30, 40), giving a force of (0.6, 0.8).
        if (contentPosition.magnitude > m_Radius)
        {
            contentPosition = contentPosition.normalized * m_Radius;
        }
        SetContentAnchoredPosition(contentPosition);
        m_ForceVector = contentPosition.normalized;
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        // Recentering after the base call overrides wherever the base drag left the content.
        SetContentAnchoredPosition(Vector2.zero);
        m_ForceVector = Vector2.zero;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        SetContentAnchoredPosition(Vector2.zero);
        m_ForceVector = Vector2.zero;
        FireEvent(onPointerUp, eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Vector2 localPoint = Vector2.zero;

        // Puts the press in the viewport's local space so it can be added to the content offset.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(viewport.transform as RectTransform, eventData.position, eventData.pressEventCamera, out localPoint);

        var contentPosition = this.content.anchoredPosition + localPoint;
        if (contentPosition.magnitude > m_Radius)
        {
            contentPosition = contentPosition.normalized * m_Radius;
        }
        SetContentAnchoredPosition(contentPosition);
        m_ForceVector = contentPosition.normalized;
        FireEvent(onPointerDown, eventData);
    }

    private void FireEvent(ScrollCirclePointerCallBack func, PointerEventData eventData)
    {
        // Callbacks left unassigned are skipped.
        if (func != null)
        {
            func(eventData);
        }
    }

    public delegate void ScrollCirclePointerCallBack(PointerEventData data);
}
