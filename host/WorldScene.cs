// Part of the start, which does Unity's part: the world shared by the Menu, Tutorial and Game scenes,
// built in code as the scene files would hold it — camera, canvas, the World with its parts, the
// prefabs it clones, the themes, and blank placeholder meshes and materials (sprites and clips come
// from Ui).
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Builds a scene's objects in code. Build makes the camera, world and canvas roots and fills the
/// World's fields with parts from the private builders. Each builder makes a child node, adds one
/// component and sets its numbers. Roots wait, inactive, in _roots until ActivateRoots. Meshes and
/// materials come from Assets, which keeps one object per name, so builders that ask for the same
/// name share it.
/// </summary>
public static class WorldScene
{
    /// <summary>Half the field's width: critters enter at -Size and escape at +Size.</summary>
    public const int Size = 18;

    /// <summary>
    /// Shared by the Nut prefabs and the Slingshot's Guide, so the guide's arc and the nuts' flight
    /// use one gravity value and cannot drift apart.
    /// </summary>
    private const float NutGravity = -10.0f;

    /// <summary>
    /// Roots made by Root, plus the canvas that Build adds by hand, in creation order.
    /// ActivateRoots empties it, so each batch of roots wakes exactly once.
    /// </summary>
    private static readonly List<GameObject> _roots = new List<GameObject>();

    /// <summary>The screen-sized canvas of the scene being built; all UI goes under it.</summary>
    public static RectTransform Canvas { get; private set; }

    /// <summary>
    /// Builds the main Camera (with CameraScaler), the World of the given type with all its parts and
    /// prefabs, and the Canvas. Everything sits under roots kept inactive until the scene's builder
    /// returns (the Runner then calls ActivateRoots), so Awake sees every field set.
    /// </summary>
    public static World Build(WorldType type)
    {
        // The camera root comes first in _roots, so on activation it wakes before the World root
        // made below.
        var camera = Root("Main Camera");
        // The canvas is made with new GameObject rather than Root. That keeps it out of _roots
        // until the end of Build, so it wakes after the world.
        var canvasRoot = new GameObject("Canvas");
        canvasRoot.SetActive(false);
        // Canvas is static and is replaced on every Build, so it points at the canvas of the scene
        // built most recently.
        Canvas = canvasRoot.AddComponent<RectTransform>();
        canvasRoot.AddComponent<CanvasFit>();
        // The camera's CameraScaler gets this canvas's RectTransform. The canvas must exist before
        // BuildCamera runs.
        BuildCamera(camera, Canvas);

        var root = Root("World");
        root.AddComponent<AudioSource>();
        var world = root.AddComponent<World>();
        world.type = type;
        // The same Size constant that bounds the field; the ground's width below is derived from
        // it.
        world.size = Size;
        world.maxLives = 9;
        world.startingLives = 3;
        world.groundMaterial = Assets.Material("Ground");
        // Model gives a 4-vertex placeholder at local (0, -2, 2) with the Toon material. Only its
        // MeshRenderer is kept. The dedicated Ground material is stored separately in
        // groundMaterial.
        world.ground = Model("Ground", root.transform, "Ground", 4, 0.0f, -2.0f, 2.0f).GetComponent<MeshRenderer>();
        // With Size 18 the ground is 72 units wide, twice the span from -Size to +Size.
        world.ground.transform.localScale = new Vector3(4.0f * Size, 4.0f, 1.0f);
        world.sun = Node("Sun", root.transform, 0.0f, 30.0f, -10.0f).AddComponent<Light>();
        world.volume = Node("PostProcess", root.transform).AddComponent<Volume>();
        // A fresh VolumeProfile with one Bloom override is made per Build, so no other scene
        // shares it.
        world.volume.profile = new VolumeProfile { name = "PostProcessProfile" };
        world.volume.profile.components.Add(new Bloom { name = "Bloom" });
        world.themes = Themes();
        world.flowerWeather = Weather("FlowerWeather", root.transform);
        world.rainWeather = Weather("RainWeather", root.transform);
        world.snowWeather = Weather("SnowWeather", root.transform);
        world.pauseAction = new InputAction("Pause", "<Keyboard>/escape");
        world.startSound = Ui.Clip("RoundStart", 1.2f);
        world.lifeSound = Ui.Clip("LifeLost", 0.8f);
        world.fadeColor = Color.black;
        world.fadeAlpha = 1.0f;
        world.fadeTime = 1.0f;

        // These builders each make a child of the World root. Their order only sets the children's
        // order, except that BuildSlingshot needs the Obstacles made just above.
        world.backdrop = BuildBackdrop(root.transform);
        world.clouds = BuildClouds(root.transform);
        world.obstacles = BuildObstacles(root.transform);
        world.critters = BuildCritters(root.transform);
        world.flowers = BuildFoliage("Flowers", root.transform, -0.6f, 3, 5, 7, 9);
        world.grass = BuildFoliage("Grass", root.transform, -1.2f, 3, 4, 6, 8);
        world.slingshot = BuildSlingshot(root.transform, world.obstacles);
        world.music = BuildMusic(root.transform);
        // Only the Menu world skips BuildPowerups, so world.powerups is left unset there. The
        // Tutorial and Game worlds both get it.
        if (type != WorldType.Menu)
        {
            world.powerups = BuildPowerups(root.transform);
        }

        // The canvas wakes last, after the world its UI points at.
        _roots.Add(canvasRoot);
        return world;
    }

    /// <summary>A scene root GameObject, inactive until the builder returns.</summary>
    public static GameObject Root(string name)
    {
        // Deactivated before anything is added to it, so components added to its tree later do not
        // Awake until ActivateRoots.
        var go = new GameObject(name);
        go.SetActive(false);
        _roots.Add(go);
        return go;
    }

