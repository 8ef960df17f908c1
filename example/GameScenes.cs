// The host's part of the Unity player: the game's scenes built in code, as the scene files would
// hold them (scene files are not written; art is a blank placeholder). Scene 0 "Loading", "Main"
// and two level scenes, each registered with the engine stand-in under its path.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scenes as trees of GameObjects in code and registers one builder per scene
/// path with Host, so a scene is only built when the host loads its path. Small helpers create a
/// named child holding one component and return that component. The scene builders then link the
/// created components to one another through their fields. BuildLoading sets up the loading canvas,
/// the terms panel and the singleton services. BuildMain creates the runner, camera rig, endless
/// stage, lighting, score, sound and the screens, and shares one GameplayMCState among most of
/// them. BuildLevel lays out ground platforms whose shape comes from GroundHeight.
/// </summary>
public static class GameScenes
{
    /// <summary>
    /// These paths are the registration keys. LOADING and MAIN also go into the endless stage's
    /// non_level_scenes, and the LEVELS entries go to UILoading.
    /// </summary>
    public const string LOADING = "Scenes/Loading";
    public const string MAIN = "Scenes/Main";
    /// <summary>
    /// The array reference is readonly but its elements are not. BuildLoading gives UILoading a
    /// clone, so writes to that copy leave these entries unchanged.
    /// </summary>
    public static readonly string[] LEVELS = { "Scenes/Level1", "Scenes/Level2" };

    // Ground profile of a platform: a landing hill falling from the start, a valley, then a ramp
    // up to a lip at the end (local z, y). The next platform starts at the lip and falls away.
    // A platform is shorter than the 240 behind its start at which GameplayEndlessStage drops it.
    public const float PLATFORM_LENGTH = 200f;
    /// <summary>
    /// With these values the hill bottoms out at -70 at z 130, and the ramp climbs back to -50 at z
    /// 200. The lip is therefore 50 below the platform's start. WIDTH is the ground's full width
    /// across x, centred on 0, so the edges sit at ±15.
    /// </summary>
    const float HILL_END = 130f, HILL_DROP = 70f, RAMP_RISE = 20f, WIDTH = 30f;
    /// <summary>
    /// BuildMain writes this into Physics.gravity each time the Main scene is built.
    /// </summary>
    public const float GRAVITY = -100f;

    /// <summary>
    /// Only stores the builders and runs none of them. Each level lambda fixes that level's name,
    /// ambient colour and fog colour, so both levels share BuildLevel.
    /// </summary>
    public static void Register()
    {
        Host.RegisterScene(LOADING, BuildLoading);
        Host.RegisterScene(MAIN, BuildMain);
        Host.RegisterScene(LEVELS[0], () => BuildLevel("Level1", new Color(0.55f, 0.6f, 0.75f), new Color(0.8f, 0.85f, 1f)));
        Host.RegisterScene(LEVELS[1], () => BuildLevel("Level2", new Color(0.75f, 0.55f, 0.45f), new Color(1f, 0.8f, 0.6f)));
    }

