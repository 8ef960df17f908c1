/*
 * Alternative track generator that keeps two platforms alive. On each physics step, once the
 * player passes the start of next_platform, it clones base_platform, attaches the clone after
 * next_platform, shifts current and next forward, destroys the oldest platform and raises
 * hook_level_advanced.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameplayLevelControl : MonoBehaviour
{
    private Queue<GameplayPlatform> platform_queue = new Queue<GameplayPlatform>();

    public System.Action hook_level_advanced;

    public GameplayMCState state;

    public GameplayPlatform base_platform;

    public GameplayPlatform current_platform { get; private set; }
    public GameplayPlatform next_platform { get; private set; }

    private void Start()
    {
        // init
        this.current_platform = this.next_platform = base_platform;
        this.platform_queue.Enqueue(this.next_platform);
    }

    private void CheckGenNextPlatform()
    {
        // Waits until the player's body is past the start of next_platform's bounds.
        if (this.state.mc_body.position.z <= this.next_platform.GetBounds().min.z)
           return;

        var new_platform = Instantiate(this.base_platform, this.base_platform.transform.parent);
        new_platform.gameObject.name = this.base_platform.gameObject.name;
       
        new_platform.ContinueFromPlatform(this.next_platform);
        
        this.current_platform = this.next_platform;
        this.next_platform = new_platform;

        // The next clone is copied from this platform rather than from the original one.
        this.base_platform = this.current_platform;

        this.platform_queue.Enqueue(new_platform);
        // At most two platforms stay alive; the oldest is destroyed when a third is queued.
        if (this.platform_queue.Count > 2)
            Destroy(this.platform_queue.Dequeue().gameObject);

        // for non-first advancement
        if (Time.timeSinceLevelLoad < 2)
            return;

        if (this.hook_level_advanced != null)
            this.hook_level_advanced();
    }

    private void FixedUpdate()
    {
        CheckGenNextPlatform(); 
    }
}