    /// <summary>Wakes the roots built since the last call, in the order they were made.</summary>
    public static void ActivateRoots()
    {
        // The list is copied and cleared before any object wakes. A Root made during activation,
        // for example from an Awake, then joins the next batch instead of changing the collection
        // being walked.
        var roots = _roots.ToArray();
        _roots.Clear();
        foreach (var go in roots)
        {
            // Unity's bool check on a GameObject is false once it is destroyed, so roots destroyed
            // before activation are skipped.
            if (go)
            {
                go.SetActive(true);
            }
        }
    }

    private static void BuildCamera(GameObject go, RectTransform canvas)
    {
        // Starts at orthographic size 9 and a height of 9; the CameraScaler below gets the same 9
        // as targetSize.
        go.transform.position = new Vector3(0.0f, 9.0f, -10.0f);
        var camera = go.AddComponent<Camera>();
        camera.orthographicSize = 9.0f;
        var scaler = go.AddComponent<CameraScaler>();
        scaler.canvasTransform = canvas;
        // The reference size is taken from CanvasFit, so the camera and canvas scale against the
        // same 1920 by 1080 reference.
        scaler.targetScreenSize = new Vector2(CanvasFit.ReferenceWidth, CanvasFit.ReferenceHeight);
        scaler.targetSize = 9.0f;
        scaler.maxSize = 16.0f;
        scaler.offsetRange = new Vector2(0.0f, -4.0f);
        scaler.uiRange = Vector2.zero;
        scaler.aspectRange = new Vector2(0.5625f, 2.0f);
        scaler.maxUpdateRate = 0.1f;
    }

    /// <summary>
    /// Hill, tree, clutter and skyline materials are looked up by name. The City theme's skyline
    /// meshes reuse the names "Skyline" and "SkylineGlow", but meshes and materials are cached
    /// separately.
    /// </summary>
    private static Backdrop BuildBackdrop(Transform parent)
    {
        var backdrop = Node("Backdrop", parent).AddComponent<Backdrop>();
        backdrop.vertexCount = 80;
        backdrop.minimumHeight = -4.0f;
        backdrop.depthScale = 6.0f;
        backdrop.hillMaterial = Assets.Material("Hills");
        backdrop.treeOffset = new Vector2(-1.0f, -0.2f);
        backdrop.treeOffsetMax = 9.0f;
        backdrop.treeOffsetLayer = 0.4f;
        backdrop.treeScaleLayer = 0.25f;
        backdrop.treeMaterial = Assets.Material("Trees");
        backdrop.clutterDepth = 3.0f;
        backdrop.clutterMaterial = Assets.Material("Clutter");
        backdrop.skylineDepth = 40.0f;
        backdrop.skylineMaterial = Assets.Material("Skyline");
        backdrop.skylineGlowMaterial = Assets.Material("SkylineGlow");
        return backdrop;
    }

    private static Clouds BuildClouds(Transform parent)
    {
        var clouds = Node("Clouds", parent).AddComponent<Clouds>();
        clouds.xBuffer = 6.0f;
        clouds.zRange = new Vector2(25.0f, 45.0f);
        clouds.material = Assets.Material("Clouds");
        // Three cloud meshes with 8, 12 and 16 vertices.
        clouds.meshes = new[] { Assets.Mesh("CloudSmall", 8), Assets.Mesh("CloudMedium", 12), Assets.Mesh("CloudLarge", 16) };
        return clouds;
    }

    /// <summary>Grass or flowers: one instanced batch whose mesh and count follow the quality level.</summary>
    private static Grass BuildFoliage(string name, Transform parent, float z, params int[] vertices)
    {
        var grass = Node(name, parent).AddComponent<Grass>();
        // With Size 18 the foliage strip is 20 wide.
        grass.width = Size + 2.0f;
        grass.rotation = new Vector2(-8.0f, 8.0f);
        grass.zDepth = z;
        grass.materialNormal = Assets.Material(name);
        grass.materialLow = Assets.Material(name + "Low");
        // There is one mesh per quality level, named name plus the level, for example
        // "FlowersVeryLow". The vertices array must have at most four entries, because levels has
        // four names. Both calls pass exactly four.
        grass.mesh = new Mesh[vertices.Length];
        string[] levels = { "VeryLow", "Low", "Medium", "High" };
        for (int i = 0; i < vertices.Length; i++)
        {
            grass.mesh[i] = Assets.Mesh(name + levels[i], vertices[i]);
        }
        // These four-entry tables line up with the four levels named above.
        grass.qualityScale = new[] { 0.25f, 0.5f, 0.75f, 1.0f };
        grass.qualityScaleMobile = new[] { 0.1f, 0.25f, 0.5f, 0.75f };
        grass.clusterSizeScale = new[] { 0.5f, 0.75f, 1.0f, 1.0f };
        grass.clusterRadiusScale = new[] { 1.5f, 1.25f, 1.0f, 1.0f };
        return grass;
    }

    private static ParticleSystem Weather(string name, Transform parent)
    {
        // Each weather system is an empty ParticleSystem at local (0, 20, -1). Build makes three
        // of them, one per weather kind.
        return Node(name, parent, 0.0f, 20.0f, -1.0f).AddComponent<ParticleSystem>();
    }

    private static Music BuildMusic(Transform parent)
    {
        var go = Node("Music", parent);
        var music = go.AddComponent<Music>();
        music.clip = Ui.Clip("MusicTheme", 95.0f);
        // Two AudioSources on separate child nodes of the Music object.
        music.sources = new[]
        {
            Node("MusicSourceA", go.transform).AddComponent<AudioSource>(),
            Node("MusicSourceB", go.transform).AddComponent<AudioSource>()
        };
        music.blend = 2.0f;
        music.volume = 0.7f;
        music.fade = 1.5f;
        return music;
    }

