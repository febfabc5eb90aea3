// The scene builders: each makes a scene's objects, prefabs, components, child objects and inspector
// values as the scene and prefab files would, and wires the UI controls and events. Missing art is a
// blank placeholder: empty meshes, blank textures, silent clips.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public static class Scenes
{
    /// <summary>
    /// Layer numbers serve both as GameObject.layer values and as bit positions in masks; for
    /// example 1 &lt;&lt; TelevisionLayer is 1024.
    /// </summary>
    public const int DefaultLayer = 0;
    public const int WaterLayer = 4;
    public const int PlayerLayer = 8;
    public const int TriggerLayer = 9;
    public const int TelevisionLayer = 10;

    /// <summary>Build list 0 Launcher, 1 Splash, 2 Game; or the palette tool alone.</summary>
    public static void Register(bool palette)
    {
        // Program.Main passes true only when its first argument is "palette". In that case Palette
        // becomes build index 0, which is the scene Program loads first.
        if (palette)
        {
            SceneManager.AddToBuildList("Palette", BuildPalette);
        }
        else
        {
            // Registration order sets the build indices: Launcher is 0, Splash is 1 and Game is 2.
            // Program loads index 0, so the game starts at the launcher.
            SceneManager.AddToBuildList("Launcher", BuildLauncher);
            SceneManager.AddToBuildList("Splash", BuildSplash);
            SceneManager.AddToBuildList("Game", BuildGame);
        }

        // Only the player meets room, portal, text and television triggers.
        for (int layer = 0; layer < 32; layer++)
        {
            // The loop covers TriggerLayer itself, so triggers also ignore one another. The only
            // collisions left on for TriggerLayer are with PlayerLayer.
            if (layer != PlayerLayer)
            {
                Physics.IgnoreLayerCollision(TriggerLayer, layer);
            }
        }
        // Objects on TelevisionLayer pass through each other, but they still collide with the
        // default, water and player layers. The television screens sit on this layer too.
        Physics.IgnoreLayerCollision(TelevisionLayer, TelevisionLayer);
    }

    // ------------------------------------------------------------------ launcher, splash, palette

    public static void BuildLauncher()
    {
        // The Launcher, Splash and Game builders each add their own Timer object first.
        Make("Timer").AddComponent<Timer>();
        // This object gets no component. Program.Find checks only that an object named
        // "EventSystem" exists, and returns no control without it. Splash has none, so no click or
        // slide works there.
        Make("EventSystem");
        // Labels and controls become children of this canvas. Program prints each Text by its
        // object name, such as "ResolutionText: ...".
        Transform canvas = Make("Canvas").transform;

        LauncherScript launcher = Make("Launcher").AddComponent<LauncherScript>();
        launcher.launcherResolution = new Vector2(640, 400);
        // aspectRatios and aspectRatioNames pair up by index, so the two arrays must keep the same
        // length and order. For example, 1.78 goes with "16:9" and 1.25 with "5:4".
        launcher.aspectRatios = new[] { 1.33f, 1.6f, 1.78f, 1.25f };
        launcher.aspectRatioNames = new[] { "4:3", "16:10", "16:9", "5:4" };
        launcher.customResolutions = new[] { new Vector2(1280, 800), new Vector2(1440, 900), new Vector2(2560, 1440) };
        launcher.fadeSpeed = 2;
        launcher.resolutionText = Label(canvas, "ResolutionText");
        launcher.aspectText = Label(canvas, "AspectText");
        launcher.fullscreenText = Label(canvas, "FullscreenText");
        // Each button's object name is the word a "click" command uses. "click NEXT" runs
        // ChangeResolution(1).
        Control(canvas, "PREVIOUS", () => launcher.ChangeResolution(-1));
        Control(canvas, "NEXT", () => launcher.ChangeResolution(1));
        Control(canvas, "FULLSCREEN", launcher.ToggleFullscreen);
        Control(canvas, "LAUNCH", launcher.Launch);
        // Program.Find refuses every control while any enabled CanvasGroup blocks raycasts. So
        // LAUNCH and the other buttons answer only after this blanker stops blocking.
        launcher.blanker = Make("Blanker", canvas).AddComponent<CanvasGroup>();
    }

    public static void BuildSplash()
    {
        Make("Timer").AddComponent<Timer>();
        Transform canvas = Make("Canvas").transform;

        GameObject splashObject = Make("Splash");
        // Silent gives a one-second mono clip: 44100 samples at 44100 Hz.
        splashObject.AddComponent<AudioSource>().clip = Silent("SplashSound");
        SplashScript splash = splashObject.AddComponent<SplashScript>();
        splash.blanker = Make("Blanker", canvas).AddComponent<CanvasGroup>();
        splash.fadeTime = 1;
        splash.waitTime = 1;
    }

    public static void BuildPalette()
    {
        Make("Camera").AddComponent<Camera>();
        CreatePalette tool = Make("Palette").AddComponent<CreatePalette>();
        // The palette and savePalette are separate 8 by 64 blank textures, so writing one leaves
        // the other unchanged.
        tool.palette = new Texture2D(8, 64);
        tool.savePalette = new Texture2D(8, 64);
        // Colour counts range from 3 to 6. Hue, saturation and lightness may each change by up to
        // 0.2.
        tool.minColors = 3;
        tool.maxColors = 6;
        tool.maxHueChange = 0.2f;
        tool.maxSatChange = 0.2f;
        tool.maxLightChange = 0.2f;
    }

    // ------------------------------------------------------------------ game

    public static void BuildGame()
    {
        Make("Timer").AddComponent<Timer>();
        Make("TelevisionRenderer").AddComponent<TelevisionRenderer>();

        // The player is built before the Game and the menu because BuildMenu wires
        // player.TogglePause into the menu's togglePause event.
        Player player = BuildPlayer();

        Game game = Make("Game").AddComponent<Game>();
        game.roomPrefab = RoomPrefab();
        // This matches the position BuildPlayer gives the player object; change both together.
        game.startPosition = new Vector3(-1125, 12, -1125);

        Pooler pooler = Make("Pooler").AddComponent<Pooler>();
        // Prefab makes the object, runs the lambda on it and only then turns it into a prefab.
        // brush.material is the same instance the renderer was given, not a copy.
        pooler.artBrushPrefab = Prefab("ArtBrush", go =>
        {
            ArtBrush brush = go.AddComponent<ArtBrush>();
            brush.meshRenderer = MeshRendererOn(go, Mat("Custom/ArtBrush"));
            brush.material = brush.meshRenderer.sharedMaterial;
        });
        pooler.artBrushPoolSize = 12;
        // The two non-text prefabs go in one array, and the text prefab goes in its own array.
        // Both arrays share sceneThingPoolSize of 8.
        pooler.sceneThingPrefabs = new[] { CycleQuadPrefab(), RotObjectPrefab() };
        pooler.sceneThingTextPrefabs = new[] { TextSeqPrefab() };
        pooler.sceneThingPoolSize = 8;
        pooler.cameraPrefab = Prefab("PortalCamera", go =>
        {
            go.AddComponent<Camera>();
            go.AddComponent<PortalCamera>();
        });
        pooler.cameraPoolInitialSize = 2;
        pooler.audioSourcePrefab = Prefab("TelevisionAudio", go =>
        {
            go.AddComponent<AudioSource>();
            // 1 << DefaultLayer equals 1, so this mask selects only layer 0.
            go.AddComponent<TelevisionAudio>().layerMask = 1 << DefaultLayer;
        });
        pooler.audioSourcePoolSize = 4;
        pooler.televisionScenePrefab = Prefab("TelevisionScene", go => go.AddComponent<TelevisionScene>());

        BuildRoomGenerator();

        GameObject textEffects = Make("TextEffectManager");
        TextEffectManager textEffectManager = textEffects.AddComponent<TextEffectManager>();
        // MeshRendererOn runs first, so the MeshFilter and MeshRenderer are already on the object
        // when TextBrush is added.
        textEffectManager.textBrushPrefab = Prefab("TextBrush", go =>
        {
            MeshRendererOn(go, Mat("Custom/TextBrush"));
            go.AddComponent<TextBrush>();
        });
        textEffectManager.poolSize = 16;

        BuildMusic();
        BuildWater();
        BuildPosterGenerator();
        BuildTextGenerator();
        BuildIconGenerator();
        BuildTelevisionGenerator();
        // BuildMenu runs last because it needs both the Player and the Game made earlier.
        BuildMenu(player, game);
    }

    static Player BuildPlayer()
    {
        // The root is on PlayerLayer, the only layer that room, portal and text triggers still
        // meet.
        GameObject playerObject = Make("Player", null, PlayerLayer);
        playerObject.transform.position = new Vector3(-1125, 12, -1125);
        playerObject.AddComponent<Rigidbody>();
        CapsuleCollider capsule = playerObject.AddComponent<CapsuleCollider>();
        // With a height of 2.1 and a centre at y 1.05, the capsule runs from the object's origin
        // at local y 0 up to 2.1, with a radius of 0.4.
        capsule.center = new Vector3(0, 1.05f, 0);
        capsule.radius = 0.4f;
        capsule.height = 2.1f;
        playerObject.AddComponent<AudioSource>();
        Player player = playerObject.AddComponent<Player>();

        GameObject cameraObject = Make("PlayerCamera", playerObject.transform, PlayerLayer);
        // A local y of 1.6 matches headHeight below.
        cameraObject.transform.localPosition = new Vector3(0, 1.6f, 0);
        player.playerCamera = cameraObject.AddComponent<Camera>();
        player.playerCamera.fieldOfView = 90;
        // A kinematic body follows the transform and is not pushed by physics.
        cameraObject.AddComponent<Rigidbody>().isKinematic = true;
        cameraObject.AddComponent<Antialiasing>();

        // Bits 0, 4 and 10 give 1 + 16 + 1024 = 1041. Ground checks therefore ignore the player's
        // own layer and the trigger layer.
        int ground = (1 << DefaultLayer) | (1 << WaterLayer) | (1 << TelevisionLayer);
        player.playerCapsuleCollider = capsule;
        player.checkGroundedLayerMask = ground;
        // The grounded check reaches 1.2 normally and 1.1 while crouched.
        player.checkGroundedDistance = 1.2f;
        player.checkCrouchGroundedDistance = 1.1f;
        player.normalAcceleration = 1.5f;
        player.slowAcceleration = 0.5f;
        player.forwardCheckModifier = 0.2f;
        player.forwardSmoothing = 0.1f;
        player.forwardCheckLayerMask = 1 << DefaultLayer;
        // Drag is set per axis. Ungrounded drag keeps y at 0.98 but x and z at 0.8.
        player.ungroundedDragForce = new Vector3(0.8f, 0.98f, 0.8f);
        player.groundedDragForce = new Vector3(0.8f, 0.8f, 0.8f);
        player.gravityForce = new Vector3(0, -0.6f, 0);
        player.jumpForce = new Vector3(0, 7, 0);
        player.jumpLeeway = 0.2f;
        // Sensitivity runs from 0.5 to 5 and smoothing from 0 to 0.9.
        player.minSensitivity = 0.5f;
        player.maxSensitivity = 5;
        player.minSmoothing = 0;
        player.maxSmoothing = 0.9f;
        player.verticalLookLimit = 85;
        player.headBobSpeed = 0.15f;
        player.headBobAmount = 0.1f;
        player.bobModSmoothing = 0.1f;
        player.headWobbleAmount = 0.5f;
        // The field names are spelled "Modifer" here, and assignments must use that spelling.
        player.headBobFadeModifer = 0.2f;
        player.headBobFadeModifer2 = 1;
        player.landBobAmount = 0.3f;
        player.landBobSpeed = 0.05f;
        player.minLandForce = 5;
        player.maxLandForce = 20;
        player.inputSmoothing = 0.8f;
        // headHeight equals the camera's local y of 1.6. crouchHeight is half of it.
        player.headHeight = 1.6f;
        player.crouchHeight = 0.8f;
        player.autoCrouchMax = 2.2f;
        player.autoCrouchMin = 1.2f;
        player.autoCrouchSmooth = 0.1f;
        player.crouchCheckRadius = 0.3f;
        player.stepLayerMask = 1 << DefaultLayer;
        player.stepForce = 0.3f;
        player.stepDistance = 0.5f;
        player.stepHeight = 0.6f;
        player.stepRadius = 0.2f;
        player.stepSmooth = 0.5f;
        // Silents makes three one-second silent clips for each surface, named from the prefix plus
        // an index, such as IndoorStep0 to IndoorStep2.
        player.indoorSteps = Silents("IndoorStep", 3);
        player.structureSteps = Silents("StructureStep", 3);
        player.plasticSteps = Silents("PlasticStep", 3);
        player.earthSteps = Silents("EarthStep", 3);
        player.waterSteps = Silents("WaterStep", 3);
        player.ceilingLayerMask = 1 << DefaultLayer;
        player.minHeight = 1.5f;
        player.maxHeight = 3;
        player.minJump = 4;
        player.maxJump = 7;
        // normalFOV equals the camera's starting fieldOfView of 90.
        player.normalFOV = 90;
        player.zoomFOV = 30;
        player.zoomSmoothingIn = 0.1f;
        player.zoomSmoothingOut = 0.1f;
        player.zoomHoldTime = 0.3f;
        return player;
    }

    /// <summary>The room prefab and the prefabs each room makes for itself.</summary>
    static GameObject RoomPrefab()
    {
        // The room root sits on TriggerLayer, so its big box trigger meets only the player.
        GameObject root = Make("Room", null, TriggerLayer);
        BoxCollider area = root.AddComponent<BoxCollider>();
        area.isTrigger = true;
        area.center = new Vector3(0, 50, 0);
        // Centred 50 up and 200 tall, the box spans local y from -50 to 150, and x and z from -125
        // to 125.
        area.size = new Vector3(250, 200, 250);
        Room room = root.AddComponent<Room>();

        // The water collider's centre is -0.1 and its height 0.2. It runs from local -0.2 to 0, so
        // its top face lies exactly at the water object's y of 6.5.
        GameObject water = Make("Water", root.transform, WaterLayer);
        water.transform.localPosition = new Vector3(0, 6.5f, 0);
        BoxCollider waterCollider = water.AddComponent<BoxCollider>();
        waterCollider.center = new Vector3(0, -0.1f, 0);
        waterCollider.size = new Vector3(250, 0.2f, 250);
        room.water = water.transform;
        // A null material leaves the renderer without one here.
        room.waterRenderer = MeshRendererOn(water, null);

        GameObject sky = Make("Sky", root.transform);
        room.skyTransform = sky.transform;
        room.skyRenderer = MeshRendererOn(sky, null);

        room.floorCamera = Make("FloorCamera", root.transform).AddComponent<Camera>();
        GameObject textCamera = Make("TextCamera", root.transform);
        room.textCamera = textCamera.AddComponent<Camera>();
        // The blanker is a child of the text camera, so it moves with that camera.
        room.textBlanker = MeshRendererOn(Make("TextBlanker", textCamera.transform), Mat("Unlit/Texture"));

        room.floorMaterial = Mat("Custom/Floor");
        room.ceilingMaterial = Mat("Custom/Ceiling");
        room.wallMaterial = Mat("Custom/Wall");
        room.outerMaterial = Mat("Custom/Outer");
        room.terrainMaterial = Mat("Custom/Terrain");
        room.skyMaterial = Mat("Custom/Sky");
        room.paintingMaterial = Mat("Custom/Painting");
        room.doorMaterial = Mat("Custom/Door");
        room.trimMaterial = Mat("Custom/Trim");
        room.waterMaterial = Mat("Custom/Water");
        room.tvScreenMaterial = Mat("Custom/TelevisionScreen");

        room.numberOfPaintingMeshes = 1;
        room.numberOfTriggers = 4;
        room.noiseFrequency = 0.5f;
        room.doorThreshold = -0.2f;
        // Opposite doors four slots apart; a neighbour lies two door offsets away.
        room.doorCheckDistances = new[]
        {
            new Vector2(0, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0), new Vector2(0.5f, -0.5f),
            new Vector2(0, -0.5f), new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0), new Vector2(-0.5f, 0.5f)
        };
        // Each parked or offscreen group uses its own depth: rooms at -2000, televisions at -500,
        // posters at -1000, wallpaper at -1100, icons at -1200 and ripples at -3000.
        room.poolPosition = new Vector3(0, -2000, 0);
        room.terrainPosition = Vector3.zero;
        room.skyChangeChance = 0.01f;
        room.skySpeed = 0.5f;
        room.skyTargetSpeed = 0.5f;
        room.skyPositionScaleH = 100;
        room.skyLightChangeChance = 0.01f;
        room.skyLightSpeed = 0.5f;
        room.skyLightTargetSpeed = 0.5f;
        room.minLightScale = 0.2f;
        room.maxLightScale = 1;

        // The portal trigger is 3 wide, 4 high and 2 deep, centred 2 up, so its bottom sits at the
        // portal's origin.
        room.portalPrefab = Prefab("Portal", go =>
        {
            go.layer = TriggerLayer;
            BoxCollider trigger = go.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.center = new Vector3(0, 2, 0);
            trigger.size = new Vector3(3, 4, 2);
            MeshRendererOn(go, Mat("Custom/Portal"));
            go.AddComponent<Portal>();
        });
        room.portalDoorPrefab = Prefab("PortalDoor", go =>
        {
            // A kinematic body lets the door take part in physics contacts without being moved by
            // them.
            go.AddComponent<Rigidbody>().isKinematic = true;
            MeshRendererOn(go, null);
        });
        room.terrainPrefab = Prefab("Terrain", go =>
        {
            go.AddComponent<Terrain>();
            go.AddComponent<TerrainCollider>();
        });
        room.emptyMeshObject = Prefab("EmptyMeshObject", go =>
        {
            MeshRendererOn(go, null);
            go.AddComponent<MeshCollider>();
        });
        // The text trigger is 3 by 2 by 3 and centred 1 up, so it rests on the object's origin
        // like the portal trigger.
        room.textTriggerPrefab = Prefab("TextTrigger", go =>
        {
            go.layer = TriggerLayer;
            BoxCollider trigger = go.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.center = new Vector3(0, 1, 0);
            trigger.size = new Vector3(3, 2, 3);
            go.AddComponent<TextTrigger>();
        });
        // The child prefabs are made before the root becomes a prefab. Game receives this result,
        // not the scene object built above.
        return Engine.MakePrefab(root);
    }

    static void BuildRoomGenerator()
    {
        RoomGenerator generator = Make("RoomGenerator").AddComponent<RoomGenerator>();
        // Small and large televisions differ only in the size passed to TelevisionPrefab.
        generator.televisionPrefab = new[] { TelevisionPrefab("SmallTelevision", 0.8f), TelevisionPrefab("LargeTelevision", 1.2f) };
        generator.televisionQuadPrefab = Prefab("TelevisionQuad", go => MeshRendererOn(go, Mat("Custom/TelevisionQuad")));
        generator.numberOfTelevisionsPerRoom = 6;
        generator.televisionChance = 0.6f;
        generator.generateFrameTime = 0.01f;
        // 101 samples over 50 cells of 5 give 2 samples a cell and a 250 wide terrain.
        generator.terrainHeightmapResolution = 101;
        generator.finalTerrainHeightmapResolution = 129;
        generator.floorHeight = 6;
        generator.distanceFromGround = 8;
        // 250 wide matches the room trigger's width. With roomTileSize 5, that gives 50 tiles a
        // side.
        generator.terrainSize = new Vector3(250, 100, 250);
        generator.roomTileSize = 5;
        generator.numberOfFloors = 6;
        generator.windowChance = 0.2f;
        generator.paintingChance = 0.3f;
        generator.numberOfPaintings = 4;
        generator.minSat = 0.3f;
        generator.maxSat = 0.8f;
        generator.minLight = 0.3f;
        generator.maxLight = 0.7f;
        generator.minHueChange = 0.05f;
        generator.maxHueChange = 0.3f;
        generator.minLightChange = -0.1f;
        generator.maxLightChange = 0.1f;
        generator.minSatChange = -0.1f;
        generator.maxSatChange = 0.1f;
        generator.monochromeChance = 0.1f;

        // One blank 512 by 512 texture serves as the only heightmap.
        generator.heightmaps = new[] { new Texture2D(512, 512) };
        generator.portalOuterMesh = EmptyMesh("PortalOuter");
        generator.innerFloorMesh = EmptyMesh("InnerFloor");
        generator.outerFloorMesh = EmptyMesh("OuterFloor");
        // EmptyMeshes returns an array of the given length, with names suffixed by index, such as
        // InnerRoof0 and InnerRoof1.
        generator.innerRoofMesh = EmptyMeshes("InnerRoof", 2);
        generator.outerRoofMesh = EmptyMeshes("OuterRoof", 2);
        generator.stairMesh = EmptyMeshes("Stair", 2);
        generator.stairMeshCollider = EmptyMeshes("StairCollider", 2);
        generator.pillarMesh = EmptyMeshes("Pillar", 2);
        generator.innerDoorwayMesh = EmptyMesh("InnerDoorway");
        generator.outerDoorwayMesh = EmptyMesh("OuterDoorway");
        generator.windowTrim = EmptyMesh("WindowTrim");
        generator.wallTrim = EmptyMesh("WallTrim");
        generator.doorTrim = EmptyMesh("DoorTrim");
        generator.portalTrim = EmptyMesh("PortalTrim");
        generator.innerWallMesh = EmptyMesh("InnerWall");
        generator.outerWallMesh = EmptyMesh("OuterWall");
        generator.outerWallCollider = EmptyMeshes("OuterWallCollider", 1);
        generator.innerWindowMesh = EmptyMeshes("InnerWindow", 1);
        generator.outerWindowMesh = EmptyMeshes("OuterWindow", 1);
        generator.cornerWalkwayMesh = EmptyMeshes("CornerWalkway", 1);
        generator.teeWalkwayMesh = EmptyMeshes("TeeWalkway", 1);
        generator.crossWalkwayMesh = EmptyMeshes("CrossWalkway", 1);
        generator.straightWalkwayMesh = EmptyMeshes("StraightWalkway", 1);
        generator.atriumFloor = EmptyMeshes("AtriumFloor", 2);
        generator.atriumCeiling = EmptyMeshes("AtriumCeiling", 2);
        generator.atriumOuter = EmptyMeshes("AtriumOuter", 2);
        generator.paintingFrame = EmptyMesh("PaintingFrame");
        generator.paintingTrim = EmptyMesh("PaintingTrim");
        generator.postMesh = EmptyMesh("Post");
    }

    static GameObject TelevisionPrefab(string name, float size)
    {
        return Prefab(name, go =>
        {
            go.layer = TelevisionLayer;
            go.AddComponent<Rigidbody>();
            // The box is size by 0.8 size by 0.8 size. For the small set that is 0.8 by 0.64 by
            // 0.64; for the large set, 1.2 by 0.96 by 0.96.
            go.AddComponent<BoxCollider>().size = new Vector3(size, size * 0.8f, size * 0.8f);
            SphereCollider near = go.AddComponent<SphereCollider>();
            near.isTrigger = true;
            // This sphere trigger sits on TelevisionLayer, not TriggerLayer, so the trigger layer
            // loop in Register does not limit it.
            near.radius = 6;
            Television television = go.AddComponent<Television>();
            // The screen child shares the television's layer.
            television.screenMeshRenderer = MeshRendererOn(Make("Screen", go.transform, TelevisionLayer), null);
            television.minQuadScale = 0.5f;
            television.maxQuadScale = 2;
        });
    }

    static GameObject CycleQuadPrefab()
    {
        return Prefab("CycleQuad", go =>
        {
            ST_CycleQuad thing = go.AddComponent<ST_CycleQuad>();
            thing.quadMeshRenderer = MeshRendererOn(go, Mat("Custom/CycleQuad"));
        });
    }

    static GameObject RotObjectPrefab()
    {
        return Prefab("RotObject", go =>
        {
            ST_RotObject thing = go.AddComponent<ST_RotObject>();
            thing.rotObjectRenderer = MeshRendererOn(Make("Object", go.transform), Mat("Custom/RotObject"));
        });
    }

    static GameObject TextSeqPrefab()
    {
        return Prefab("TextSeq", go =>
        {
            STT_Seq thing = go.AddComponent<STT_Seq>();
            thing.isTextThing = true;
            GameObject text = Make("Text", go.transform);
            // The TextMesh and the MeshRenderer share the "Text" child. The renderer is added
            // directly rather than through MeshRendererOn, so this child gets no MeshFilter or
            // empty mesh.
            thing.text = text.AddComponent<TextMesh>();
            thing.textRenderer = text.AddComponent<MeshRenderer>();
            thing.textRenderer.sharedMaterial = Mat("Custom/Text");
            thing.textBackground = Make("Background", go.transform).transform;
            // maxF is 40 and Ftot is 200.
            thing.maxF = 40;
            thing.Ftot = 200;
        });
    }

    static void BuildMusic()
    {
        GameObject musicObject = Make("Music");
        MusicController music = musicObject.AddComponent<MusicController>();
        // The snapshots are new objects carrying only a name.
        music.indoorSnapshot = new AudioMixerSnapshot { name = "Indoor" };
        music.outdoorSnapShot = new AudioMixerSnapshot { name = "Outdoor" };
        music.offSnapshot = new AudioMixerSnapshot { name = "Off" };
        // There are four silent music clips but only two sources, both children of the Music
        // object.
        music.audioClips = Silents("Music", 4);
        music.audioSources = new[]
        {
            Make("MusicSource1", musicObject.transform).AddComponent<AudioSource>(),
            Make("MusicSource2", musicObject.transform).AddComponent<AudioSource>()
        };
        music.minFadeSpeed = 0.1f;
        music.maxFadeSpeed = 0.3f;
        music.minLength = 20;
        music.maxLength = 40;
        music.minPitch = 0.9f;
        music.maxPitch = 1.1f;
    }

    static void BuildWater()
    {
        GameObject waterObject = Make("WaterEffect");
        WaterEffect water = waterObject.AddComponent<WaterEffect>();
        water.waterCamera = Make("WaterCamera", waterObject.transform).AddComponent<Camera>();
        water.waterObjectPrefab = Prefab("Ripple", go => MeshRendererOn(go, Mat("Custom/Ripple")));
        water.waterPoolSize = 10;
        water.waterPoolPosition = new Vector3(0, -3000, 0);
        // Growth starts at 0 with an out tangent of 2 and levels off flat at 1 when time reaches
        // 1.
        water.growth = new AnimationCurve(new Keyframe(0, 0, 0, 2), new Keyframe(1, 1, 0, 0));
        water.speed = 2;
        water.genFreq = 0.3f;
    }

    static void BuildPosterGenerator()
    {
        GameObject posterObject = Make("PosterGenerator");
        posterObject.transform.position = new Vector3(0, -1000, 0);
        posterObject.AddComponent<Camera>();
        PosterGenerator posters = posterObject.AddComponent<PosterGenerator>();
        // Local z depths place Face nearest at 3, then Body1 at 4, Body2 at 5, Head1 at 6 and
        // Head2 at 7, all in front of the poster camera on the same object.
        posters.body1GameObject = ArtPiece(posterObject, "Body1", 4);
        posters.body2GameObject = ArtPiece(posterObject, "Body2", 5);
        posters.head1GameObject = ArtPiece(posterObject, "Head1", 6);
        posters.head2GameObject = ArtPiece(posterObject, "Head2", 7);
        posters.faceGameObject = ArtPiece(posterObject, "Face", 3);
        // Three blank 4 by 4 textures.
        posters.textures = new[] { new Texture2D(4, 4), new Texture2D(4, 4), new Texture2D(4, 4) };
    }

    static GameObject ArtPiece(GameObject parent, string name, float depth)
    {
        GameObject piece = Make(name, parent.transform);
        piece.transform.localPosition = new Vector3(0, 0, depth);
        MeshRendererOn(piece, Mat("Custom/Art"));
        return piece;
    }

    static void BuildTextGenerator()
    {
        GameObject textObject = Make("TextGenerator");
        textObject.transform.position = new Vector3(0, -1100, 0);
        TextGenerator texts = textObject.AddComponent<TextGenerator>();
        texts.textCamera = Make("WallpaperCamera", textObject.transform).AddComponent<Camera>();
        texts.wallpaperMaterial = Mat("Custom/Wallpaper");
        texts.wallpaperTiles = new MeshRenderer[3];
        for (int i = 0; i < texts.wallpaperTiles.Length; i++)
        {
            // The tiles are named WallpaperTile0 to WallpaperTile2 and start without a material.
            texts.wallpaperTiles[i] = MeshRendererOn(Make("WallpaperTile" + i, textObject.transform), null);
        }
        texts.numberOfTexts = 6;
    }

    static void BuildIconGenerator()
    {
        GameObject iconObject = Make("IconGenerator");
        iconObject.transform.position = new Vector3(0, -1200, 0);
        iconObject.AddComponent<Camera>();
        IconGenerator icons = iconObject.AddComponent<IconGenerator>();
        icons.iconSharedMaterial = Mat("Custom/Icon");
        icons.floorTileRenderer = MeshRendererOn(Make("FloorTile", iconObject.transform), Mat("Custom/FloorTile"));
        // The icon renderer is given iconSharedMaterial itself, so the two refer to one instance.
        icons.iconRenderer = MeshRendererOn(Make("Icon", iconObject.transform), icons.iconSharedMaterial);
    }

    static void BuildTelevisionGenerator()
    {
        // Both stations below receive this same channel prefab.
        GameObject channelPrefab = Prefab("TelevisionChannel", go =>
        {
            go.AddComponent<AudioSource>();
            TelevisionChannel channel = go.AddComponent<TelevisionChannel>();
            channel.channelCamera = go.AddComponent<Camera>();
            channel.minSceneLength = 2;
            channel.maxSceneLength = 5;
            channel.minLengthPerWord = 0.3f;
            channel.maxLengthPerWord = 0.6f;
            channel.textChance = 0.5f;
            channel.minSceneThings = 1;
            channel.maxSceneThings = 4;
            // Volume rises from 0 to 1 over the first tenth, holds until 0.9 and falls back to 0
            // at 1.
            channel.volumeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 1), new Keyframe(0.9f, 1), new Keyframe(1, 0));
            channel.audioClips = Silents("ChannelSound", 3);
        });

        GameObject generatorObject = Make("TelevisionGenerator");
        generatorObject.transform.position = new Vector3(0, -500, 0);
        TelevisionGenerator generator = generatorObject.AddComponent<TelevisionGenerator>();
        // This reads Data/television.txt under the application's base directory while the scene is
        // being built. File.ReadAllText throws if the file is absent.
        generator.televisionTextAsset = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "television.txt")));
        generator.economyRate = 1;
        generator.normalRate = 2;
        generator.channelsPerTextureSide = 2;
        generator.textureSize = 256;
        generator.minScenes = 2;
        generator.maxScenes = 4;

        string[] stationNames = { "MainStation", "SecondaryStation" };
        for (int i = 0; i < stationNames.Length; i++)
        {
            GameObject stationObject = Make(stationNames[i], generatorObject.transform);
            // Stations stack 100 apart: MainStation at local y 0 (world -500) and SecondaryStation
            // at -100 (world -600).
            stationObject.transform.localPosition = new Vector3(0, -100 * i, 0);
            TelevisionStation station = stationObject.AddComponent<TelevisionStation>();
            station.channelSpacing = 5;
            station.channelPrefab = channelPrefab;
        }
    }

    static void BuildMenu(Player player, Game game)
    {
        MenuScript menu = Make("Menu").AddComponent<MenuScript>();
        menu.menuCamera = Make("MenuCamera").AddComponent<Camera>();
        // The game scene's EventSystem is made here. Without it Program.Find returns no menu
        // control.
        menu.eventSystem = Make("EventSystem");
        Transform canvas = Make("Canvas").transform;
        menu.background = Make("Background", canvas);
        menu.backgroundMaterial = Mat("Custom/MenuBackground");
        menu.sceneFadeTime = 1;
        menu.menuFadeTime = 0.5f;

        // Each panel starts inactive. GameObject.Find skips inactive objects, so a "click" reaches
        // only controls on a shown panel. The APPLY and RESET names repeat in two panels, and a
        // click finds whichever is active.
        Transform main = Menu(canvas, "MainMenu");
        menu.mainMenu = main.gameObject;
        // The START GAME label is a child of the START button, not of the panel.
        menu.startGameText = Label(Control(main, "START", menu.StartGame).transform, "StartGameText");
        menu.startGameText.text = "START GAME";
        Control(main, "AUDIOVISUAL", menu.ShowAudiovisualMenu);
        Control(main, "CONTROLS", menu.ShowControlMenu);
        Control(main, "EXIT", menu.Exit);

        Transform audiovisual = Menu(canvas, "AudiovisualMenu");
        menu.audiovisualMenu = audiovisual.gameObject;
        // Volume runs from 0 to 100 and FOV from 60 to 120. A "slide" command sets the value
        // directly, and the listener then runs.
        menu.volumeSlider = SliderControl(audiovisual, "VOLUME", 0, 100, menu.ChangeVolume);
        menu.volumeText = Label(audiovisual, "VolumeText");
        menu.FovSlider = SliderControl(audiovisual, "FOV", 60, 120, menu.ChangeFov);
        menu.FovText = Label(audiovisual, "FovText");
        Control(audiovisual, "RESOLUTION-", () => menu.ChangeResolution(-1));
        Control(audiovisual, "RESOLUTION+", () => menu.ChangeResolution(1));
        menu.resolutionText = Label(audiovisual, "ResolutionText");
        Control(audiovisual, "FULLSCREEN", menu.ChangeFullscreen);
        menu.fullscreenText = Label(audiovisual, "FullscreenText");
        Control(audiovisual, "FXAA", menu.ChangeFXAA);
        menu.fxaaText = Label(audiovisual, "FxaaText");
        Control(audiovisual, "MSAA-", () => menu.ChangeMSAA(-1));
        Control(audiovisual, "MSAA+", () => menu.ChangeMSAA(1));
        menu.msaaText = Label(audiovisual, "MsaaText");
        Control(audiovisual, "APPLY", menu.ApplySettings);
        Control(audiovisual, "RESET", menu.ResetSettings);

        Transform controls = Menu(canvas, "ControlMenu");
        menu.controlMenu = controls.gameObject;
        menu.mouseSensitivitySlider = SliderControl(controls, "SENSITIVITY", 0, 100, menu.ChangeSensitivity);
        menu.mouseSensitivityText = Label(controls, "SensitivityText");
        menu.mouseSmoothingSlider = SliderControl(controls, "SMOOTHING", 0, 100, menu.ChangeSmoothing);
        menu.mouseSmoothingText = Label(controls, "SmoothingText");
        Control(controls, "INVERT", menu.ChangeInvert);
        menu.invertText = Label(controls, "InvertText");
        Control(controls, "HEADBOB", menu.ChangeHeadBob);
        menu.headBobText = Label(controls, "HeadBobText");
        Control(controls, "KEYBOARD-", () => menu.ChangeKeyboard(-1));
        Control(controls, "KEYBOARD+", () => menu.ChangeKeyboard(1));
        menu.keyboardText = Label(controls, "KeyboardText");
        menu.controlsText = Label(controls, "ControlsText");
        Control(controls, "APPLY", menu.ApplySettings);
        Control(controls, "RESET", menu.ResetSettings);

        // The fader is made after every panel. Its CanvasGroup blocks every control through
        // Program.Find whenever it is enabled and blocking raycasts.
        menu.fader = Make("Fader", canvas);
        menu.faderCanvasGroup = menu.fader.AddComponent<CanvasGroup>();

        // These events are made fresh here. The menu reaches the Player and the Game only through
        // these two listeners.
        menu.togglePause = new UnityEvent();
        menu.togglePause.AddListener(player.TogglePause);
        menu.updateSettings = new UnityEvent();
        menu.updateSettings.AddListener(game.UpdateSettings);
    }

    static Transform Menu(Transform canvas, string name)
    {
        // Menu returns the transform of a new inactive child of the canvas.
        GameObject menu = Make(name, canvas);
        menu.SetActive(false);
        return menu.transform;
    }

    // ------------------------------------------------------------------ helpers

    static GameObject Make(string name, Transform parent = null, int layer = DefaultLayer)
    {
        GameObject go = new GameObject(name);
        go.layer = layer;
        if (parent != null)
        {
            // Passing false keeps the child's local values, so the localPosition set afterwards is
            // measured from the parent.
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    static GameObject Prefab(string name, Action<GameObject> build)
    {
        GameObject go = Make(name);
        build(go);
        // The build delegate runs before MakePrefab, so every component and child is in place when
        // the prefab is made.
        return Engine.MakePrefab(go);
    }

    static Material Mat(string shader)
    {
        // Each call makes a new Material, so separate Mat calls with the same shader never share
        // an instance.
        return new Material(Shader.Find(shader));
    }

    static MeshRenderer MeshRendererOn(GameObject go, Material material)
    {
        // The mesh takes the object's name, so renderers are told apart only by that name.
        go.AddComponent<MeshFilter>().sharedMesh = EmptyMesh(go.name);
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        return renderer;
    }

    static Mesh EmptyMesh(string name)
    {
        return new Mesh { name = name };
    }

    static Mesh[] EmptyMeshes(string name, int count)
    {
        Mesh[] meshes = new Mesh[count];
        for (int i = 0; i < count; i++)
        {
            meshes[i] = EmptyMesh(name + i);
        }
        return meshes;
    }

    static AudioClip Silent(string name)
    {
        // One channel at 44100 Hz for 44100 samples gives one second. The final false asks for a
        // clip that is not streamed.
        return AudioClip.Create(name, 44100, 1, 44100, false);
    }

    static AudioClip[] Silents(string name, int count)
    {
        AudioClip[] clips = new AudioClip[count];
        for (int i = 0; i < count; i++)
        {
            clips[i] = Silent(name + i);
        }
        return clips;
    }

    static Text Label(Transform parent, string name)
    {
        return Make(name, parent).AddComponent<Text>();
    }

    static Button Control(Transform parent, string name, UnityAction click)
    {
        // The button's object name is the word a "click" command must give, and the listener runs
        // when onClick is invoked.
        Button button = Make(name, parent).AddComponent<Button>();
        button.onClick.AddListener(click);
        return button;
    }

    static Slider SliderControl(Transform parent, string name, float min, float max, UnityAction<float> change)
    {
        Slider slider = Make(name, parent).AddComponent<Slider>();
        // The range is set before the listener is added.
        slider.minValue = min;
        slider.maxValue = max;
        slider.onValueChanged.AddListener(change);
        return slider;
    }
}