    // ---- building blocks ----
    static GameObject Obj(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        // Passing false keeps the new object's default local transform, so a child starts at its
        // parent's origin. With no parent the object stays at the scene root.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static T Child<T>(Transform parent, string name) where T : Component
    {
        // Callers keep only the returned component and reach the object through its gameObject or
        // transform. Each child therefore carries exactly the one component its role needs.
        return Obj(name, parent).AddComponent<T>();
    }

    static Text Label(Transform parent, string name, string text = "")
    {
        var t = Child<Text>(parent, name);
        // The default empty text suits labels whose value is written later by the UI component
        // that holds them.
        t.text = text;
        return t;
    }

    static Button ButtonTo(Transform parent, string name, UnityAction action)
    {
        var b = Child<Button>(parent, name);
        // An Image is added beside the Button on the same object, so every button built here has a
        // graphic.
        b.gameObject.AddComponent<Image>();
        // A null action leaves onClick without a listener. The upgrade buttons in BuildMain are
        // built this way.
        if (action != null) b.onClick.AddListener(action);
        return b;
    }

    static AudioWrapper Sound(Transform parent, string name, bool sfx = true)
    {
        var a = Child<AudioWrapper>(parent, name);
        // BuildMain passes false only for the BGM track; every other sound is made with the
        // default true.
        a.is_sfx = sfx;
        return a;
    }

    static SyncFillRect FillBar(Transform parent, string name)
    {
        var bar = Child<SyncFillRect>(parent, name);
        // The bar's own RectTransform is added first. The child named "Fill" then gets its
        // RectTransform, which is stored in rect_fill.
        bar.gameObject.AddComponent<RectTransform>();
        bar.rect_fill = Child<RectTransform>(bar.transform, "Fill");
        return bar;
    }

    // ---- scene 0: Loading ----
    static void BuildLoading()
    {
        // Scene 0 hangs under one canvas carrying UILoading, and its fields point at that canvas's
        // children. The percent label and the fill bar sit under the LayerLoading animator, so
        // they move with that layer.
        var canvas = Obj("LoadingCanvas");
        canvas.AddComponent<Canvas>();
        var loading = canvas.AddComponent<UILoading>();
        loading.game_center = Child<GameCenter>(canvas.transform, "GameCenter");
        loading.anim_layer_loading = Child<Animator>(canvas.transform, "LayerLoading");
        loading.text_loading_percent = Label(loading.anim_layer_loading.transform, "LoadingPercent");
        loading.loading_fill = FillBar(loading.anim_layer_loading.transform, "LoadingFill");
        loading.anim_layer_complete = Child<Animator>(canvas.transform, "LayerComplete");
        loading.anim_layer_overlay = Child<Animator>(canvas.transform, "LayerOverlay");
        // UILoading gets its own copy of the level paths, so changing its array cannot alter
        // LEVELS.
        loading.level_scenes = (string[])LEVELS.Clone();

        // Accept calls UITOS.FuncAccept. The link object gets a bare Button instead of going
        // through ButtonTo, so it has no Image, and its click runs FuncOpen.
        var tos = Child<UITOS>(canvas.transform, "TOS");
        tos.anim = Child<Animator>(tos.transform, "TOSPanel");
        ButtonTo(tos.anim.transform, "Accept", tos.FuncAccept);
        var link = Child<UITOSLink>(tos.anim.transform, "Link");
        link.url = "https://www.example.com/terms";
        link.gameObject.AddComponent<Button>().onClick.AddListener(link.FuncOpen);
        // Program.Status reports "terms shown" while this panel's animator object is active.
        loading.ui_tos = tos;

        // The services sit under their own root with SingletonsContainer, apart from the canvas.
        var singletons = Obj("Singletons");
        singletons.AddComponent<SingletonsContainer>();
        Child<OpenadManager>(singletons.transform, "Openad");
        Child<IAPFacade>(singletons.transform, "IAP");
        Child<GALog>(singletons.transform, "GALog");
        var notification = Child<Notification>(singletons.transform, "Notification");
        // These are two header and message pairs, one for the hour-long and one for the day-long
        // comeback notice.
        notification.header_1h = "Your run is waiting";
        notification.comeback_1hr = "Come back and flip for more coins!";
        notification.header_1day = "We miss you";
        notification.comeback_1day = "Your offline earnings are piling up.";
    }

    // ---- platforms ----
    static float GroundHeight(float z, bool start)
    {
        // Gives the ground height at local z. Behind the start the ground is flat at 0, which only
        // the start mesh reaches, since it begins at -40. On the hill the start platform uses
        // smoothstep, which is flat at both ends. Other platforms use 1-(1-u)², which is steepest
        // at z 0 and flat at the bottom, so they fall away right from the lip they start at.
        if (z <= 0f)
            return 0f;
        if (z <= HILL_END)
        {
            float u = z / HILL_END;
            // At z 65, u is 0.5. The start platform gives -70·0.25·2 = -35, and the other
            // platforms give -70·(1-0.25) = -52.5.
            return start ? -HILL_DROP * u * u * (3f - 2f * u) : -HILL_DROP * (1f - (1f - u) * (1f - u));
        }
        // t runs from 0 at z 130 to 1 at z 200, and the height rises with t². At z 165, t is 0.5,
        // so the height is -70+20·0.25 = -65.
        float t = (z - HILL_END) / (PLATFORM_LENGTH - HILL_END);
        return -HILL_DROP + RAMP_RISE * t * t;
    }

    static Mesh GroundMesh(bool start)
    {
        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        // The 40 steps give 41 cross-sections. They are 5 apart on an ordinary platform and 6
        // apart on the start platform, which spans -40 to 200.
        int steps = 40;
        float start_z = start ? -40f : 0f;
        for (int i = 0; i <= steps; i++)
        {
            float z = Mathf.Lerp(start_z, PLATFORM_LENGTH, i / (float)steps);
            float y = GroundHeight(z, start);
            // Each cross-section adds a left vertex at x -7.5·2 = -15 and a right one at +15. Both
            // take the same height, so the ground is level across its width.
            vertices.Add(new Vector3(-WIDTH / 2f, y, z));
            vertices.Add(new Vector3(WIDTH / 2f, y, z));
            // The first section has no earlier pair to join, so it only adds its vertices.
            if (i == 0) continue;
            // After pair i is added, Count is 2i+2, so a = 2i-2 is the previous left vertex. a and
            // a+1 are the old pair, a+2 and a+3 the new one, and the two triangles fill the quad
            // between them.
            int a = vertices.Count - 4;
            triangles.AddRange(new[] { a, a + 2, a + 1, a + 1, a + 2, a + 3 });
        }
        var mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>
    /// Every ground renderer in Main and the level scenes uses this one material through
    /// sharedMaterial. BuildMain also hands it to GameplayComboHighlight, so a change to it shows
    /// on all those grounds at once.
    /// </summary>
    static readonly Material ground_material = new Material();

    static GameplayItem Item(Transform group, string name, float z, bool boost, bool start)
    {
        var go = Obj(name, group);
        // Pickups go on the Ignore Raycast layer, the same layer as the runner and ragdoll limbs.
        go.layer = LayerMask.NameToLayer("Ignore Raycast");
        // A pickup sits 1.5 above the ground profile at its z, using the same start or ordinary
        // curve as its platform.
        go.transform.localPosition = new Vector3(0f, GroundHeight(z, start) + 1.5f, z);
        if (boost)
            go.AddComponent<BoxCollider>().size = new Vector3(6f, 3f, 4f);
        else
            go.AddComponent<SphereCollider>().radius = 2.5f;
        // GetComponent finds whichever collider was just added, box or sphere, so both kinds
        // become triggers.
        go.GetComponent<Collider>().isTrigger = true;
        var item = go.AddComponent<GameplayItem>();
        item.anim = go.AddComponent<Animator>();
        item.feature_boost = boost;
        // Every item is built with a token value of 1, coin or boost.
        item.feature_token_value = 1;
        return item;
    }

    static GameplayPlatform Platform(Transform parent, string name, bool is_start)
    {
        var go = Obj(name, parent);
        // Platform sets no position, so every platform starts at its parent's origin.
        var platform = go.AddComponent<GameplayPlatform>();
        platform.is_start_platform = is_start;
        platform.platform_complete_ratio = 0.8f;

        var ground = Obj("Ground", go.transform);
        // Only the Ground child goes on the Platform layer, not the platform root or its items.
        ground.layer = LayerMask.NameToLayer("Platform");
        var mesh = GroundMesh(is_start);
        ground.AddComponent<MeshFilter>().sharedMesh = mesh;
        ground.AddComponent<MeshRenderer>().sharedMaterial = ground_material;
        // The filter and the collider share one mesh, so the collision surface matches the drawn
        // ground exactly.
        ground.AddComponent<MeshCollider>().sharedMesh = mesh;
        platform.mesh_ground = ground.GetComponent<MeshRenderer>();

        // Two groups each hold three coins and one boost, and group g is shifted 10·g further
        // along. Group 0 has coins at 60, 72 and 84 with a boost at 110; group 1 has coins at 70,
        // 82 and 94 with a boost at 120. All of these lie on the hill, which ends at 130.
        var groups = new List<Transform>();
        for (int g = 0; g < 2; g++)
        {
            var group = Obj("Items" + g, go.transform).transform;
            for (int i = 0; i < 3; i++)
                Item(group, "Coin" + i, 60f + g * 10f + i * 12f, false, is_start);
            Item(group, "Boost", 110f + g * 10f, true, is_start);
            groups.Add(group);
        }
        platform.item_groups = groups.ToArray();
        return platform;
    }

    // ---- the level scenes ----
    static void BuildLevel(string name, Color ambient, Color fog)
    {
        // A level holds GameplayLevelDetail with its two colours, plus one start platform and six
        // ordinary ones. All seven sit at the Platforms origin, because neither this loop nor
        // Platform moves them.
        var root = Obj(name);
        var detail = root.AddComponent<GameplayLevelDetail>();
        detail.ambient_color = ambient;
        detail.fog_color = fog;
        var platforms = Obj("Platforms", root.transform).transform;
        Platform(platforms, "StartPlatform", true);
        for (int i = 0; i < 6; i++)
            Platform(platforms, "Platform" + i, false);
    }

    // ---- Main ----
    static GameplayCameraControl.Preset Preset(GameplayCameraControl.Preset p, Vector3 pos, Vector3 angle, float fov)
    {
        // Writes into the preset passed in and returns it. Every preset built here gets the same
        // transition rate of 0.4.
        p.local_pos = pos;
        p.local_angle = angle;
        p.transition_rate = 0.4f;
        p.field_of_view = fov;
        return p;
    }

    static void BuildMain()
    {
        // Gravity is global, so it is set whenever Main is built, whichever scene was loaded
        // before.
        Physics.gravity = new Vector3(0f, GRAVITY, 0f);
        var ignore_raycast = LayerMask.NameToLayer("Ignore Raycast");

        // GameplayMain is created first, but its fields are filled in at the end of this method,
        // once every component it points at exists.
        var main = Obj("GameplayMain").AddComponent<GameplayMain>();

        // the runner
        var mc = Obj("MC");
        mc.layer = ignore_raycast;
        // The runner starts 4 up and 6 behind z 0. That places it over the flat run-up the start
        // platform's mesh has from -40 to 0, since the stage and its start platform are both left
        // at the origin.
        mc.transform.position = new Vector3(0f, 4f, -6f);
        var body = mc.AddComponent<Rigidbody>();
        body.drag = 0.3f;
        var collider = mc.AddComponent<SphereCollider>();
        collider.radius = 1.5f;
        // The state receives the body, the collider and two physic materials. Most components
        // below keep a reference to this one state object.
        var state = mc.AddComponent<GameplayMCState>();
        state.mc_body = body;
        state.mc_collider = collider;
        state.normal_mat = new PhysicMaterial();
        state.friction_mat = new PhysicMaterial();
        state.vy_takeoff_rank_tresholds = new[] { 20f, 40f, 60f, 80f };
        var control = mc.AddComponent<GameplayMCControl>();
        control.state = state;
        var anim = mc.AddComponent<GameplayMCAnim>();
        anim.state = state;
        anim.mc_control = control;
        // Control and anim point at each other, and both share the same state.
        control.anim = anim;
        // Anim gets the Model child's transform and Animator. The trail and landing particle
        // systems are children of the runner, so they move with it.
        var model = Obj("Model", mc.transform);
        anim.mc_transform = model.transform;
        anim.mc_anim = model.AddComponent<Animator>();
        anim.t_trail_rocket = Obj("TrailRocket", mc.transform).transform;
        anim.trails.particle_walking = Child<ParticleSystem>(mc.transform, "TrailWalking");
        anim.trails.particle_running = Child<ParticleSystem>(mc.transform, "TrailRunning");
        anim.trails.particle_landing_perfect = Child<ParticleSystem>(mc.transform, "LandingPerfect");
        anim.trails.particle_landing_crash = Child<ParticleSystem>(mc.transform, "LandingCrash");

        // The ragdoll is its own root, not a child of the runner, and is given the model transform
        // and the runner's body as references.
        var ragdoll = Obj("Ragdoll").AddComponent<GameplayRagdoll>();
        ragdoll.target_reference_transform = model.transform;
        ragdoll.target_reference_body = body;
        ragdoll.mat = new PhysicMaterial();
        string[] limbs = { "Hips", "Chest", "Head" };
        for (int i = 0; i < limbs.Length; i++)
        {
            var limb = Obj(limbs[i], ragdoll.transform);
            limb.layer = ignore_raycast;
            // Limbs are stacked 1.2 apart: Hips at 0, Chest at 1.2 and Head at 2.4.
            limb.transform.localPosition = Vector3.up * (i * 1.2f);
            var limb_body = limb.AddComponent<Rigidbody>();
            // Drag is a float, so each limb takes ragdoll.drag's value at build time. Later
            // changes to ragdoll.drag do not reach the limbs.
            limb_body.drag = ragdoll.drag;
            var capsule = limb.AddComponent<CapsuleCollider>();
            capsule.radius = 0.6f;
            capsule.height = 1.6f;
            // The first limb, Hips, becomes root_body.
            if (i == 0) ragdoll.root_body = limb_body;
        }
        anim.ragdoll = ragdoll;

        // the camera rig
        var camera_control = Obj("CameraControl").AddComponent<GameplayCameraControl>();
        var host = Obj("CameraHost");
        // The host starts 12 above and 30 behind the runner, at (0, 16, -36). CameraTransform and
        // CameraSet sit beneath it, so the cameras follow both transforms.
        host.transform.position = mc.transform.position + new Vector3(0f, 12f, -30f);
        var control_t = Obj("CameraTransform", host.transform);
        var camera_set = Obj("CameraSet", control_t.transform).AddComponent<GameplayCameraSet>();
        camera_set.default_camera = Child<Camera>(camera_set.transform, "MainCamera");
        // Of the two cameras, only the default one gets the MainCamera tag.
        camera_set.default_camera.tag = "MainCamera";
        camera_set.fallback_camera = Child<Camera>(camera_set.transform, "FallbackCamera");
        camera_control.target_camera_host = host.transform;
        camera_control.target_camera_transform_control = control_t.transform;
        camera_control.target_camera_set = camera_set;
        camera_control.ps_wind_lines.Add(Child<ParticleSystem>(host.transform, "WindLines"));
        // The slope presets sit 22 to 26 behind with fields of view of 70 to 74. The flying ones
        // sit 30 to 36 behind at 78 to 82, and game over pulls back to 36 with the steepest angle,
        // 28.
        Preset(camera_control.uphill_cam, new Vector3(0f, 6f, -22f), new Vector3(10f, 0f, 0f), 70f);
        Preset(camera_control.valley_cam, new Vector3(0f, 8f, -26f), new Vector3(12f, 0f, 0f), 72f);
        Preset(camera_control.hill_cam, new Vector3(0f, 8f, -24f), new Vector3(12f, 0f, 0f), 72f);
        Preset(camera_control.downhill_cam, new Vector3(0f, 10f, -24f), new Vector3(20f, 0f, 0f), 74f);
        Preset(camera_control.flyingup_cam, new Vector3(0f, 4f, -34f), new Vector3(5f, 0f, 0f), 80f);
        Preset(camera_control.flyingcapped_cam, new Vector3(0f, 6f, -36f), new Vector3(8f, 0f, 0f), 82f);
        Preset(camera_control.flyinghover_cam, new Vector3(0f, 6f, -36f), new Vector3(8f, 0f, 0f), 82f);
        Preset(camera_control.flyingdown_cam, new Vector3(0f, 14f, -30f), new Vector3(25f, 0f, 0f), 78f);
        Preset(camera_control.complete_cam, new Vector3(0f, 9f, -26f), new Vector3(14f, 0f, 0f), 72f);
        Preset(camera_control.gameover_cam, new Vector3(0f, 16f, -36f), new Vector3(28f, 0f, 0f), 70f);
        var shaker = Obj("CameraShaker").AddComponent<GameplayCameraShaker>();
        shaker.state = state;
        shaker.camera_set = camera_set;

        // the endless stage, with the platforms it uses before a level scene is there
        var stage = Obj("EndlessStage").AddComponent<GameplayEndlessStage>();
        stage.state = state;
        // The stage is told that these two paths are not levels. Its start platform and two
        // generated platforms come from the same Platform helper as the level scenes, so they
        // share the ground material and item layout.
        stage.non_level_scenes = new List<string> { LOADING, MAIN };
        stage.start_platform = Platform(stage.transform, "StartPlatform", true);
        stage.gen_platforms.Add(Platform(stage.transform, "Platform0", false));
        stage.gen_platforms.Add(Platform(stage.transform, "Platform1", false));

        // lighting and time of day
        var lighting = Obj("Lighting").AddComponent<GameplayLighting>();
        lighting.dir_lighting = Child<Light>(lighting.transform, "Sun");
        // The sun's set and noon positions differ only on x, 5 against 60.
        lighting.set_pos = new Vector3(5f, -30f, 0f);
        lighting.noon_pos = new Vector3(60f, -30f, 0f);
        lighting.skybox_material = new Material();
        lighting.mesh_fog_material = new Material();
        lighting.setting.set_color = new Color(1f, 0.5f, 0.3f);
        lighting.setting.noon_color = Color.white;
        lighting.setting.noon_ambient_color = new Color(0.7f, 0.75f, 0.8f);
        lighting.setting.set_ambient_color = new Color(0.2f, 0.15f, 0.3f);
        lighting.setting.noon_fog_color = new Color(0.8f, 0.85f, 0.9f);
        lighting.setting.set_fog_color = new Color(0.3f, 0.2f, 0.3f);
        lighting.setting.sky_color = new Color(0.4f, 0.6f, 1f);
        lighting.setting.ground_color = new Color(0.6f, 0.7f, 0.8f);
        // Time control lives on the lighting object and holds references to both the lighting and
        // the state.
        var time = lighting.gameObject.AddComponent<GameplayTimeControl>();
        time.state = state;
        time.gameplay_lighting = lighting;

        var combo = Obj("ComboHighlight").AddComponent<GameplayComboHighlight>();
        combo.state = state;
        combo.lights = new[] { Child<Light>(combo.transform, "ComboLight") };
        combo.shared_platform_materials = new[] { ground_material };
        combo.skybox_material = lighting.skybox_material;
        combo.base_emission_color = Color.black;
        // Color is a struct, so this copies the ground colour as it stands now. Later edits to
        // lighting.setting do not follow it.
        combo.base_ground_color = lighting.setting.ground_color;
        // The three tiers raise the light intensity from 1.5 to 2 to 2.5, each with a stronger
        // orange emission.
        combo.lighting_tiers = new[]
        {
            new GameplayComboHighlight.Tier { intensity = 1.5f, emission = new Color(0.2f, 0.1f, 0f), ground_color = new Color(0.8f, 0.6f, 0.4f), ambient_color = new Color(0.8f, 0.7f, 0.5f) },
            new GameplayComboHighlight.Tier { intensity = 2f, emission = new Color(0.4f, 0.2f, 0f), ground_color = new Color(0.9f, 0.5f, 0.3f), ambient_color = new Color(0.9f, 0.6f, 0.4f) },
            new GameplayComboHighlight.Tier { intensity = 2.5f, emission = new Color(0.6f, 0.3f, 0f), ground_color = new Color(1f, 0.4f, 0.2f), ambient_color = new Color(1f, 0.5f, 0.3f) },
        };

        // score, save data and sound
        var user = Obj("UserData");
        var user_data = user.AddComponent<GameplayUserData>();
        var score = user.AddComponent<GameplayScoreControl>();
        score.state = state;
        // Score control and user data share one object, and score reads the user data through this
        // reference.
        score.userdata = user_data;

        var sound = Obj("Sound").AddComponent<GameplaySound>();
        sound.state = state;
        // BGM is the only sound made with is_sfx false.
        sound.bmg = Sound(sound.transform, "BGM", false);
        sound.sfx_crash = Sound(sound.transform, "Crash");
        sound.sfx_footstep = Sound(sound.transform, "Footstep");
        sound.sfx_jumping = Sound(sound.transform, "Jumping");
        sound.sfx_landing = Sound(sound.transform, "Landing");
        sound.sfx_perfect = Sound(sound.transform, "Perfect");
        sound.sfx_button = Sound(sound.transform, "ButtonClick");

        // world markers and effects
        var tap_hold = Obj("TapHoldToStart").AddComponent<WidgetTapHoldToStart>();
        tap_hold.state = state;
        tap_hold.anim = tap_hold.gameObject.AddComponent<Animator>();
        tap_hold.character_anims = new[] { Child<Animator>(tap_hold.transform, "Symbol") };

        var marker_best = Obj("MarkerHighscore").AddComponent<GameplayMarkerHighscore>();
        marker_best.state = state;
        // The highscore marker reads from the endless stage as well as from the state.
        marker_best.stage = stage;
        marker_best.score_texts = new[] { Child<TextMesh>(marker_best.transform, "BestText") };

        var marker_over = Obj("MarkerGameover").AddComponent<GameplayMarkerGameover>();
        marker_over.state = state;
        marker_over.anim = marker_over.gameObject.AddComponent<Animator>();
        marker_over.sfx_highscore = Sound(marker_over.transform, "Highscore");
        marker_over.sfx_coin = Sound(marker_over.transform, "Coin");
        marker_over.score_texts = new[] { Child<TextMesh>(marker_over.transform, "ScoreText") };

        var cloud = Obj("Cloud").AddComponent<GameplayCloud>();
        cloud.state = state;
        cloud.ps_cloud = Child<ParticleSystem>(cloud.transform, "CloudTransition");
        cloud.ps_chasing_cloud = Child<ParticleSystem>(cloud.transform, "CloudChasing");

        // The benchmarker is added with no fields set.
        Obj("Benchmarker").AddComponent<GameplayBenchmarker>();

        // the screens
        var canvas = Obj("Canvas");
        canvas.AddComponent<Canvas>();
        var ui = canvas.transform;

        // The slow motion component sits on the canvas itself, with its flash animator as a canvas
        // child.
        var slowmotion = canvas.AddComponent<GameplayGameoverSlowmotion>();
        slowmotion.state = state;
        slowmotion.ui_anim = Child<Animator>(ui, "GameoverFlash");

        var interaction = Child<UIIngameInteraction>(ui, "PlayArea");
        // The Image gives the play area a graphic. The same interaction object is handed to
        // UITutorial and GameplayMain.
        interaction.gameObject.AddComponent<Image>();

        var hud = Obj("HUD", ui).transform;
        var ui_score = Child<UIIngameScore>(hud, "Score");
        ui_score.state = state;
        ui_score.text_score = Label(ui_score.transform, "ScoreText");
        ui_score.text_highscore = Label(ui_score.transform, "BestText");
        ui_score.marker_best = Obj("MarkerBest", ui_score.transform);

        var stamina = Child<UIIngameStamina>(hud, "Stamina");
        stamina.state = state;
        stamina.anim = stamina.gameObject.AddComponent<Animator>();
        stamina.stamina_fill = FillBar(stamina.transform, "StaminaFill");

        var flip = Child<UIIngameFlip>(hud, "Flip");
        flip.state = state;
        flip.anim = flip.gameObject.AddComponent<Animator>();
        flip.text_flip = Label(flip.transform, "FlipText");
        flip.text_flip_reward = Label(flip.transform, "FlipReward");
        // This template takes two arguments, and the second is appended directly after FLIP.
        flip.template_text_flip = "{0} FLIP{1}!";
        flip.template_text_flip_reward = "+{0}";

        var landing = Child<UIIngameLanding>(hud, "Landing");
        landing.state = state;
        landing.anim = landing.gameObject.AddComponent<Animator>();
        landing.text_perfect_reward = Label(landing.transform, "PerfectReward");
        landing.template_text_perfect_reward = "+{0} FUEL";

        var perfect = Child<UIIngamePerfect>(hud, "Perfect");
        perfect.state = state;
        perfect.anim = perfect.gameObject.AddComponent<Animator>();
        perfect.text_count = Label(perfect.transform, "PerfectText", "PERFECT");

        var collect = Child<UIIngameCollect>(hud, "Collect");
        collect.ps_highlight = Child<ParticleSystem>(collect.transform, "Highlight");
        collect.marker_collect_target = Obj("CollectTarget", collect.transform);

        var debug = Child<UIDebug>(hud, "Debug");
        debug.text_debug = Label(debug.transform, "DebugText");
        // The caller must supply five arguments in this order. {3:F1} prints the time with one
        // decimal and {4:F0} the spin with none.
        debug.template_text_debug = "takeoffs {0} rank {1} hills {2} time {3:F1} spin {4:F0}";

        var iap = Child<UIInAppPurchase>(ui, "InAppPurchase");

        var gameover = Child<UIIngameGameoverDoubleReward>(ui, "GameoverReward");
        gameover.main = main;
        gameover.score = score;
        gameover.state = state;
        gameover.ui_iap = iap;
        gameover.anim = gameover.gameObject.AddComponent<Animator>();
        gameover.anim_fade = Child<Animator>(ui, "Fade");
        // AddComponent returns a RectTransform, which Label accepts as the parent Transform, so
        // each reward label sits in its own row object.
        gameover.text_distance_reward = Label(Obj("RewardRow", gameover.transform).AddComponent<RectTransform>(), "DistanceReward");
        gameover.text_distance_reward_2 = Label(Obj("RewardRow2", gameover.transform).AddComponent<RectTransform>(), "DistanceReward2");
        gameover.marker_double_reward = Obj("MarkerDoubleReward", gameover.transform);
        // DoubleReward sits under marker_double_reward, so whatever hides that marker hides the
        // button too. NoAds and Replay sit directly on the panel, and Replay always passes false.
        ButtonTo(gameover.marker_double_reward.transform, "DoubleReward", gameover.WatchAdsDoubleReward);
        gameover.marker_no_ads = Obj("MarkerNoAds", gameover.transform);
        ButtonTo(gameover.transform, "NoAds", gameover.PurchaseNoAds);
        ButtonTo(gameover.transform, "Replay", () => gameover.Replay(false));

        var menu = Child<UIMainmenu>(ui, "Mainmenu");
        menu.state = state;
        menu.anim = menu.gameObject.AddComponent<Animator>();
        // The types, names and descriptions arrays are matched by index, so all three must keep
        // the same length and order as the loop's four steps.
        var types = new[] { UIMainmenuUpgrade.Type.acceleration, UIMainmenuUpgrade.Type.fuel, UIMainmenuUpgrade.Type.flip_earning, UIMainmenuUpgrade.Type.offline_earning };
        string[] names = { "UpgradeAcceleration", "UpgradeFuel", "UpgradeFlipEarning", "UpgradeOfflineEarning" };
        string[] descriptions = { "Speed {0}%", "Fuel {0}", "{0} coins a flip", "{0} coins an hour" };
        menu.upgrades = new UIMainmenuUpgrade[4];
        for (int i = 0; i < 4; i++)
        {
            // Each panel is named with a Panel suffix, while its button keeps the bare name.
            // Program.Click therefore finds "UpgradeFuel" under "UpgradeFuelPanel".
            var upgrade = Child<UIMainmenuUpgrade>(menu.transform, names[i] + "Panel");
            upgrade.type = types[i];
            upgrade.text_level = Label(upgrade.transform, "Level");
            upgrade.text_upgrade_cost = Label(upgrade.transform, "Cost");
            upgrade.text_description = Label(upgrade.transform, "Description");
            upgrade.level_template = "Lv.{0}";
            upgrade.description_template = descriptions[i];
            upgrade.button = ButtonTo(upgrade.transform, names[i], null);
            upgrade.sfx_coin_paid = Sound(upgrade.transform, "CoinPaid");
            menu.upgrades[i] = upgrade;
        }

        var offline = Child<UIOfflineEarning>(ui, "OfflineEarning");
        // The offline popup is linked to the tap-to-start title and the main menu.
        offline.start_title = tap_hold;
        offline.ui_mainmenu = menu;
        offline.anim = offline.gameObject.AddComponent<Animator>();
        offline.text_reward_amount = Label(offline.transform, "Reward");
        offline.text_reward_amount_2 = Label(offline.transform, "Reward2");
        offline.text_reward_amount_template = "+{0}";
        offline.group_view_ads = Obj("GroupViewAds", offline.transform);
        offline.text_ads_reward_amount = Label(offline.group_view_ads.transform, "AdsReward");
        // The view-ads button sits inside GroupViewAds, while the confirm button sits on the popup
        // itself.
        offline.button_view_ads = ButtonTo(offline.group_view_ads.transform, "OfflineAds", offline.InitViewAdsEarning);
        ButtonTo(offline.transform, "OfflineConfirm", offline.ConfirmReceiveOfflineEarning);

        var credit = Child<UICredit>(ui, "Credit");
        // The credits text and close button hang under CreditsPanel. Program.PopupShown treats
        // that animator object being active as the credits covering the screen.
        credit.anim = Child<Animator>(credit.transform, "CreditsPanel");
        Label(credit.anim.transform, "CreditsText", "Made by the Flip Runner team");
        ButtonTo(credit.anim.transform, "CreditsClose", credit.FuncClose);

        var setting = Child<UISetting>(ui, "Setting");
        setting.anim = setting.gameObject.AddComponent<Animator>();
        setting.ui_credit = credit;
        setting.ui_iap = iap;
        // Program.Slide finds these sliders by their object names, "Sound" and "Vibrate".
        setting.slider_sound = Child<Slider>(setting.transform, "Sound");
        setting.slider_vibrate = Child<Slider>(setting.transform, "Vibrate");
        setting.marker_button_purchase_noads = Obj("MarkerPurchase", setting.transform);
        ButtonTo(setting.transform, "SettingsPurchase", setting.PurchaseNoAds);
        ButtonTo(setting.transform, "SettingsRestore", setting.RestoreNoAds);
        ButtonTo(setting.transform, "Credits", setting.ShowCredit);
        ButtonTo(setting.transform, "SettingsClose", setting.Hide);
        // The Settings button sits in the HUD and opens the panel. Its reference is kept so the
        // tutorial can list it among the interfaces it hides.
        var settings_button = ButtonTo(hud, "Settings", setting.Show);

        var tutorial = Child<UITutorial>(ui, "Tutorial");
        tutorial.state = state;
        tutorial.control = control;
        tutorial.ui_interaction = interaction;
        tutorial.marker_hold_to_run = Child<Animator>(tutorial.transform, "HoldToRun");
        tutorial.marker_hold_to_spin = Child<Animator>(tutorial.transform, "HoldToSpin");
        tutorial.marker_release_tap = Child<Animator>(tutorial.transform, "ReleaseTap");
        // Unscaled time keeps the three tutorial markers animating even when Time.timeScale
        // changes.
        tutorial.marker_hold_to_run.updateMode = tutorial.marker_hold_to_spin.updateMode = tutorial.marker_release_tap.updateMode = AnimatorUpdateMode.UnscaledTime;
        tutorial.marker_covers = new[] { Obj("Cover", tutorial.transform) };
        tutorial.hidden_user_interfaces = new[] { settings_button.gameObject };

        // These assignments come last, because every referenced component must already exist.
        main.state = state;
        main.mc_control = control;
        main.mc_anim = anim;
        main.lighting_control = lighting;
        main.camera_control = camera_control;
        main.endless_stage_control = stage;
        main.time_control = time;
        main.score_control = score;
        main.ui_ingame_debug = debug;
        main.ui_ingame_interaction = interaction;
    }
}
