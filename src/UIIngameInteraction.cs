/*
 * Turns pointer input on this UI surface into a hold state and horizontal swipe callbacks. Pointer
 * down and up events track active pointer ids for IsHolding. A drag started while enabled_drag is
 * set fires hook_drag_left or hook_drag_right at most once. It fires mid-drag when travel passes
 * drag_treshold_inches, or at drag end past drag_up_treshold_inches, but only within
 * drag_time_treshold seconds of the start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class UIIngameInteraction : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerUpHandler, IPointerDownHandler, IPointerClickHandler, IScrollHandler {
    /// <summary>
    /// A set, so repeated down events from one pointer count once.
    /// </summary>
    HashSet<int> pointer_ids = new HashSet<int>();

    public System.Action hook_drag_left;
    public System.Action hook_drag_right;

    public float reference_screen_width = 1600f;
    public float drag_treshold_inches = 0.4f;
    public float drag_up_treshold_inches = 0.4f;
    public float drag_time_treshold = 0.8f;
    public float debug_dpi = 480f;
    float drag_time_delta;
    bool dragging;
    Vector2 point_drag_start;

    public bool enabled_hold = true;
    public bool enabled_drag = true;

    void Start() {
    }

    void Update() {
        if (drag_time_delta > 0f) {
            drag_time_delta -= Time.deltaTime;
        }
        if (!Input.GetMouseButton(0) && Input.touchCount <= 0) {
            // Drops leftover ids whenever no mouse button or touch is down, so IsHolding reads
            // false even if an up event never arrived.
            pointer_ids.Clear();
        }
    }

    public bool IsHolding { get { return enabled_hold ? pointer_ids.Count > 0 : false; } }

    public void OnPointerUp(PointerEventData e) {
        pointer_ids.Remove(e.pointerId);

        if (pointer_ids.Count <= 0) {
            dragging = false;
        }
    }
    public void OnPointerDown(PointerEventData e) {
        pointer_ids.Add(e.pointerId);
    }
    public void OnPointerClick(PointerEventData e) {
    }
    public void OnBeginDrag(PointerEventData e) {
        if (!enabled_drag) {
            return;
        }
        drag_time_delta = drag_time_treshold;
        point_drag_start = e.position;
        dragging = true;
    }
    public void OnDrag(PointerEventData e) {
        if (!dragging) {
            return;
        }

        if (drag_time_delta < 0f) {
            return;
        }
        // Screen.dpi is 0 when the device cannot report it, so debug_dpi is used instead.
        var dpi = Screen.dpi > 0f ? Screen.dpi : debug_dpi;

        var d = e.position - point_drag_start;
        // Drags that are more vertical than horizontal are ignored.
        if (Mathf.Abs(d.x) < Mathf.Abs(d.y)) {
            return;
        }
        // Pixels become inches, e.g. 240 px at 480 dpi is 0.5 in, past the 0.4 default, so
        // DragRight fires.
        var v = d.x / dpi;

        if (v < -drag_treshold_inches) {
            DragLeft();
        } else if (v > drag_treshold_inches) {
            DragRight();
        } else {
            return;
        }

        // Clearing dragging stops this drag from firing again, here or in OnEndDrag.
        dragging = false;
    }

    public void OnEndDrag(PointerEventData e) {
        if (!dragging) {
            return;
        }
        dragging = false;

        if (drag_time_delta < 0f) {
            return;
        }
        var dpi = Screen.dpi > 0f ? Screen.dpi : debug_dpi;
        var d = e.position - point_drag_start;
        if (Mathf.Abs(d.x) < Mathf.Abs(d.y)) {
            return;
        }
        var v = d.x / dpi;
        if (v < -drag_up_treshold_inches) {
            Invoke(hook_drag_left);
        } else if (v > drag_up_treshold_inches) {
            Invoke(hook_drag_right);
        } else {
            return;
        }
    }

    void DragLeft() {
        Invoke(hook_drag_left);
    }

    void DragRight() {
        Invoke(hook_drag_right);
    }

    public void OnScroll(PointerEventData e) {
    }

    void Invoke(System.Action a) {
        if (a != null) {
            a();
        }
    }
}
