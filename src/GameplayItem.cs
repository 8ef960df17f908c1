/*
 * Collectible placed on a platform. On enable it restores its collider, restarts its idle
 * animation and derives a forward direction from the platform surface below it. When the player's
 * state object enters its trigger, that state decides what happens; Collect then disables the
 * collider and reports the item to the in-game collect UI. Restart returns the item to the local
 * pose recorded the first time it ran, and helper methods can snap the item onto a platform's
 * ground mesh.
 */
using UnityEngine;
using UnityEngine.Events;

[ExecuteInEditMode]
public class GameplayItem : MonoBehaviour
{
    /// <summary>
    /// Cached index of the "Platform" layer, where -1 means not yet looked up; NameToLayer also
    /// returns -1 for an unknown layer, in which case the lookup is repeated.
    /// </summary>
    private static int LAYER_PLATFORM = -1;
    private static void InitLayerIds()
    {
        if (LAYER_PLATFORM >= 0)
            return;

        LAYER_PLATFORM = LayerMask.NameToLayer("Platform");
    }

    public Animator anim;
    private bool anim_only;

    [Header("Item features")]
    public bool feature_boost;

    public int feature_token_value;

    public Vector3 forward_dir { get; private set; }

    [Header("Editor settings")]
    public float distance_from_ground = 1f;

    public int feature_score_value = 1;

    public bool collected { get; private set; }

    private Vector3 original_position;
    private Vector3 original_scale;
    private bool cached_original_position = false;

    private void Start()
    {
    }

    public void Restart()
    {
        // The pose is captured only on the first call, so that call should come before the item is
        // moved; later calls restore that pose.
        if (!this.cached_original_position)
        {
            this.original_position = this.transform.localPosition;
            this.original_scale = this.transform.localScale;
            this.cached_original_position = true;
        }
        this.transform.localPosition = this.original_position;
        this.transform.localScale = this.original_scale;
        this.transform.localEulerAngles = Vector3.zero;
        collected = false;
    }

    private void Update()
    {
    }

    // move item to nearest platform
    private void SyncWithHostStage()
    {
        // Searches this object and its parents for a GameplayStage.
        var host_stage = this.GetComponentInParent<GameplayStage>();
        if (host_stage == null)
            return;

        var nearby_platform = host_stage.GetNearestPlatform(this.transform.position);
        if (nearby_platform != null)
            this.SyncWithPlatform(nearby_platform);
    }

    // move item if host platform has mesh, otherwise nothing to do
    private void SyncWithHostPlatform()
    {
        var host_platform = this.GetComponentInParent<GameplayPlatform>();
        if (host_platform == null || host_platform.mesh_ground == null)
            return;

        this.SyncWithPlatform(host_platform);
    }

    // worldpos sync & raycast hit y
    private void SyncWithPlatform(GameplayPlatform platform)
    {
        Vector3 item_pos = this.transform.position;
        var bounds = platform.GetBounds();
        item_pos.x = platform.transform.position.x;
        // Moves x to the platform's x and keeps z inside the platform's z range.
        item_pos.z = Mathf.Clamp(item_pos.z, bounds.min.z, bounds.max.z);
        this.transform.position = item_pos;
        // The ray is cast from the top of the bounds down through their full height.
        item_pos.y = bounds.max.y;

        var hits = Physics.RaycastAll(item_pos, Vector3.down, bounds.size.y);
        foreach (var hit in hits)
        {
            // Only hits on the platform's ground mesh count; if several match, the last one in the
            // array sets the position.
            if (hit.collider.gameObject != platform.mesh_ground.gameObject)
                continue;

            // Example: a hit at y 2 with distance_from_ground 1 puts the item at y 3.
            this.transform.position = hit.point + Vector3.up * this.distance_from_ground;
        }
    }

    private void OnEnable()
    {
        // The layer id must be known before CalculateParameters compares against it.
        InitLayerIds();

        if (this.anim_only)
            return;

        // Re-enables the collider that Collect turned off, so a reused item can be picked up
        // again.
        GetComponent<Collider>().enabled = true;

        anim.Play("Idle", 0, 0f);

        this.CalculateParameters();
    }

    private void CalculateParameters()
    {
        if (this.anim_only)
            return;

        // Looks only 3 units down; if nothing on the platform layer is hit, forward_dir keeps its
        // previous value.
        RaycastHit[] hits = Physics.RaycastAll(this.transform.position, Vector3.down, 3f);
        if (hits.Length == 0)
            return;

        foreach (var h in hits)
        {
            if (h.collider.gameObject.layer != LAYER_PLATFORM)
                continue;

            // Tilts the platform's surface normal by 100 degrees about the x axis, giving a
            // direction running roughly along the surface; the last platform hit wins.
            var dir = Quaternion.AngleAxis(-100, Vector3.left) * h.normal;

            this.forward_dir = dir.normalized;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the player's state object reacts, and all other colliders are ignored.
        if (other.gameObject.GetComponent<GameplayMCState>() == null)
            return; 

        other.gameObject.GetComponent<GameplayMCState>().CollidedWithItem(this);
    }

    public void Collect()
    {
        this.collected = true;
        // Turning the collider off prevents a second trigger for the same item.
        this.GetComponent<Collider>().enabled = false;
        UIIngameCollect.find.Collect(this);
    }

    public void PlayCollected()
    {
        anim.Play("Collected", 0, 0f);
    }

    public void RemoveObject()
    {
        this.gameObject.SetActive(false);
    }
}
