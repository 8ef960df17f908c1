/*
 * Builds an endless track by recycling platform objects: platforms are drawn at random from
 * per-level pools, placed end to end after the last queued one, and returned to their pool once
 * the player is far enough past them. SyncWithMCPos drives both spawning and removal from the
 * player's position, and moves to the next pool after every platforms_per_level spawn checks.
 * Awake sets up a single pool from gen_platforms. Start later replaces it with one pool per extra
 * loaded level scene when such scenes exist, then asks GameplayMain to reload. The level detail of
 * the platform under the player is faded into the ambient and fog colours every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameplayEndlessStage : MonoBehaviour
{
    /// <summary>
    /// Unordered bag: PopRandom removes and returns a random element, or default (null for
    /// platforms) when it is empty; Push puts an item back for later reuse.
    /// </summary>
    private class Pool<T>
    {
        public List<T> container;

        /// <summary>
        /// Copies the given items into a new list, so later changes to the source list do not
        /// affect the pool.
        /// </summary>
        public Pool(IEnumerable<T> pool = null)
        {
            this.container = new List<T>(pool);
        }

        public T PopRandom()
        {
            if (this.container.Count > 0)
            {
                // Random.Range with ints excludes the upper bound, so the index is always inside
                // the list.
                int rand_idx = Random.Range(0, this.container.Count);
                var retval = this.container[rand_idx];
                this.container.RemoveAt(rand_idx);
                return retval;
            }
            else
            {
                return default(T);
            }
        }

        public void Push(T item)
        {
            this.container.Add(item);
        }
    }

    public GameplayMCState state;

    [ScenePicker]
    public List<string> non_level_scenes;

    public GameplayPlatform start_platform;

    public List<GameplayPlatform> gen_platforms;
    public List<GameObject> gen_decorations;

    /// <summary>
    /// One pool per level; current_pool_index selects the one SyncWithMCPos draws from.
    /// </summary>
    private List<Pool<GameplayPlatform>> level_platform_pools;

    public List<GameplayLevelDetail> level_details;
    private GameplayLevelDetail default_level_detail;

    /// <summary>
    /// Platforms currently placed in the world, oldest first; new ones join at the back and
    /// RemoveOldestPlatform takes from the front.
    /// </summary>
    private Queue<GameplayPlatform> platforms_queue;

    private Pool<GameObject> deco_pool;
    private Queue<GameObject> deco_queue;

    public GameplayPlatform last_platform { get; private set; }

    private GameObject last_deco;

    /// <summary>
    /// Called after every platform is queued, including the start platform on Respawn.
    /// </summary>
    public System.Action hook_new_playform_queued = ()=>{};

    [Range(5, 12)]
    public int platforms_per_level = 10;

    private Vector3 current_platform_end_point = Vector3.zero;
    private Vector3 current_deco_end_point = Vector3.zero;

    /// <summary>
    /// Records which pool a spawned platform came from so RemoveOldestPlatform can return it; the
    /// start platform gets no entry and is never pooled.
    /// </summary>
    private Dictionary<GameplayPlatform, Pool<GameplayPlatform>> map_platform_to_pool = new Dictionary<GameplayPlatform, Pool<GameplayPlatform>>();
    /// <summary>
    /// Filled by CheckForExternalPlatforms; platforms without an entry do not change the lighting
    /// target.
    /// </summary>
    private Dictionary<GameplayPlatform, GameplayLevelDetail> map_platform_to_level_detail = new Dictionary<GameplayPlatform, GameplayLevelDetail>();

    private GameplayLevelDetail current_level_detail;
    private int current_pool_index;
    /// <summary>
    /// Counts spawn checks in the current level and wraps at platforms_per_level.
    /// </summary>
    private int current_platform_index;

    private void Awake()
    {
        this.start_platform.gameObject.SetActive(false);

        int i = 0;
        // Clones existing entries until there are six, walking through the growing list: with two
        // prefabs, indices 0, 1, 2 and 3 are cloned, so the last two are clones of clones. Each
        // clone shares its source's parent.
        while (this.gen_platforms.Count < 6)
        {
            var p = this.gen_platforms[i];
            ++i;

            this.gen_platforms.Add(Object.Instantiate(p, p.transform.parent));
        }
        foreach (var p in this.gen_platforms)
            p.gameObject.SetActive(false);

        this.level_platform_pools = new List<Pool<GameplayPlatform>>();
        // Until level scenes are found, the single pool holds every gen platform.
        this.level_platform_pools.Add(new Pool<GameplayPlatform>(this.gen_platforms));
        this.level_details = new List<GameplayLevelDetail>();
        // Keeps level_details aligned with level_platform_pools; the built-in pool has no level
        // detail.
        this.level_details.Add(null);

        this.platforms_queue = new Queue<GameplayPlatform>();

        // Places the start platform so a track exists before the first SyncWithMCPos.
        this.Respawn();
    }

    private IEnumerator Start()
    {
        // The scan runs only after one frame plus half a second, so only scenes loaded by then are
        // picked up.
        yield return true;

        yield return new WaitForSeconds(0.5f);

        this.CheckForExternalPlatforms();
    }

    private void CheckForExternalPlatforms()
    {
        // With only one scene loaded there are no level scenes, and the pool built in Awake stays
        // in use.
        if (SceneManager.sceneCount < 2)
            return;

        foreach (var p in this.gen_platforms)
            p.gameObject.SetActive(false);

        this.level_platform_pools.Clear();
        this.level_details.Clear();

        GameplayPlatform start_platform = null;
        for (int i = 0; i < SceneManager.sceneCount; ++i)
        {
            List<GameplayPlatform> platform_pools = new List<GameplayPlatform>();
            var level_scene = SceneManager.GetSceneAt(i);
            GameplayLevelDetail level_detail = null;
            // Skips any scene whose name appears as a substring of an entry in non_level_scenes.
            if (this.non_level_scenes.Find((s) => s.Contains(level_scene.name)) != null)
                continue;

            var root_objs = level_scene.GetRootGameObjects();
            foreach (var ro in root_objs)
            {
                // Includes inactive children, since pooled platforms are kept disabled.
                platform_pools.AddRange(ro.GetComponentsInChildren<GameplayPlatform>(true));
                if (level_detail == null)
                    level_detail = ro.GetComponentInChildren<GameplayLevelDetail>(true);
            }

            if (start_platform == null)
            {
                // The first start platform found in scene order replaces the built-in one; any
                // later start platforms are still mapped below but kept out of their pool.
                start_platform = platform_pools.Find((p) => p.is_start_platform);
                if (start_platform != null)
                    this.map_platform_to_level_detail[start_platform] = level_detail;
            }

            foreach (var p in platform_pools)
            {
                p.gameObject.SetActive(false);
                this.map_platform_to_level_detail[p] = level_detail;
            }

            // Start platforms stay out of the random pools, so they appear only through Respawn.
            this.level_platform_pools.Add(new Pool<GameplayPlatform>(
                platform_pools.FindAll((p) => { return p.is_start_platform == false; })
                ));
            this.level_details.Add(level_detail);

            // The first level scene's detail becomes the default.
            if (this.default_level_detail == null)
                this.default_level_detail = level_detail;
        }

        if (start_platform != null)
        {
            // Hides the built-in start platform so that only the scene's start platform is used
            // from now on.
            this.start_platform.gameObject.SetActive(false);
            this.start_platform = start_platform;
        }

        // Hands over to GameplayMain.Reload, which forwards to the state's Reload.
        Object.FindObjectOfType<GameplayMain>().Reload();
    }

    private void QueueNewPlatform(GameplayPlatform platform, Pool<GameplayPlatform> pool = null)
    {
        // Only pooled platforms get a pool entry; passing null, as Respawn does, leaves the
        // platform out of recycling.
        if (pool != null)
            this.map_platform_to_pool[platform] = pool;

        platform.gameObject.SetActive(true);

        // The first platform after a reset sits at the origin; each later one is attached to the
        // end of the previous one.
        if (this.last_platform != null)
            platform.ContinueFromPlatform(this.last_platform);
        else
            platform.transform.position = Vector3.zero;

        this.platforms_queue.Enqueue(platform);
        this.current_platform_end_point = this.transform.position + platform.GetEndPosition();
        this.last_platform = platform;

        this.hook_new_playform_queued();
    }

    private void RemoveOldestPlatform()
    {
        var oldest_one = this.platforms_queue.Dequeue();
        oldest_one.gameObject.SetActive(false);
        // The start platform has no pool entry, so it is only deactivated.
        if (this.map_platform_to_pool.ContainsKey(oldest_one))
            this.map_platform_to_pool[oldest_one].Push(oldest_one);
    }

    public void Respawn()
    {
        // Cleared first so the start platform is placed at the origin rather than after the old
        // track.
        this.last_platform = null;
        // Deactivates every queued platform and returns the pooled ones.
        while (this.platforms_queue.Count > 0)
            this.RemoveOldestPlatform();

        this.current_platform_index = this.current_pool_index = 0;

        this.QueueNewPlatform(this.start_platform);
    }

    public Vector3 GetLevelPos(Vector3 ref_pos)
    {
        Vector3 o_pos = Vector3.zero;
        // In queue order, each platform starting at or before ref_pos.z may update o_pos through
        // GetLandingPoint; platforms starting further ahead are skipped.
        foreach (var p in this.platforms_queue)
        {
            if (ref_pos.z < p.transform.position.z)
                continue;

            p.GetLandingPoint(ref_pos, ref o_pos, false);
        }

        // Keeps the caller's x; if no platform qualified, y and z stay zero.
        o_pos.x = ref_pos.x;

        return o_pos;
    }

    // follow up stage controls according to Mc position
    public void SyncWithMCPos(Vector3 pos)
    {
        if (this.last_platform != null)
        {
            // Spawns while the player is within 250 units of the last platform's origin; at most
            // one platform is added per call.
            if (pos.z > this.last_platform.transform.position.z - 250f)
            {
                var pool = this.level_platform_pools[this.current_pool_index];
                var platform = pool.PopRandom();
                // An empty pool yields null and nothing is queued, but the count below still
                // advances, so the level still changes after platforms_per_level calls.
                if (platform != null)
                    this.QueueNewPlatform(platform, pool);

                // count how many platform have been queued in current stage
                ++this.current_platform_index;
                if (this.current_platform_index >= this.platforms_per_level)
                {
                    this.current_platform_index -= this.platforms_per_level;
                    // Example with platforms_per_level 10 and three pools: checks 1 to 10 draw
                    // from pool 0, 11 to 20 from pool 1, 21 to 30 from pool 2, then back to pool
                    // 0.
                    this.current_pool_index = (this.current_pool_index + 1) % this.level_platform_pools.Count;
                }
            }

            // A platform is recycled once the player is 240 units past its origin, at most one per
            // call.
            if (this.platforms_queue.Count > 0 && pos.z > this.platforms_queue.Peek().transform.position.z + 240f)
                this.RemoveOldestPlatform();
        }

        // Runs even when there is no last platform.
        this.CheckApplyNewStageSetting(pos);
    }

    private void CheckApplyNewStageSetting(Vector3 pos)
    {
        GameplayLevelDetail new_level_detail = null;
        foreach (var p in this.platforms_queue)
        {
            // The first queued platform containing the player's z decides the level; if it has no
            // mapped detail, the search stops and the current detail is kept.
            if (p.ContainDistance(pos.z))
            {
                if (!this.map_platform_to_level_detail.ContainsKey(p))
                    break;

                new_level_detail = this.map_platform_to_level_detail[p];
                break;
            }
        }

        // A null result keeps the previous target, so the lighting does not reset on unmapped
        // platforms.
        if (new_level_detail == null)
            return;

        if (new_level_detail != this.current_level_detail)
        {
            this.current_level_detail = new_level_detail;
        }
    }

    /// <summary>
    /// SmoothDamp velocities, which must persist between Update calls.
    /// </summary>
    private Color smooth_damp_ambientLight;
    private Color smooth_damp_fogColor;
    private void Update()
    {
        // Nothing is faded until a platform with a level detail has been reached.
        if (this.current_level_detail == null)
            return;

        // Eases the ambient and fog colours toward the current level's colours, using a smoothing
        // time of 1.2 seconds.
        RenderSettings.ambientLight = ColorExtensions.SmoothDamp(RenderSettings.ambientLight, this.current_level_detail.ambient_color, ref this.smooth_damp_ambientLight, 1.2f);
        RenderSettings.fogColor = ColorExtensions.SmoothDamp(RenderSettings.fogColor, this.current_level_detail.fog_color, ref this.smooth_damp_fogColor, 1.2f);
    }
}
