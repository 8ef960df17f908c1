/*
 * A platform segment of a stage, whose ground mesh bounds define where it lies along z. Queries
 * test positions against those bounds and raycast down onto the ground for landing, start and end
 * points. Restart returns the transform to its first recorded local position and hides the mesh.
 * ShowToStage and HideFromStage animate it up from, or down to, 40 units below that position, and
 * each cancels the other's coroutine. Enabling the platform shows one random item group, and the
 * component also runs in edit mode.
 */
using System;
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class GameplayPlatform : MonoBehaviour
{
    public bool is_start_platform;
    public float offset_length;
    public float offset_height;
    public float offset_width;
    public MeshRenderer mesh_ground;
    [HideInInspector]
    public Transform[] item_groups = new Transform[0];
    [HideInInspector]
    public GameplayStage stage;
    [Range(0, 1)]
    public float platform_complete_ratio;
    /// <summary>
    /// Both animations read this field, and it stays Vector3.zero until ResetBasePosition first
    /// runs.
    /// </summary>
    private Vector3 base_position;
    private bool have_base_position = false;
    void Start()
    {
    }
    public void Restart()
    {
        this.ResetBasePosition();
        this.HideDefault();
    }
    /// <summary>
    /// The first call records the current local position. Later calls only restore it, undoing any
    /// moves made since.
    /// </summary>
    public void ResetBasePosition()
    {
        if (!this.have_base_position)
        {
            this.base_position = this.transform.localPosition;
        }
        this.transform.localPosition = this.base_position;
        this.have_base_position = true;
    }
    [EditorFunc("EditSyncParentStage")]
    public string syncParentStage;
    /// <summary>
    /// Asks the nearest GameplayStage above this object to resynchronise its platforms.
    /// </summary>
    public void EditSyncParentStage()
    {
        var parentStage = this.GetComponentInParent<GameplayStage>();
        if (parentStage != null)
        {
            parentStage.SyncStage();
        }
    }
    /// <summary>
    /// All groups are switched off before one is chosen. The integer Random.Range excludes its
    /// upper bound, so the index runs from 0 to Length - 1, and every re-enable rolls a new choice.
    /// </summary>
    void OnEnable()
    {
        if (this.item_groups == null || this.item_groups.Length == 0)
        {
            return;
        }
        foreach (var g in this.item_groups)
        {
            g.gameObject.SetActive(false);
        }
        this.item_groups[UnityEngine.Random.Range(0, item_groups.Length)].gameObject.SetActive(true);
    }
    public bool hide_by_default { get; private set; }
    public bool hiding { get; private set; }

    void Update()
    {
    }

    public void HideDefault()
    {
        this.hide_by_default = true;
        this.hiding = true;
        this.mesh_ground.enabled = false;
    }

    public void ShowInstantly()
    {
        this.hide_by_default = false;
        this.hiding = false;
        this.mesh_ground.enabled = true;
    }

    public void ShowToStage()
    {
        this.mesh_ground.enabled = true;
        this.hide_by_default = false;
        this.hiding = false;
        this.StopAllCoroutines();
        this.StartCoroutine(CoShowToStage());
    }

    /// <summary>
    /// Over 1.2 s the platform rises from 40 units below its base. For example, at t = 0.6 the rate
    /// is 0.5, so it is 20 below. Time advances by frame delta, so the last frame stays short of 1,
    /// and the final assignment snaps it exactly to the base.
    /// </summary>
    IEnumerator CoShowToStage()
    {
        float reveal_duration = 1.2f;
        Vector3 from_pos = this.base_position + (Vector3.down * 40f);
        Vector3 to_pos = this.base_position;
        this.MaterialToFade();
        for (float t = 0f; t < reveal_duration; t += Time.deltaTime)
        {
            float rate = t / reveal_duration;
            this.transform.localPosition = Vector3.Lerp(from_pos, to_pos, rate);
            this.mesh_ground.enabled = true;
            yield return true;
        }
        this.transform.localPosition = to_pos;
        this.MaterialToOpaque();
        yield return true;
    }

    public void HideFromStage()
    {
        this.hiding = true;
        this.StopAllCoroutines();
        this.StartCoroutine(CoHideFromStage());
    }

    /// <summary>
    /// Sinks the platform 40 units over 2 s and then disables the mesh. hiding was already set by
    /// HideFromStage, while hide_by_default is left unchanged.
    /// </summary>
    IEnumerator CoHideFromStage()
    {
        float reveal_duration = 2f;
        Vector3 from_pos = this.base_position;
        Vector3 to_pos = this.base_position + (Vector3.down * 40f);
        this.MaterialToFade();
        for (float t = 0f; t < reveal_duration; t += Time.deltaTime)
        {
            float rate = t / reveal_duration;
            this.transform.localPosition = Vector3.Lerp(from_pos, to_pos, rate);
            this.mesh_ground.enabled = true;
            this.mesh_ground.enabled = true;
            yield return true;
        }
        this.transform.localPosition = to_pos;
        this.mesh_ground.enabled = false;
        yield return true;
    }

    void OnDrawGizmos()
    {
    }

    void MaterialToOpaque()
    {
    }

    void MaterialToFade()
    {
    }

    public Bounds GetBounds()
    {
        return this.mesh_ground.bounds;
    }

    public Vector3 GetBoundSize()
    {
        return this.mesh_ground.bounds.size;
    }

    /// <summary>
    /// Returns the z extent as (min, max). For example, center 50 and length 20 give (40, 60).
    /// </summary>
    public Vector2 GetLengthBound()
    {
        Bounds bounds = this.mesh_ground.bounds;
        float center_z = bounds.center.z;
        float length = bounds.size.z;
        return new Vector2(center_z - length / 2f, center_z + length / 2f);
    }

    /// <summary>
    /// Only z is tested, and the ends are excluded.
    /// </summary>
    public bool IsInBound(Vector3 pos)
    {
        Bounds bounds = this.GetBounds();
        return pos.z > bounds.min.z && pos.z < bounds.max.z;
    }

    /// <summary>
    /// The ray starts 10 units above the top of the bounds and is long enough to reach their
    /// bottom. It hits any collider, not only this mesh. When clamped, z stays 3 units inside each
    /// end, so a z of 120 on a 0 to 100 platform becomes 97. On failure, landing_point is left
    /// unchanged.
    /// </summary>
    public bool GetLandingPoint(Vector3 pos, ref Vector3 landing_point, bool clamped = false)
    {
        Bounds bounds = this.GetBounds();
        pos.y = bounds.max.y + 10f;
        if (clamped)
        {
            pos.x = bounds.center.x;
            pos.z = Mathf.Clamp(pos.z, bounds.min.z + 3f, bounds.max.z - 3f);
        }
        if (!this.IsInBound(pos))
        {
            return false;
        }
        RaycastHit hit;
        if (Physics.Raycast(pos, Vector3.down, out hit, bounds.size.y + 10f))
        {
            landing_point = hit.point;
            return true;
        }
        return false;
    }

    /// <summary>
    /// For example, with min z 0, length 100 and ratio 0.7, positions from z 70 onward count as
    /// completed. ignore_complete_ratio requires z 100.
    /// </summary>
    public bool IsCompleted(Vector3 pos, bool ignore_complete_ratio = false)
    {
        Bounds bounds = this.GetBounds();
        float min_z = bounds.min.z;
        return pos.z >= min_z + this.GetBoundSize().z * (ignore_complete_ratio ? 1 : this.platform_complete_ratio);
    }

    /// <summary>
    /// Puts this platform's origin on the other platform's ground end point, centred at x = 0.
    /// </summary>
    public void ContinueFromPlatform(GameplayPlatform from_platform)
    {
        Vector3 pos = from_platform.GetEndPosition();
        pos.x = 0f;
        this.transform.position = pos;
    }


    /// <summary>
    /// Casts down from the top of the bounds, 0.1 inside the min-z end at centre x, and returns the
    /// first hit on the ground mesh's own object. It returns Vector3.zero when there is no mesh or
    /// no such hit.
    /// </summary>
    public Vector3 GetStartPosition()
    {
        if (this.mesh_ground == null)
        {
            return Vector3.zero;
        }
        Bounds bounds = this.GetBounds();
        Vector3 start = bounds.min;
        start.x = bounds.center.x;
        start.y = bounds.max.y;
        start.z += 0.1f;
        RaycastHit[] hits = Physics.RaycastAll(start, Vector3.down, bounds.size.y);
        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit hit = hits[i];
            if (hit.collider.gameObject == this.mesh_ground.gameObject)
            {
                return hit.point;
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Mirrors GetStartPosition at the max-z end, 0.1 inside it.
    /// </summary>
    public Vector3 GetEndPosition()
    {
        if (this.mesh_ground == null)
        {
            return Vector3.zero;
        }
        Bounds bounds = this.GetBounds();
        Vector3 end = bounds.max;
        end.x = bounds.center.x;
        end.z -= 0.1f;
        RaycastHit[] hits = Physics.RaycastAll(end, Vector3.down, bounds.size.y);
        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit hit = hits[i];
            if (hit.collider.gameObject == this.mesh_ground.gameObject)
            {
                return hit.point;
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// InverseLerp clamps to the range 0 to 1, so a threshold above 1 can never pass. With 0.8, the
    /// last fifth of the platform passes.
    /// </summary>
    public bool PassTreshold(Vector3 pos, float treshold)
    {
        Bounds bounds = this.GetBounds();
        return Mathf.InverseLerp(bounds.min.z, bounds.max.z, pos.z) >= treshold;
    }

    /// <summary>
    /// Both ends are inclusive, and the value is compared directly with world z.
    /// </summary>
    public bool ContainDistance(float distance)
    {
        var b = this.GetBounds();
        return b.min.z <= distance && distance <= b.max.z;
    }
}