    private static Obstacles BuildObstacles(Transform parent)
    {
        var obstacles = Node("Obstacles", parent).AddComponent<Obstacles>();
        obstacles.puddleMaxSpeed = 0.5f;
        obstacles.puddleSlow = 0.6f;
        obstacles.sandwichWidth = 4;
        obstacles.poolSize = 3;
        // Two definitions, one per ObstacleType used by the nuts: Puddle and Wall.
        obstacles.definitions = new[]
        {
            new ObstacleDefinition { prefab = ObstaclePrefab(ObstacleType.Puddle, "Puddle"), thickness = new Vector2Int(-3, 3), depth = 0.9f, duration = 10.0f },
            new ObstacleDefinition { prefab = ObstaclePrefab(ObstacleType.Wall, "Wall"), thickness = new Vector2Int(0, 1), depth = 0.9f, duration = 8.0f }
        };
        return obstacles;
    }

    private static GameObject ObstaclePrefab(ObstacleType type, string name)
    {
        // Show is called with a null mesh, so the MeshFilter starts empty and the obstacle's
        // visible shape comes from the meshes list set below.
        var go = Ui.Prefab(name, false);
        Show(go, null, 0);
        var obstacle = go.AddComponent<Obstacle>();
        obstacle.type = type;
        obstacle.enterScaleX = new Vector2(0.2f, 1.0f);
        obstacle.enterScaleY = new Vector2(0.0f, 1.0f);
        obstacle.enterTime = new Vector2(0.2f, 0.3f);
        obstacle.exitScaleX = new Vector2(0.2f, 1.0f);
        obstacle.exitScaleY = new Vector2(0.0f, 1.0f);
        obstacle.exitTime = new Vector2(0.4f, 0.6f);
        // Two 12-vertex variants per obstacle, for example "PuddleA" and "PuddleB".
        obstacle.meshes = new[] { Assets.Mesh(name + "A", 12), Assets.Mesh(name + "B", 12) };
        return go;
    }

    private static Critters BuildCritters(Transform parent)
    {
        var critters = Node("Critters", parent).AddComponent<Critters>();
        // Five ground critters; only the Chicken passes bird as true. The roller, flier and jumper
        // below are separate prefabs.
        critters.critterPrefabs = new[]
        {
            CritterPrefab("Chicken", 1, 1.3f, 0.0f, true),
            CritterPrefab("Fox", 2, 2.0f, 0.3f),
            CritterPrefab("Mole", 1, 1.0f, 0.0f),
            CritterPrefab("Squirrel", 1, 1.2f, 0.2f),
            CritterPrefab("Hare", 2, 1.6f, 0.2f)
        };
        critters.rollerPrefab = CritterPrefab("Armadillo", 3, 2.2f, 0.5f);
        critters.flierPrefab = FlierPrefab("Crow");
        critters.jumperPrefab = JumperPrefab("Frog");
        // These names reuse the Assets cache. "ParachuteRed" is also the default mesh on each
        // CritterPrefab's Parachute model, so both refer to the same Mesh object.
        critters.parachutes = new[] { Assets.Mesh("ParachuteRed", 10), Assets.Mesh("ParachuteBlue", 10), Assets.Mesh("ParachutePatched", 10) };
        critters.poolSize = 4;
        critters.maxCount = 8;
        critters.depth = 0.1f;
        critters.fallHeight = new Vector2(12.0f, 15.0f);
        critters.fallPosition = new Vector2(-6.0f, 2.0f);
        critters.fallPositionGain = new Vector2(0.05f, 0.1f);
        critters.spawnRateBase = new Vector2(2.5f, 5.0f);
        critters.spawnRateGain = new Vector2(-0.05f, -0.1f);
        critters.spawnRateLimit = new Vector2(0.8f, 1.6f);
        critters.fallProbability = new Vector2(0.15f, 0.5f);
        critters.fallProbabilityGain = 0.01f;
        critters.bonusScoreRange = new Vector2Int(10, 60);
        critters.bonusRateBase = new Vector2(12.0f, 20.0f);
        critters.bonusRateGain = new Vector2(-0.5f, -1.0f);
        critters.bonusRateLimit = new Vector2(6.0f, 10.0f);
        critters.bonusFlierHeight = new Vector2(5.0f, 9.0f);
        critters.dyingTimeout = 1.5f;
        critters.speedScaleBase = new Vector2(0.8f, 1.2f);
        critters.speedScaleGain = new Vector2(0.01f, 0.015f);
        return critters;
    }

    /// <summary>The parts every creature has: animator, sound, collider, body, score popup, particles.</summary>
    private static GameObject Creature(string name, out GameObject[] body, out TextMeshProUGUI scoreText, out ParticleSystem particles)
    {
        // Every creature starts from a Ui prefab, with an Animator, AudioSource, sphere collider
        // and Rigidbody added in that order.
        var go = Ui.Prefab(name, false);
        go.AddComponent<Animator>();
        go.AddComponent<AudioSource>();
        var collider = go.AddComponent<SphereCollider>();
        // Centre 0.8 and radius 0.8 make the sphere reach from the creature's feet at y 0 up to y
        // 1.6.
        collider.center = new Vector3(0.0f, 0.8f, 0.0f);
        collider.radius = 0.8f;
        go.AddComponent<Rigidbody>();
        // The body and head meshes are named after the creature, for example "FoxBody" and
        // "FoxHead". NutPrefab's Operator reuses "SquirrelBody" and gets the same cached mesh.
        body = new[]
        {
            Model("Body", go.transform, name + "Body", 12, 0.0f, 0.6f).gameObject,
            Model("Head", go.transform, name + "Head", 10, 0.0f, 1.4f).gameObject
        };
        // The popup text starts empty and sits 2.5 units above the creature's origin.
        scoreText = Ui.Text("ScoreText", go.transform, "", 40.0f, false);
        Ui.Rect(scoreText).anchoredPosition = new Vector2(0.0f, 2.5f);
        // The out parameters hand these parts back, so the Critter, Flier and Jumper builders can
        // assign them to their own fields.
        particles = Node("DeathParticles", go.transform, 0.0f, 0.8f).AddComponent<ParticleSystem>();
        particles.duration = 1.0f;
        return go;
    }

