/*
 * Setting amount clamps it to 0..1 and writes it to rect_fill's anchorMax.x, keeping anchorMax.y;
 * for example, 1.4 stores 1.
 */
using UnityEngine;

public class SyncFillRect : MonoBehaviour
{
    public RectTransform rect_fill;

    [SerializeField, Range(0f, 1f)]
    private float fill_amount = 1f;

    public float amount
    {
        get { return fill_amount; }
        set
        {
            fill_amount = Mathf.Clamp01(value);
            rect_fill.anchorMax = new Vector2(fill_amount, rect_fill.anchorMax.y);
        }
    }
}
