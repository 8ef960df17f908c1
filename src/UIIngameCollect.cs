/*
 * Animates a gameplay item flying into the collect marker. Collect reparents the item under this
 * object and works out its start and end points in local space. CoCollect then eases the item's
 * position and scale over about a quarter second, plays the item's collected effect and restarts
 * the highlight particles.
 */
using UnityEngine;
using System.Collections;

public class UIIngameCollect : MonoBehaviour {
    static UIIngameCollect instance;
    public static UIIngameCollect find { get {
        // Caches the first UIIngameCollect found in the scene; the search runs again on each
        // access while none has been found.
        instance = instance != null ? instance : GameObject.FindObjectOfType<UIIngameCollect>();
        return instance;
    } }
    public ParticleSystem ps_highlight;
    public GameObject marker_collect_target;

    public void Collect(GameplayItem item) {
        item.transform.SetParent(this.transform);
        var from_pos = item.transform.localPosition;
        var to_pos = marker_collect_target.transform.position;
        // The item is moved to the marker's world position only so that point can be read back in
        // local space; CoCollect puts it back at from_pos on its first step.
        item.transform.position = to_pos;
        to_pos = item.transform.localPosition;

        var from_scale = item.transform.localScale;
        var to_scale = from_scale / 3f;
        StartCoroutine(CoCollect(item,
            from_pos,
            to_pos,
            from_scale,
            to_scale
        ));
    }

    IEnumerator CoCollect(GameplayItem item, Vector3 from_pos, Vector3 to_pos, Vector3 from_scale, Vector3 to_scale) {
        item.transform.localPosition = from_pos;
        item.transform.localScale = from_scale;
        // i grows by deltaTime/0.25, so the loop lasts about 0.25 s; Pow(i, 0.25) eases out, e.g.
        // at i = 0.5 the item is already about 0.84 of the way.
        for (float i = 0f; i < 1f; i += Time.deltaTime / 0.25f) {
            item.transform.localPosition = Vector3.Lerp(from_pos, to_pos, Mathf.Pow(i, 0.25f));
            item.transform.localScale = Vector3.Lerp(from_scale, to_scale, Mathf.Pow(i, 0.25f));
            yield return true;
        }
        item.transform.localPosition = to_pos;
        item.transform.localScale = to_scale;
        item.PlayCollected();

        ps_highlight.Clear(); ps_highlight.Play();

        yield return true;
    }
}