    private static Gradient ScoreColors()
    {
        // Each call makes a new Gradient, so every creature prefab owns its own. Assets.Gradient
        // places the three colours at times 0, 0.5 and 1.
        return Assets.Gradient(Assets.Hex("FFFFFF"), Assets.Hex("FFC23A"), Assets.Hex("FF5A2A"));
    }

    private static AudioClip[] DeathSounds(string name)
    {
        // Two hit clips per creature, named after it, for example "FoxHit1" and "FoxHit2".
        return new[] { Ui.Clip(name + "Hit1", 0.5f), Ui.Clip(name + "Hit2", 0.5f) };
    }

    private static GameObject CritterPrefab(string name, int points, float walkSpeed, float slowResistance, bool bird = false)
    {
        var go = Creature(name, out var body, out var scoreText, out var particles);
        var critter = go.AddComponent<Critter>();
        critter.walkSpeed = walkSpeed;
        critter.fallSpeed = 2.5f;
        critter.parachuteSpeed = 2.0f;
        critter.parachuteRotationSpeed = 25.0f;
        critter.parachuteHeight = new Vector2(0.6f, 2.8f);
        critter.parachuteAngle = new Vector2(-12.0f, 12.0f);
        critter.targetHeight = 0.0f;
        critter.slowResistance = slowResistance;
        // Hat, scarf and boots get a null mesh. They are empty slots with the Toon material,
        // placed at the heights the operator's slots also use: 2.0, 1.1 and boot offsets of ±0.3
        // in x.
        critter.hat = Model("Hat", go.transform, null, 0, 0.0f, 2.0f);
        critter.scarf = Model("Scarf", go.transform, null, 0, 0.0f, 1.1f);
        critter.boots = new[] { Model("BootLeft", go.transform, null, 0, -0.3f), Model("BootRight", go.transform, null, 0, 0.3f) };
        // The parachute and goggles have meshes but are deactivated here, so the prefab is saved
        // with them hidden.
        critter.parachute = Model("Parachute", go.transform, "ParachuteRed", 10, 0.0f, 2.8f);
        critter.parachute.gameObject.SetActive(false);
        critter.goggles = Model("Goggles", go.transform, "Goggles", 8, 0.0f, 1.5f).gameObject;
        critter.goggles.SetActive(false);
        critter.bodyParts = body;
        critter.deathParticles = particles;
        critter.scoreText = scoreText;
        critter.scoreSize = new Vector2(40.0f, 80.0f);
        critter.scoreColor = ScoreColors();
        critter.scoreSpeed = 1.5f;
        critter.scoreFade = 1.0f;
        critter.points = points;
        critter.bird = bird;
        critter.deathSounds = DeathSounds(name);
        critter.deathMinimal = new[] { Ui.Clip("Pop", 0.3f) };
        return go;
    }

    private static GameObject FlierPrefab(string name)
    {
        var go = Creature(name, out var body, out var scoreText, out var particles);
        var flier = go.AddComponent<Flier>();
        flier.flySpeed = 2.5f;
        flier.hat = Model("Hat", go.transform, null, 0, 0.0f, 2.0f);
        flier.scarf = Model("Scarf", go.transform, null, 0, 0.0f, 1.1f);
        flier.bodyParts = body;
        flier.deathParticles = particles;
        flier.scoreText = scoreText;
        flier.scoreSize = new Vector2(40.0f, 80.0f);
        flier.scoreColor = ScoreColors();
        flier.scoreSpeed = 1.5f;
        flier.scoreFade = 1.0f;
        // The flier, unlike CritterPrefab, has a fixed score of 5 and no boots, parachute or
        // goggles.
        flier.points = 5;
        flier.deathSounds = DeathSounds(name);
        flier.deathMinimal = new[] { Ui.Clip("Pop", 0.3f) };
        return go;
    }

    private static GameObject JumperPrefab(string name)
    {
        var go = Creature(name, out var body, out var scoreText, out var particles);
        var jumper = go.AddComponent<Jumper>();
        jumper.baseSpeed = new Vector2(2.0f, 8.0f);
        jumper.jumpDelay = 0.6f;
        jumper.landThreshold = -4.0f;
        jumper.gravity = -12.0f;
        jumper.targetHeight = 0.0f;
        jumper.hat = Model("Hat", go.transform, null, 0, 0.0f, 2.0f);
        jumper.scarf = Model("Scarf", go.transform, null, 0, 0.0f, 1.1f);
        jumper.boots = new[] { Model("BootLeft", go.transform, null, 0, -0.3f), Model("BootRight", go.transform, null, 0, 0.3f) };
        jumper.bodyParts = body;
        jumper.deathParticles = particles;
        jumper.scoreText = scoreText;
        jumper.scoreSize = new Vector2(40.0f, 80.0f);
        jumper.scoreColor = ScoreColors();
        jumper.scoreSpeed = 1.5f;
        jumper.scoreFade = 1.0f;
        // The jumper's score is fixed at 4, and it uses its own gravity of -12 rather than
        // NutGravity.
        jumper.points = 4;
        jumper.deathSounds = DeathSounds(name);
        jumper.deathMinimal = new[] { Ui.Clip("Pop", 0.3f) };
        return go;
    }

