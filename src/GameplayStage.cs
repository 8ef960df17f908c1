/*
 * Builds and runs one stage of the course. In the editor, SyncStage wraps child meshes in
 * GameplayPlatform objects, chains them end to end along z, and records the stage size and its
 * start and end offsets. At play time, Init and Restart reset the platforms, particles, items and
 * background decoration. The owner then calls SyncPlatformAndItemAppearance with the player
 * position to show or hide each of these by z distance. The landing and bounds queries walk the
 * platforms array assuming increasing z, which RemapAllPlatforms sets up, and they return
 * world-space points.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class GameplayStage : MonoBehaviour
{
    public GameplayLightingPreset preset;
    public List<GameObject> decoration_prefabs = new List<GameObject>();
    public Transform background_container;

    /// <summary>
    /// The string field only carries the EditorFunc attribute naming SyncStage; its value is never
    /// read in this class.
    /// </summary>
    [EditorFunc("SyncStage")]
    public string syncStage;
    /// <summary>
    /// Half-width of the z window around the player inside which decoration objects stay active,
    /// used by SyncPlatformAndItemAppearance.
    /// </summary>
    static float BACKGROUND_HIDE_DISTANCE = 2500;

    public PhysicMaterial platform_material;
    public Material platform_render_material;

    static Dictionary<GameObject, GameObject> map_deco_to_combined_mesh = new Dictionary<GameObject, GameObject>();
    static GameObject GetDecoInstance(GameObject base_deco)
    {
        return base_deco;
    }

    /// <summary>
    /// SmoothDamp velocity for the background scroll; it must persist between frames so the damping
    /// stays continuous.
    /// </summary>
    Vector3 speed_scrolling_in;
    bool background_scrolling_in;
    /// <summary>
    /// Smooth time passed to SmoothDamp, so the container reaches zero gradually rather than in
    /// exactly this many seconds.
    /// </summary>
    static float SCROLL_IN_DURATION = 3.6f;

    /// <summary>
    /// Extent of the union of all platform bounds, set by SyncStage; SetupDeco uses size.z to
    /// decide how many decorations to place.
    /// </summary>
    [Readonly]
    public Vector3 size;

    /// <summary>
    /// World-space ends of the stage, so they follow the stage whenever ContinueFromStage moves it.
    /// </summary>
    public Vector3 start_pos { get { return transform.position + local_start_pos; } }
    public Vector3 end_pos { get { return transform.position + local_end_pos; } }

    /// <summary>
    /// Offsets from the stage origin with x forced to 0 by SyncStage; IsInStage and GetLandingPoint
    /// rebuild the world z range from them.
    /// </summary>
    [Readonly]
    public Vector3 local_start_pos;
    [Readonly]
    public Vector3 local_end_pos;

    /// <summary>
    /// Filled by SyncStage in child order; the queries below rely on this order being increasing z.
    /// </summary>
    [Readonly]
    public GameplayPlatform[] platforms;

    [Readonly]
    public GameplayPlatform first_platform;
    [Readonly]
    public GameplayPlatform last_platform;

    List<ParticleSystem> particles = new List<ParticleSystem>();

    List<Transform> deco_objects = new List<Transform>();

    /// <summary>
    /// Filled lazily on the first Restart; coin_items keeps only items without feature_boost and is
    /// the pool PrepareAirItems draws from.
    /// </summary>
    List<GameplayItem> items;
    List<GameplayItem> coin_items;

    /// <summary>
    /// Makes decoration build only once per instance, even across many restarts.
    /// </summary>
    bool deco_setup;

    /// <summary>
    /// Gives every platform a back-reference to its stage.
    /// </summary>
    void Start()
    {
        foreach ( var platform in platforms )
            platform.stage = this;
    }

    /// <summary>
    /// Called once per stage by GameplayStagesControl before any Restart; it also caches the child
    /// particle systems that Restart replays.
    /// </summary>
    public void Init()
    {
        foreach ( var platform in platforms )
            platform.ResetBasePosition();

        GetComponentsInChildren(particles);
    }

    public void Restart()
    {
        // Items are gathered including inactive ones, because Restart itself deactivates them;
        // later restarts reuse the cached list.
        if ( items is null)
        {
            items = new List<GameplayItem> ( GetComponentsInChildren<GameplayItem>( true ) );
            coin_items = items.FindAll( i => !i.feature_boost );
        }
        // Every item is put back directly under the stage root before being reset.
        foreach ( var item in items )
            item.transform.SetParent(transform);
        
        // Stop, Clear and Play make each effect start over from empty; destroyed entries are
        // skipped.
        foreach ( var particle in particles )
        {
            if(particle == null)
            {
                continue;
            }
            particle.Stop();
            particle.Clear();
            particle.Play();
        }

        // Only the first call builds decoration; later calls return at once.
        SetupDeco();
        
        foreach ( var platform in platforms )
            platform.Restart();

        // The first three platforms, or all of them if there are fewer, appear at once; the rest
        // are revealed by SyncPlatformAndItemAppearance as the player approaches.
        for (int i = 0; i < Mathf.Min(3, platforms.Length); i++)
            platforms[i].ShowInstantly();

        // Items start inactive, and the appearance sync activates those within range of the
        // player.
        foreach ( var item in items )
        {
            item.gameObject.SetActive( false );
            item.Restart();
        }

        foreach(var deco_obj in deco_objects)
        {
            deco_obj.gameObject.SetActive(false);
        }
    }

    void HideBackground()
    {
        background_container.localPosition = Vector3.down * 1500;
        showing_background = false;
        background_scrolling_in = false;
    }

    public void ScrollInBackground()
    {
    }

    /// <summary>
    /// Mirrors the container's own active flag, so reading and writing it toggles the whole
    /// background.
    /// </summary>
    public bool showing_background
    {
        get { return background_container.gameObject.activeSelf; }
        set { background_container.gameObject.SetActive( value ); }
    }




    void Update()
    {
        // Eases the container toward its local origin each frame while the scroll flag is set.
        if ( background_scrolling_in )
        {
            background_container.localPosition 
                = Vector3.SmoothDamp( background_container.localPosition, Vector3.zero, ref speed_scrolling_in, SCROLL_IN_DURATION );
        }
    }


    void OnEnable()
    {
        if ( Application.isPlaying == false )
            return;
    }



    /// <summary>
    /// Places one decoration per 1000 units of stage length, each snapped to a landing point. For
    /// example, with size.z of 2500 the remaining length goes 2500, 1500 and 500, giving three
    /// decorations at z offsets 1, 1001 and 2001 from the stage origin.
    /// </summary>
    void SetupDeco()
    {
        if ( deco_setup )
            return;

        deco_setup = true;

        // With no container or no prefabs nothing is built, but deco_setup stays set, so no later
        // attempt is made.
        if ( background_container != null && decoration_prefabs.Count > 0 )
        {
            background_container.ClearAllChildren();

            float deco_z_length = size.z;

            float first_z_offset = 1;
            int deco_count = 0;
            decoration_prefabs.Shuffle();

            while ( deco_z_length > 0 )
            {
                var deco = decoration_prefabs.GetRandom();

                int spacing = 1000;

                Vector3 deco_pos = Vector3.zero;
                // This needs at least one platform, because GetCurrentOrNextLandingPoint reads
                // platforms[0].
                GetCurrentOrNextLandingPoint(transform.position + Vector3.forward * first_z_offset, ref deco_pos);

                GameObject new_deco = Instantiate( GetDecoInstance(deco), background_container );
                // Each decoration is spawned inactive; the appearance sync turns it on within
                // BACKGROUND_HIDE_DISTANCE of the player.
                new_deco.gameObject.SetActive(false);
                new_deco.transform.position = deco_pos;

                deco_objects.Add(new_deco.transform);

                deco_z_length -= spacing;
                first_z_offset += spacing;
                deco_count++;
            }
        }
    }
    /// <summary>
    /// Returns how far the furthest MeshRenderer bound reaches in z past the object's own z. With
    /// no renderers it returns -9999999 minus that z.
    /// </summary>
    float GetDecoLength( GameObject go )
    {
        float max = -9999999;
        var renderers = go.GetComponentsInChildren<MeshRenderer>();
        foreach(MeshRenderer renderer in renderers)
        {
            max = Mathf.Max(max, renderer.bounds.max.z);
        }
        return max - go.transform.position.z;
    }

    /// <summary>
    /// Places this stage after from_stage's end. For example, if from_stage is at z 0 with
    /// local_end_pos.z of 1000 and z_offset is 150, the new position's z is 1330, it sits 320
    /// lower, and x is reset to 0.
    /// </summary>
    public void ContinueFromStage( GameplayStage from_stage, float z_offset = 0 )
    {
        Vector3 next_start_pos = from_stage.transform.position + from_stage.local_end_pos
            + Vector3.forward * z_offset + Vector3.forward * 180 + Vector3.down * 320;
        next_start_pos.x = 0;

        transform.position = next_start_pos;
    }

    /// <summary>
    /// The order matters. Meshes are wrapped first so that the platforms array includes the new
    /// wrappers, and positions are remapped before bounds are measured so that size reflects the
    /// final layout.
    /// </summary>
    public void SyncStage()
    {
        ConvertAllChildMeshesToPlatforms();
        platforms = GetComponentsInChildren<GameplayPlatform>();

        RemapAllPlatforms();


        Vector3 min = Vector3.zero, max = Vector3.zero;
        
        // The first platform seeds min and max; with no platforms, size stays zero.
        bool first = false;
        foreach( var platform in platforms )
        {
            Vector3 min_i = platform.GetBounds().min;
            Vector3 max_i = platform.GetBounds().max;
            
            if(!first)
            {
                min = min_i;
                max = max_i;
                first = true;
                continue;
            }
            min = Vector3.Min(min, min_i);
            max = Vector3.Max(max, max_i);            
            
        }
        size = max - min;

        local_start_pos = local_end_pos = Vector3.zero;
        // The start comes from the first platform and the end from the last, so both depend on the
        // array order.
        if ( platforms.Length > 0 )
        {
            Vector3 first_pos = platforms[0].GetStartPosition();
            local_start_pos = first_pos - transform.position;

            Vector3 last_pos = platforms[platforms.Length - 1].GetEndPosition();
            local_end_pos = last_pos - transform.position;

            local_start_pos.x = local_end_pos.x = 0;
        }
    }


    /// <summary>
    /// Wraps each direct child that has a MeshFilter in a new Platform object holding a
    /// GameplayPlatform. The children are collected first because reparenting while iterating the
    /// transform would change its child list. Wrapped meshes are no longer direct children, so
    /// running this again does not wrap them twice.
    /// </summary>
    void ConvertAllChildMeshesToPlatforms()
    {
        List<MeshFilter> mesh_filters = new List<MeshFilter>();

        foreach ( Transform trans in transform )
        {
            if ( trans.GetComponent<MeshFilter>() != null )
                mesh_filters.Add( trans.GetComponent<MeshFilter>() );
        }

        foreach ( var mesh_filter in mesh_filters )
        {
            // A collider and render material are added only to meshes without a MeshCollider;
            // meshes that already have one are still wrapped.
            if ( mesh_filter.GetComponent<MeshCollider>() == null )
            {
                var mesh_collider = mesh_filter.gameObject.AddComponent<MeshCollider>();
                mesh_collider.sharedMesh = mesh_filter.sharedMesh;
                mesh_collider.sharedMaterial = platform_material;
                if (platform_render_material != null)
                {
                    mesh_filter.gameObject.GetComponent<MeshRenderer>().sharedMaterial = platform_render_material;
                }
            }

            int sibling_order = mesh_filter.transform.GetSiblingIndex();
            var new_platform = new GameObject( "Platform", typeof(GameplayPlatform) );
            new_platform.transform.SetParent( transform );
            new_platform.transform.position = mesh_filter.transform.position;

            mesh_filter.transform.SetParent( new_platform.transform );
            new_platform.GetComponent<GameplayPlatform>().mesh_ground = mesh_filter.GetComponent<MeshRenderer>();

            // Restores the original sibling slot, so GetComponentsInChildren returns the platforms
            // in the same order as the meshes.
            new_platform.transform.SetSiblingIndex( sibling_order );
        }
    }

    /// <summary>
    /// Lays coins along the ballistic path p = p0 + v·t + ½g·t², with item i at t = delay +
    /// interval·i. For example, with vz 20, vy 10, g −9.81 and t 1, the coin lands 20 ahead and
    /// about 5.1 higher. count must not exceed coin_items.Count.
    /// </summary>
    public void PrepareAirItems( Rigidbody mc_body, int count = 5, float delay = 1.0f, float interval = 0.15f )
    {
        float recalc_vel_z = mc_body.velocity.z;
        float recalc_vel_y = mc_body.velocity.y;
        
        float gravity = Physics.gravity.y;

        for ( int i = 0; i < count; i++ )
        {
            GameplayItem item = coin_items[i];
            item.transform.SetParent( transform );

            item.gameObject.SetActive( true );
            item.Restart();

            item.transform.position = mc_body.position;
            float offset_delay = delay + interval * i;
            item.transform.position += Vector3.forward * recalc_vel_z * offset_delay;
            item.transform.position += Vector3.up * ( recalc_vel_y * offset_delay + 0.5f * gravity * offset_delay * offset_delay );
        }
    }

    

    /// <summary>
    /// Snaps the first platform to the stage origin. Each later platform goes to the previous
    /// platform's end position, shifted by its own height and length offsets; its x is the previous
    /// platform's x plus offset_width. Every ground mesh is also moved to the Platform layer.
    /// </summary>
    void RemapAllPlatforms()
    {
        GameplayPlatform last = null;
        
        foreach ( var platform in platforms )
        {
            platform.mesh_ground.gameObject.layer = LayerMask.NameToLayer("Platform");

            var prev_last = last;
            last = platform;

            if ( prev_last == null )
            {
                first_platform = platform;
                platform.transform.position = transform.position;
                continue;
            }

            Vector3 pos = prev_last.GetEndPosition();
            pos.x = (prev_last == null ? 0 : prev_last.transform.position.x) + platform.offset_width;
            pos.y += platform.offset_height;
            pos.z += platform.offset_length;

            platform.transform.position = pos;

            
        }

        last_platform = last;
    }

    /// <summary>
    /// Called each physics step with the player position. Hidden-by-default platforms less than 60
    /// ahead show instantly, and those less than 250 ahead animate in. A completed platform is
    /// hidden once it is more than 150 behind. For example, with the player at z 1000, a hidden
    /// platform at 1050 shows at once and one at 1200 animates in.
    /// </summary>
    public void SyncPlatformAndItemAppearance( Vector3 mc_pos )
    {
        for ( int i = 0; i < platforms.Length; i++ )
        {
            GameplayPlatform platform = platforms[i];

            if ( platform.hide_by_default && platform.transform.position.z < mc_pos.z + 60 )
            {
                platform.ShowInstantly();
                continue;
            }
            else if ( platform.hide_by_default && platform.transform.position.z < mc_pos.z + 250 )
            {
                platform.ShowToStage();
                continue;
            }

            if ( platform.hiding == false && platform.IsCompleted( mc_pos, true ) )
            {
                if ( platform.transform.position.z < mc_pos.z - 150 )
                    platform.HideFromStage();

                continue;
            }
        }

        foreach ( var item in items )
        {
            // Collected or destroyed items are left as they are.
            if ( item == null || item.collected )
                continue;

            // Items are active only strictly between 150 behind and 250 ahead; with the player at
            // 1000, an item at 900 shows and one at 1300 is hidden.
            if ( mc_pos.z - 150 < item.transform.position.z && item.transform.position.z < mc_pos.z + 250 )
            {
                item.gameObject.SetActive( true );
                continue;
            }

            item.gameObject.SetActive( false );
        }

        foreach ( var background_deco in deco_objects )
        {
            float z_diff = mc_pos.z - background_deco.position.z;
            if ( -BACKGROUND_HIDE_DISTANCE < z_diff && z_diff < BACKGROUND_HIDE_DISTANCE )
            {
                background_deco.gameObject.SetActive( true );
                continue;
            }
            background_deco.gameObject.SetActive( false );
        }
    }


    /// <summary>
    /// Checks z only, inclusive at both ends; x and y are ignored.
    /// </summary>
    public bool IsInStage( Vector3 position )
    {
        float pos_z = position.z;
        float stage_z_start = ( transform.position + local_start_pos ).z;
        float stage_z_end = ( transform.position + local_end_pos ).z;
        
        return stage_z_start <= pos_z && pos_z <= stage_z_end;
    }

    /// <summary>
    /// Returns the last platform whose z is at or before position.z, or the first platform when
    /// position lies before all of them.
    /// </summary>
    public GameplayPlatform GetNearestPlatform( Vector3 position )
    {
        if ( platforms.Length == 0 )
            return null;

        GameplayPlatform cand = platforms[0];
        for ( int i = 0; i < platforms.Length; i++ )
        {
            var check = platforms[i];
            if ( position.z < check.transform.position.z )
                return cand;

            cand = check;
        }
        return cand;
    }

    /// <summary>
    /// Clamping pulls z 0.1 inside the stage so IsInStage passes. Every platform starting at or
    /// before pos.z writes landing_point in turn, so the last one wins. x is then replaced with the
    /// stage's x.
    /// </summary>
    public bool GetLandingPoint( Vector3 pos, ref Vector3 landing_point, bool clamped = false )
    {
        if ( clamped )
        {
            float stage_z_start = ( transform.position + local_start_pos ).z + 0.1f;
            float stage_z_end = ( transform.position + local_end_pos ).z - 0.1f;
            pos.z = Mathf.Clamp( pos.z, stage_z_start, stage_z_end );
        }

        /// if not in stage, return invalid 
        if ( IsInStage( pos ) == false )
            return false;

        foreach ( var platform_control in platforms )
        {
            if ( pos.z < platform_control.transform.position.z )
                continue;

            platform_control.GetLandingPoint( pos, ref landing_point, clamped );
        }

        landing_point.x = transform.position.x;

        return true;
    }

    /// <summary>
    /// Seeds the result from the first platform, then lets each platform starting strictly before
    /// pos.z overwrite it; a platform starting exactly at pos.z is skipped.
    /// </summary>
    public void GetNextLandingPoint( Vector3 pos, ref Vector3 landing_point )
    {
        platforms[0].GetLandingPoint( pos, ref landing_point, clamped: true );
        foreach ( var platform_control in platforms )
        {
            if ( pos.z <= platform_control.transform.position.z )
                continue;

            platform_control.GetLandingPoint( pos, ref landing_point, clamped: true );
        }

        landing_point.x = transform.position.x;
    }

    /// <summary>
    /// Returns from the first platform that contains pos or starts after it. In those early
    /// returns, x stays as that platform wrote it; only when nothing matches is x set to the
    /// stage's x.
    /// </summary>
    public void GetCurrentOrNextLandingPoint( Vector3 pos, ref Vector3 landing_point )
    {
        platforms[0].GetLandingPoint( pos, ref landing_point, clamped: true );
        foreach ( var platform_control in platforms )
        {
            if (platform_control.IsInBound( pos ))
            {
                platform_control.GetLandingPoint( pos, ref landing_point, clamped: true );
                return;
            }
            if ( pos.z < platform_control.transform.position.z )
            {
                platform_control.GetLandingPoint( pos, ref landing_point, clamped: true );
                return;
            }
        }

        landing_point.x = transform.position.x;
    }

    /// <summary>
    /// Only the last platform starting at or before pos.z decides the result; it is true when no
    /// such platform exists or pos lies outside its bounds.
    /// </summary>
    public bool OnNoPlatform( Vector3 pos )
    {
        bool exist_valid_platform = false;
        foreach ( var platform_control in platforms )
        {
            if ( pos.z < platform_control.transform.position.z )
                return exist_valid_platform == false;

            exist_valid_platform = platform_control.IsInBound( pos );
        }

        return exist_valid_platform == false;
    }


    /// <summary>
    /// Reaching the last platform's own z counts as complete; last_platform must have been set by
    /// SyncStage.
    /// </summary>
    public bool IsCompleted( Vector3 pos )
    {
        return pos.z >= last_platform.transform.position.z;
    }
}