    private static Slingshot BuildSlingshot(Transform parent, Obstacles obstacles)
    {
        // The slingshot sits at x -12, inside the field's left half, which ends at -Size, -18.
        var go = Node("Slingshot", parent, -12.0f, 0.0f, 0.4f);
        var slingshot = go.AddComponent<Slingshot>();
        slingshot.velocityRange = new Vector2(4.0f, 13.0f);
        slingshot.velocityGain = 8.0f;
        slingshot.drawGain = 1.0f;
        slingshot.depth = 0.4f;
        slingshot.poolSize = 3;
        // The probabilities add up to 1.0. Acorn gets 3 bounces and Walnut, Coconut and Pistachio
        // 1 each. Only Pistachio has a non-zero explosion, so in NutPrefab only its endClip is
        // "Explosion".
        slingshot.nutDefinitions = new[]
        {
            new NutDefinition { prefab = NutPrefab(NutType.Acorn, 3, ObstacleType.Count, 0.0f), probability = 0.4f },
            new NutDefinition { prefab = NutPrefab(NutType.Walnut, 1, ObstacleType.Wall, 0.0f), probability = 0.2f },
            new NutDefinition { prefab = NutPrefab(NutType.Coconut, 1, ObstacleType.Puddle, 0.0f), probability = 0.2f },
            new NutDefinition { prefab = NutPrefab(NutType.Pistachio, 1, ObstacleType.Count, 5.0f), probability = 0.2f }
        };
        slingshot.obstacles = obstacles;
        Model("Frame", go.transform, "SlingshotFrame", 16);
        Model("Operator", go.transform, "SquirrelBody", 12, -1.2f, 0.6f);
        // The band and the pouch are children of the Sling node, so they follow the animated bone.
        slingshot.animationBone = Node("Sling", go.transform, 0.0f, 2.5f);
        Model("Band", slingshot.animationBone.transform, "SlingBand", 8);
        // nutBone is a child of animationBone, so a nut placed on it moves with the sling.
        slingshot.nutBone = Node("Pouch", slingshot.animationBone.transform);
        slingshot.fireOffset = new Vector3(0.0f, 0.5f, 0.0f);
        slingshot.baseAngle = 0.0f;
        slingshot.drawAngleScale = -3.0f;
        slingshot.fireSpeed = 40.0f;
        slingshot.fireTimeout = 0.25f;
        // The Guide needs a LineRenderer on the same object, so it is added before the Guide.
        var guide = Node("Guide", go.transform);
        guide.AddComponent<LineRenderer>();
        slingshot.guide = guide.AddComponent<Guide>();
        slingshot.guide.resolution = 24;
        slingshot.guide.depth = 0.4f;
        slingshot.guide.time = 0.1f;
        // This is the same constant that NutPrefab gives each nut.
        slingshot.guide.gravity = NutGravity;
        // The operator's empty slots sit at x -1.2, the Operator body's x, at the same heights as
        // a critter's hat, scarf and goggles.
        slingshot.hat = Model("OperatorHat", go.transform, null, 0, -1.2f, 2.0f);
        slingshot.scarf = Model("OperatorScarf", go.transform, null, 0, -1.2f, 1.1f);
        slingshot.goggles = Model("OperatorGoggles", go.transform, null, 0, -1.2f, 1.5f);
        return slingshot;
    }

    private static GameObject NutPrefab(NutType type, int bounces, ObstacleType obstacle, float explosion)
    {
        // The enum name is used as the prefab name and the mesh name, for example "Acorn", with
        // "AcornShard" for fragments and "AcornCrack" for the end clip.
        string name = type.ToString();
        var go = Ui.Prefab(name, false);
        go.AddComponent<AudioSource>();
        var nut = go.AddComponent<Nut>();
        nut.type = type;
        nut.nutRadius = 0.3f;
        nut.nutMesh = Model("Whole", go.transform, name, 10).GetComponent<MeshRenderer>();
        // Three fragment renderers share one shard mesh and start inactive, so only the whole nut
        // shows at first.
        nut.nutFragments = new MeshRenderer[3];
        for (int i = 0; i < nut.nutFragments.Length; i++)
        {
            nut.nutFragments[i] = Model("Fragment" + i, go.transform, name + "Shard", 5).GetComponent<MeshRenderer>();
            nut.nutFragments[i].gameObject.SetActive(false);
        }
        nut.nutFragmentMaterial = Assets.Material("NutFragments");
        nut.nutParticles = Node("Particles", go.transform).AddComponent<ParticleSystem>();
        nut.nutParticles.duration = 1.0f;
        nut.nutObstacle = obstacle;
        nut.nutExplosion = explosion;
        nut.baseline = 0.3f;
        nut.gravity = NutGravity;
        nut.loss = 0.6f;
        nut.timeScale = 1.0f;
        nut.expireTime = 1.5f;
        nut.expireFadetime = 0.75f;
        nut.expireVelocity = new Vector2(-2.0f, 2.0f);
        nut.angularVelocity = new Vector2(-540.0f, 540.0f);
        nut.maxBounces = bounces;
        // A nut with an explosion above zero gets the shared "Explosion" clip. Any other nut gets
        // its own crack clip.
        nut.endClip = Ui.Clip(explosion > 0.0f ? "Explosion" : name + "Crack", 0.6f);
        nut.bounceClip = Ui.Clip("Bounce", 0.2f);
        return go;
    }

    private static Powerups BuildPowerups(Transform parent)
    {
        var powerups = Node("Powerups", parent).AddComponent<Powerups>();
        // Three definitions, one per PowerupType built here. Each prefab's mesh shares its name,
        // for example "LifePowerup".
        powerups.definitions = new[]
        {
            new PowerupDefinition { prefab = PowerupPrefab(PowerupType.Life, "LifePowerup") },
            new PowerupDefinition { prefab = PowerupPrefab(PowerupType.Death, "KillAllPowerup") },
            new PowerupDefinition { prefab = PowerupPrefab(PowerupType.Clock, "ClockPowerup") }
        };
        // A pool of 1 with maxCount 2.
        powerups.poolSize = 1;
        powerups.spawnX = new Vector2(-6.0f, 12.0f);
        powerups.spawnY = new Vector2(13.0f, 15.0f);
        powerups.depth = 0.4f;
        powerups.spawnTimeout = new Vector2(10.0f, 20.0f);
        powerups.probability = 0.1f;
        powerups.maxCount = 2;
        return powerups;
    }

    private static GameObject PowerupPrefab(PowerupType type, string name)
    {
        var go = Ui.Prefab(name, false);
        // Unlike obstacles, powerups get a 12-vertex mesh named after the prefab.
        Show(go, name, 12);
        var collider = go.AddComponent<SphereCollider>();
        collider.radius = 1.0f;
        go.AddComponent<Rigidbody>();
        // Each powerup's AudioSource already holds its activation clip, named prefab name plus
        // "Activated".
        go.AddComponent<AudioSource>().clip = Ui.Clip(name + "Activated", 0.8f);
        var powerup = go.AddComponent<Powerup>();
        powerup.type = type;
        // The Parachute model is placed at local y 1.5, matching parachutePosition set below.
        powerup.parachute = Model("Parachute", go.transform, "ParachuteStriped", 10, 0.0f, 1.5f).gameObject;
        powerup.activated = Node("Activated", go.transform).AddComponent<ParticleSystem>();
        powerup.activated.duration = 1.0f;
        powerup.minHeight = 0.0f;
        powerup.fallSpeed = 1.0f;
        powerup.activeFallSpeed = 2.0f;
        powerup.timeout = 3.0f;
        powerup.parachutePosition = new Vector3(0.0f, 1.5f, 0.0f);
        powerup.parachuteRotationSpeed = 20.0f;
        powerup.parachuteAngle = new Vector2(-15.0f, 15.0f);
        return go;
    }

    private static Theme[] Themes()
    {
        // Each theme is built in three steps: Theme sets the shared numbers, Paint sets the
        // colours and sun, and Dress sets the meshes. Fields set after Dress replace the shared
        // defaults, for example spring's flowerCount of 80 over the default 40.
        var classic = Theme(ThemeType.Classic, ThemeWeatherType.None, false);
        Paint(classic, "8FD3F4", "FFFFFF", "DDE8F0", "6DBE45", "2F6B2A", "3C8D2F", "1E4D1A", "FFE066", "5FAE3E", "7A5230", 6500.0f, 1.0f);
        Dress(classic, new[] { "TreeOak", "TreeRound" }, "Rock", "Bush", "Stump", "Windmill", "HatCap", "ScarfRed", "BootBrown", "GogglesAviator");

        var spring = Theme(ThemeType.Spring, ThemeWeatherType.Flower, false);
        Paint(spring, "B5E2F7", "FFFFFF", "F4E1EC", "8FD16A", "4E8F3A", "F4B6C8", "C7708E", "FF8FB1", "7CC35A", "6B4A2B", 6000.0f, 1.1f);
        Dress(spring, new[] { "TreeBlossom", "TreeRound" }, "Tulips", "Bush", "Beehive", "Maypole", "HatFlower", "ScarfPink", "BootGreen", "GogglesPink");
        spring.flowerCount = 80;

        var autumn = Theme(ThemeType.Autumn, ThemeWeatherType.Rainy, false);
        Paint(autumn, "A7B4BE", "D9D9D9", "8C959C", "C8853A", "7A4A22", "E0772B", "8E3B17", "F2A33A", "A8A24A", "5A3A20", 5200.0f, 0.8f);
        Dress(autumn, new[] { "TreeAutumn", "TreeBare" }, "Pumpkin", "LeafPile", "Stump", "Scarecrow", "HatRain", "ScarfOrange", "BootRubber", "GogglesAviator");
        autumn.flowerCount = 20;

        var winter = Theme(ThemeType.Winter, ThemeWeatherType.Snowy, false);
        Paint(winter, "DCEAF4", "FFFFFF", "C9D6E0", "F4F8FB", "B8C8D6", "3E6B57", "24453A", "FFFFFF", "DDE6EC", "9AA8B4", 8000.0f, 0.9f);
        Dress(winter, new[] { "TreePine", "TreeSnowPine" }, "Snowdrift", "IceRock", "Sled", "Snowman", "HatBeanie", "ScarfWool", "BootFur", "GogglesSki");
        winter.flowerCount = 0;

        // Night is the only theme here built with bloom set to true.
        var night = Theme(ThemeType.Night, ThemeWeatherType.None, true);
        Paint(night, "14213D", "3A4A6B", "1C2841", "243B55", "101C2C", "1F3D2B", "0D1F15", "FFF3B0", "2E5A3A", "1C2E22", 9000.0f, 0.25f);
        Dress(night, new[] { "TreeOak", "TreePine" }, "Rock", "Lantern", "Stump", "Observatory", "HatNightcap", "ScarfBlue", "BootBrown", "GogglesNight");
        night.cloudCount = 4;

        var city = Theme(ThemeType.City, ThemeWeatherType.None, false);
        Paint(city, "9CC7E6", "FFFFFF", "D0D8E0", "8DA36B", "55654A", "5E8C4A", "34522A", "FFD166", "7FA35A", "6E6E6E", 6200.0f, 1.0f);
        Dress(city, new[] { "TreeStreet" }, "Bench", "Lamp", "Hydrant", "Fountain", "HatHelmet", "ScarfStriped", "BootSneaker", "GogglesSwim");
        // Set after Paint, which gave skylineColor the far-hill colour. This value replaces it for
        // City only.
        city.skylineColor = Assets.Hex("5B6C80");
        city.skylineMesh = Assets.Mesh("Skyline", 64);
        city.skylineGlowMesh = Assets.Mesh("SkylineGlow", 32);

        // The array order matches the order in which the themes are built.
        return new[] { classic, spring, autumn, winter, night, city };
    }

    /// <summary>A theme with the numbers every theme shares; Paint and Dress give it its look.</summary>
    private static Theme Theme(ThemeType type, ThemeWeatherType weather, bool bloom)
    {
        // The per-theme look is absent here. Colours and meshes stay unset until Paint and Dress
        // fill them in.
        return new Theme
        {
            type = type,
            name = type.ToString(),
            weather = weather,
            bloom = bloom,
            enabled = true,
            hillA = new Vector2(0.5f, 2.0f),
            hillB = new Vector2(0.05f, 0.2f),
            hillC = new Vector2(1.0f, 3.0f),
            hillD = new Vector2(-20.0f, 20.0f),
            hillE = new Vector2(-0.01f, 0.01f),
            hillScale = 1.5f,
            hillLayers = 3,
            treeCount = new Vector2Int(4, 10),
            treeScale = new Vector2(0.8f, 1.4f),
            treeProbability = 0.12f,
            treeGap = 3,
            treeBlend = 0.3f,
            grassCount = 240,
            grassScale = new Vector2(0.6f, 1.2f),
            grassClusterSize = new Vector2Int(6, 16),
            grassClusterRadius = new Vector2Int(1, 3),
            grassClusterStretch = new Vector2(0.8f, 1.3f),
            flowerCount = 40,
            flowerScale = new Vector2(0.5f, 0.9f),
            flowerClusterSize = new Vector2Int(2, 6),
            flowerClusterRadius = new Vector2(0.5f, 1.5f),
            flowerClusterStretch = new Vector2(0.9f, 1.2f),
            clutterMax = 8,
            clutterBase = 0.05f,
            clutterIncrement = 0.03f,
            clutterGap = 3,
            cloudCount = 7,
            cloudSpeed = new Vector2(0.3f, 0.8f),
            cloudScale = new Vector2(1.0f, 3.0f),
            cloudRange = new Vector2(11.0f, 17.0f),
            critterHatProbability = 0.3f,
            critterScarfProbability = 0.25f,
            critterBootProbability = 0.2f
        };
    }

    private static void Paint(Theme theme, string sky, string cloudNear, string cloudFar, string hillNear, string hillFar,
        string treeNear, string treeFar, string flower, string grass, string groundBottom, float kelvin, float intensity)
    {
        theme.skyColor = Assets.Hex(sky);
        // skylineColor defaults to the far-hill colour. City overwrites it after this call.
        theme.skylineColor = Assets.Hex(hillFar);
        theme.cloudGradient = Assets.Gradient(Assets.Hex(cloudNear), Assets.Hex(cloudFar));
        theme.hillGradient = Assets.Gradient(Assets.Hex(hillNear), Assets.Hex(hillFar));
        theme.treeGradient = Assets.Gradient(Assets.Hex(treeNear), Assets.Hex(treeFar));
        // Three grass tints: the grass colour, the near-hill colour, and the grass colour
        // multiplied by 0.85. Unity's Color times float scales all four channels, so the third
        // also has an alpha of 0.85.
        theme.grassColors = new[] { Assets.Hex(grass), Assets.Hex(hillNear), Assets.Hex(grass) * 0.85f };
        theme.flowerColor = Assets.Hex(flower);
        // The ground's top uses the same grass colour as grassColors.
        theme.groundTopColor = Assets.Hex(grass);
        theme.groundBottomColor = Assets.Hex(groundBottom);
        theme.sunTemperature = kelvin;
        theme.sunIntensity = intensity;
    }

    /// <summary>Trees, three kinds of clutter plus one unique landmark, and the critters' outfits.</summary>
    private static void Dress(Theme theme, string[] trees, string clutterA, string clutterB, string clutterC, string landmark,
        string hat, string scarf, string boot, string goggles)
    {
        // Each tree name becomes a 12-vertex mesh, in the order given.
        theme.treeMeshes = System.Array.ConvertAll(trees, tree => Assets.Mesh(tree, 12));
        // Four entries with classifications 0 to 3. The three clutter kinds get a minimum of -100.
        // The landmark gets 8, a size of 4 and unique set to true.
        theme.clutterMeshes = new[]
        {
            new MeshInfo { mesh = Assets.Mesh(clutterA, 8), size = 2, classification = 0, minimum = -100.0f, depth = 0.0f },
            new MeshInfo { mesh = Assets.Mesh(clutterB, 10), size = 2, classification = 1, minimum = -100.0f, depth = 0.5f },
            new MeshInfo { mesh = Assets.Mesh(clutterC, 6), size = 1, classification = 2, minimum = -100.0f, depth = 0.2f },
            new MeshInfo { mesh = Assets.Mesh(landmark, 24), size = 4, classification = 3, minimum = 8.0f, depth = 2.0f, unique = true }
        };
        // Two hat meshes per theme: the named hat and a "Small" variant.
        theme.critterHatMeshes = new[] { Assets.Mesh(hat, 8), Assets.Mesh(hat + "Small", 8) };
        theme.critterScarfMeshes = new[] { Assets.Mesh(scarf, 8) };
        theme.critterBootMeshes = new[] { Assets.Mesh(boot, 6) };
        theme.critterGoggleMeshes = new[] { Assets.Mesh(goggles, 8) };
    }

    private static GameObject Node(string name, Transform parent, float x = 0.0f, float y = 0.0f, float z = 0.0f)
    {
        var go = new GameObject(name);
        // Passing false keeps the new object's local transform as is, so the localPosition set
        // next is relative to the parent.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>An object drawn with a mesh (none: an empty slot the game fills, e.g. a hat).</summary>
    public static MeshFilter Model(string name, Transform parent, string mesh, int vertices, float x = 0.0f, float y = 0.0f, float z = 0.0f)
    {
        // A null mesh name gives a MeshFilter with no mesh but a MeshRenderer with the Toon
        // material already attached, ready for the game to fill.
        return Show(Node(name, parent, x, y, z), mesh, vertices);
    }

    private static MeshFilter Show(GameObject go, string mesh, int vertices)
    {
        var filter = go.AddComponent<MeshFilter>();
        // The vertex count only matters the first time a name is asked for. Assets returns the
        // cached mesh after that.
        filter.sharedMesh = mesh != null ? Assets.Mesh(mesh, vertices) : null;
        // Every model gets the shared Toon material, whatever its mesh.
        go.AddComponent<MeshRenderer>().sharedMaterial = Assets.Material("Toon");
        return filter;
    }
}

/// <summary>
/// The canvas's share of Unity's CanvasScaler (scale with screen size, matching width and height
/// half and half): keeps the canvas rectangle sized to the screen in reference units.
/// </summary>
public class CanvasFit : MonoBehaviour
{
    /// <summary>
    /// Also used by BuildCamera as the CameraScaler's target screen size, so the canvas and camera
    /// agree on the reference.
    /// </summary>
    public const float ReferenceWidth = 1920.0f;
    public const float ReferenceHeight = 1080.0f;

    private RectTransform _rect;

    private void Awake()
    {
        _rect = GetComponent<RectTransform>();
        // Fit runs in Awake so the canvas has its size before the first frame.
        Fit();
    }

    private void Update()
    {
        // It runs every frame, so the canvas follows window resizes.
        Fit();
    }

    private void Fit()
    {
        // The geometric mean of the width and height ratios. For a 1920 by 1080 screen the scale
        // is 1. For 3840 by 1080 it is sqrt(2 × 1) ≈ 1.414, so the canvas becomes about 2715 by
        // 764 reference units.
        float scale = Mathf.Sqrt((Screen.width / ReferenceWidth) * (Screen.height / ReferenceHeight));
        _rect.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
    }
}

/// <summary>Blank placeholder assets named after what they stand for; one object per name.</summary>
public static class Assets
{
    /// <summary>
    /// Meshes and materials are cached separately, so a mesh and a material with the same name are
    /// two unrelated objects.
    /// </summary>
    private static readonly Dictionary<string, Mesh> _meshes = new Dictionary<string, Mesh>();
    private static readonly Dictionary<string, Material> _materials = new Dictionary<string, Material>();

    /// <summary>A flat polygon of the given vertex count (at least 3), white vertex colours.</summary>
    public static Mesh Mesh(string name, int vertices = 4)
    {
        // A name already made returns the cached mesh, whatever vertex count is passed now.
        if (_meshes.TryGetValue(name, out var mesh))
        {
            return mesh;
        }
        // Counts below 3 are raised to 3, so 0 gives a triangle.
        int count = Mathf.Max(3, vertices);
        var points = new Vector3[count];
        var colors = new Color[count];
        var triangles = new int[(count - 2) * 3];
        for (int i = 0; i < count; i++)
        {
            // The points lie on a circle of radius 0.5 centred at (0, 0.5). For 4 vertices they
            // are (0.5, 0.5), (0, 1), (-0.5, 0.5) and (0, 0), so the shape reaches from y 0 to y
            // 1.
            float angle = Mathf.PI * 2.0f * i / count;
            points[i] = new Vector3(0.5f * Mathf.Cos(angle), 0.5f + 0.5f * Mathf.Sin(angle), 0.0f);
            colors[i] = Color.white;
        }
        // A fan from vertex 0 makes count - 2 triangles. For 4 vertices these are (0, 1, 2) and
        // (0, 2, 3).
        for (int i = 0; i < count - 2; i++)
        {
            triangles[i * 3] = 0;
            triangles[i * 3 + 1] = i + 1;
            triangles[i * 3 + 2] = i + 2;
        }
        mesh = new Mesh { name = name };
        // Vertices are assigned before triangles, so the triangle indices refer to points that
        // already exist.
        mesh.vertices = points;
        mesh.colors = colors;
        mesh.triangles = triangles;
        _meshes[name] = mesh;
        return mesh;
    }

    public static Material Material(string name)
    {
        if (!_materials.TryGetValue(name, out var material))
        {
            // The shader is looked up by the same name as the material. The result is cached, so
            // every caller asking for a name shares one material.
            material = new Material(Shader.Find(name));
            _materials[name] = material;
        }
        return material;
    }

    public static Color Hex(string rgb)
    {
        // Parses hex digits with no prefix, then takes the three low bytes as red, green and blue.
        // For example, "FF8000" gives 255, 128 and 0, which is about (1, 0.5, 0), with alpha 1.
        int value = System.Convert.ToInt32(rgb, 16);
        return new Color(((value >> 16) & 255) / 255.0f, ((value >> 8) & 255) / 255.0f, (value & 255) / 255.0f, 1.0f);
    }

    /// <summary>Colours spread evenly from time 0 to 1, opaque.</summary>
    public static Gradient Gradient(params Color[] colors)
    {
        var keys = new GradientColorKey[colors.Length];
        for (int i = 0; i < colors.Length; i++)
        {
            // Keys spread evenly over the range. Three colours land at times 0, 0.5 and 1, and a
            // single colour at time 0.
            keys[i] = new GradientColorKey(colors[i], colors.Length > 1 ? i / (colors.Length - 1.0f) : 0.0f);
        }
        var gradient = new Gradient();
        // Two alpha keys at 1 make the whole gradient opaque.
        gradient.SetKeys(keys, new[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(1.0f, 1.0f) });
        return gradient;
    }
}
