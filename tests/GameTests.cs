/*
 * Plays one shared game scene through xUnit facts that check room generation, doors between rooms,
 * player controls, the menu and its settings, televisions, posters and texts, water, music, fog
 * and screenshots. Every fact drives the running scene from the outside through the Play and
 * GameScene helpers, by stepping frames, holding keys, clicking named buttons and moving the
 * player. Facts build on what earlier ones leave behind: the start room and menu from the first,
 * the running game once the door test has started it, and the current room in
 * `Game.instance.inRoom`. They therefore rely on the order the class's orderer gives them, and
 * most tests put back whatever they change. The static helpers near the posters test generate a
 * room's pieces one step at a time and turn material values into comparable strings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit creates one GameScene for the whole class and shares it across every fact, so the scene
/// and its singletons carry over from test to test.
/// </summary>
[TestCaseOrderer("ByName", "Tests")]
public class GameTests : IClassFixture<GameScene>
{
    [Fact]
    public void Job03_GameMakesTheGridGeneratesTheStartRoomPlacesThePlayerAndOpensTheMenu()
    {
        // The pool holds sixteen rooms, placed as a four-by-four grid.
        Assert.Equal(16, Pooler.rooms.Count);
        for (int i = 0; i < 16; i++)
        {
            Vector3 position = GameScene.Room(i).transform.position;
            // Column is i % 4 and row is i / 4, 750 units apart and centred on the origin. For
            // example, i = 6 gives x = -1125 + 750 * 2 = 375 and z = -1125 + 750 * 1 = -375, and i
            // = 15 gives 1125 on both axes.
            Assert.Equal(-1125 + 750 * (i % 4), position.x);
            Assert.Equal(-1125 + 750 * (i / 4), position.z);
        }

        Room start = Game.instance.startRoom;
        Assert.Same(GameScene.Room(0), start);
        Assert.True(start.isGenerated);
        // Of the eight connection flags, at least six must be set on the start room.
        Assert.True(start.connections.Count(c => c) >= 6);
        Assert.Equal(Game.instance.startPosition, Player.instance.transform.position);
        // Both pooled portal cameras are still free before any door is used; the door test later
        // expects one left.
        Assert.Equal(2, Portal.portalCameraPool.Count);

        // The game starts in the main menu with the player paused, before any input.
        Assert.True(MenuScript.instance.inMenu);
        Assert.True(MenuScript.instance.mainMenu.activeSelf);
        Assert.Equal("START GAME", Play.Text("StartGameText"));
        Assert.True(Player.instance.isPaused);
        Play.NoErrors();
    }

    [Fact]
    public void Job04_RoomGenerationFromTheSameCoordinatesGivesTheSameRoom()
    {
        Room start = GameScene.Room(0);
        // The generator is first allowed to go idle, so the later wait covers only the copy's
        // generation and not work still pending from start-up.
        Play.Until(() => RoomGenerator.isCompleted, 100);
        Room copy = Room.freeRooms.Dequeue();
        // The copy is a different pooled room given the start room's coordinates. Its connections
        // are rebuilt from those coordinates before it is queued for generation.
        copy.SetCoords(start.roomCoordinates.x, start.roomCoordinates.y);
        copy.GenerateConnections();
        RoomGenerator.instance.AddToGenerateList(copy);
        Assert.True(Play.Until(() => RoomGenerator.isCompleted, 100));

        Assert.True(copy.isGenerated);
        // Generation depends only on the coordinates, so the seed, floor count, fog and per-floor
        // material values must all match the original.
        Assert.Equal(start.artSeed, copy.artSeed);
        Assert.Equal(start.numberOfFloors, copy.numberOfFloors);
        Assert.InRange(start.numberOfFloors, 3, 5);
        Assert.Equal(start.fog, copy.fog);
        for (int floor = 0; floor < start.numberOfFloors; floor++)
        {
            Assert.Equal(start.floorMaterials[floor].GetColor("_Color1"), copy.floorMaterials[floor].GetColor("_Color1"));
            Assert.Equal(start.wallMaterials[floor].GetFloat("_Tiling"), copy.wallMaterials[floor].GetFloat("_Tiling"));
        }
        // For each of the eight slots, the copy has a pooled portal in use exactly where the
        // original has a connection.
        for (int i = 0; i < 8; i++)
        {
            Assert.Equal(start.connections[i], copy.portalPool[i].inUse);
            if (start.connections[i])
            {
                // Each pooled room keeps its own grid position, so portals are compared by their
                // offset from their room rather than by world position.
                Assert.Equal(start.roomPortals[i].transform.position - start.transform.position, copy.roomPortals[i].transform.position - copy.transform.position);
                Assert.Equal(start.roomPortals[i].transform.position, start.roomPortals[i].door.transform.position);
            }
        }
        // Terrain: above the minimum height everywhere, and not flat.
        TerrainData terrain = copy.terrainData;
        List<float> heights = new List<float>();
        // The heightmap is sampled at every eighth point along both axes to keep the check short.
        for (int x = 0; x < terrain.heightmapResolution; x += 8)
        {
            for (int y = 0; y < terrain.heightmapResolution; y += 8)
            {
                heights.Add(terrain.GetHeight(x, y));
            }
        }
        Assert.True(heights.Min() >= 5.74f);
        Assert.True(heights.Max() > heights.Min());

        // The copy is cleared again, since later rules iterate over every generated room in the
        // pool.
        copy.ReturnPortalsAndClearRoom();

        // A collider combined from pieces after taking the merged render mesh leaves that mesh.
        GameObject holder = Object.Instantiate(start.emptyMeshObject);
        MeshObject meshObject = new MeshObject();
        meshObject.Initialize(holder);
        meshObject.CombineMeshes();
        meshObject.UpdateCollider();
        meshObject.CombineCollider();
        // Unity carries out Object.Destroy at the end of the frame, so a frame is stepped before
        // checking that the merged mesh is still on the filter.
        Play.Frames(1);
        Assert.True(holder.GetComponent<MeshFilter>().sharedMesh != null);
        Play.NoErrors();
    }

    [Fact]
    public void Job05_WalkingThroughADoorArrivesAtTheNeighboursMatchingDoor()
    {
        // From here on the game runs unpaused; later tests start from this state.
        MenuScript.instance.StartGame();
        Play.Frames(70);
        Assert.False(Player.instance.isPaused);
        Room start = GameScene.Room(0);
        Assert.Same(start, Game.instance.inRoom);
        Assert.Same(start, TelevisionGenerator.mainStation.stationRoom);

        Portal door = GameScene.LinkedPortal(start);
        Material surface = door.GetComponent<MeshRenderer>().material;
        // The slot index ties three arrays together: the room's portals, its connected rooms, and
        // the neighbour's portals at the reverse slot.
        int slot = System.Array.IndexOf(start.roomPortals, door);
        Room neighbour = door.targetPortal.room;
        Assert.Same(start.connectedRooms[slot], neighbour);
        // The door on the far side sits in the opposite slot, (slot + 4) % 8. For example, slot 1
        // pairs with slot 5.
        Assert.Same(neighbour.roomPortals[Room.ReversePortalIndex(slot)], door.targetPortal);

        Assert.True(GameScene.WalkThrough(door));
        // The door showed the far side through a pooled camera; the player now stands at the far
        // door, which takes one to show the room left behind.
        Assert.Contains(PortalCamera.allCameras, c => c.targetTexture == surface.GetTexture("_MainTex"));
        // Walking through moved one camera from the pool of two into use, for the far door.
        Assert.Single(Portal.portalCameraPool);
        Assert.Same(neighbour, Game.instance.inRoom);
        Assert.True(neighbour.isActiveRoom);
        Assert.Same(neighbour, TelevisionGenerator.mainStation.stationRoom);
        // Entering a room queues generation around it; the wait lets that finish before another
        // door is used.
        Assert.True(Play.Until(() => RoomGenerator.isCompleted, 60));
        // The new rooms' televisions settle in their first update.
        Play.Frames(2);

        // A second door on: the room two back is torn down, the one just left stays.
        Portal onward = GameScene.LinkedPortal(neighbour, start);
        Assert.True(GameScene.WalkThrough(onward));
        Assert.Same(onward.targetPortal.room, Game.instance.inRoom);
        // After the second walk, the start room is two rooms back and no longer active, while the
        // room just left stays active.
        Assert.False(start.isActiveRoom);
        Assert.True(neighbour.isActiveRoom);
        Play.NoErrors();
    }

    [Fact]
    public void Job06_PlayerWalksWithTheMoveKeysAndLooksWithTheMouse()
    {
        Room room = Game.instance.inRoom;
        GameScene.StandAt(GameScene.DryGround(room));
        // Facing +x makes forward movement show up as a positive x change.
        GameScene.Face(Vector3.right);
        Vector3 from = Player.instance.transform.position;
        Play.Hold(KeyCode.W, 30);
        Vector3 moved = Player.instance.transform.position - from;
        Assert.True(moved.x > 1.5f, moved.ToString());
        // Sideways drift must stay under a fifth of the forward distance. For example, 2 units
        // along x allows at most 0.4 along z.
        Assert.True(Mathf.Abs(moved.z) < moved.x * 0.2f, moved.ToString());

        float look = Player.instance.lookHorizontal;
        // The mouse axis is held at 1 for twenty frames. The following twenty idle frames let any
        // look smoothing run out before the angle is read.
        Input.SetAxis("Mouse X", 1);
        Play.Frames(20);
        Input.SetAxis("Mouse X", 0);
        Play.Frames(20);
        // Default sensitivity 50 gives halfway from 0.5 to 5 degrees a unit of mouse movement.
        Assert.Equal(look + 20 * 2.75f, Player.instance.lookHorizontal, 1);
        Play.NoErrors();
    }

    [Fact]
    public void Job07_EscapeOpensTheMenuAndStartContinuesTheGame()
    {
        // A single frame of Escape pauses at once and stops time, even before the menu has
        // finished opening.
        Play.Hold(KeyCode.Escape, 1);
        Assert.True(Player.instance.isPaused);
        Assert.Equal(0, Time.timeScale);
        Play.Frames(60);
        Assert.True(MenuScript.instance.inMenu);
        // The start button's label changes once a game has been started.
        Assert.Equal("CONTINUE GAME", Play.Text("StartGameText"));
        Assert.False(Player.instance.playerCamera.enabled);

        // The audiovisual menu replaces the main menu, and its reset button leads back to the main
        // menu.
        Play.Click("AUDIOVISUAL");
        Assert.False(MenuScript.instance.mainMenu.activeSelf);
        Assert.True(MenuScript.instance.audiovisualMenu.activeSelf);
        Play.Click("RESET");
        Assert.True(MenuScript.instance.mainMenu.activeSelf);

        Play.Click("START");
        Play.Frames(70);
        Assert.False(MenuScript.instance.inMenu);
        Assert.False(Player.instance.isPaused);
        Assert.True(Player.instance.playerCamera.enabled);
        // GameObject.Find returns only active objects, so this checks that no active EventSystem
        // is left once play resumes.
        Assert.Null(GameObject.Find("EventSystem"));
        Play.NoErrors();
    }

    [Fact]
    public void Job08_SettingsApplySaveAndResetGoesBackToTheSavedValues()
    {
        Play.Hold(KeyCode.Escape, 1);
        Play.Frames(60);
        Play.Click("AUDIOVISUAL");
        // The slider's value is set directly instead of being dragged.
        GameObject.Find("FOV").GetComponent<UnityEngine.UI.Slider>().value = 70;
        // One step down the resolution list gives 1600 x 900. The screenshot rule later expects
        // images twice this size.
        Play.Click("RESOLUTION-");
        Assert.Equal("70", Play.Text("FovText"));
        Assert.Equal("1600 X 900", Play.Text("ResolutionText"));
        Play.Click("APPLY");
        // The new field of view has to reach the saved key, the player and every portal camera.
        Play.Frames(3);
        Assert.Equal(70, PlayerPrefs.GetFloat("Fov", 0));
        Assert.Equal(70, Player.instance.normalFOV);
        Assert.All(PortalCamera.allCameras, c => Assert.Equal(70, c.fieldOfView));
        Assert.Equal(1600, Screen.width);

        Play.Click("CONTROLS");
        // Sensitivity 100 maps to the player's maximum. Invert toggles from 0 to 1, and one step
        // up the keyboard list selects AZERTY with Z as the forward key.
        GameObject.Find("SENSITIVITY").GetComponent<UnityEngine.UI.Slider>().value = 100;
        Play.Click("INVERT");
        Play.Click("KEYBOARD+");
        Assert.Equal("AZERTY", Play.Text("KeyboardText"));
        Play.Click("APPLY");
        Assert.Equal(Player.instance.maxSensitivity, Player.instance.mouseSensitivity);
        Assert.Equal(1, Player.instance.invertMouse);
        Assert.Equal(KeyCode.Z, Player.instance.forwardKey);

        Play.Click("CONTROLS");
        Play.Click("KEYBOARD-");
        GameObject.Find("SMOOTHING").GetComponent<UnityEngine.UI.Slider>().value = 10;
        // RESET without APPLY goes back to the saved values, not the edits made on screen.
        // Smoothing returns to 75 rather than 10, and the keyboard returns to the saved AZERTY (1)
        // rather than the 0 just chosen.
        Play.Click("RESET");
        Assert.Equal(75, MenuScript.instance.currentMouseSmoothing);
        Assert.Equal(1, MenuScript.instance.currentKeyboard);
        Play.Click("CONTROLS");
        // Keyboard and invert are stepped back to their defaults and applied, so later tests move
        // with W. The field of view of 70 and the 1600 x 900 resolution stay saved.
        Play.Click("KEYBOARD-");
        Play.Click("INVERT");
        Play.Click("APPLY");
        Assert.Equal(KeyCode.W, Player.instance.forwardKey);

        Play.Click("START");
        Play.Frames(70);
        Play.NoErrors();
    }

    [Fact]
    public void Job09_TelevisionChannelsAreSeededByTheRoomCycleScenesAndRender()
    {
        Room room = Game.instance.inRoom;
        TelevisionStation main = TelevisionGenerator.mainStation;
        Assert.Same(room, main.stationRoom);
        Assert.Same(main, room.tvStation);

        // Scenes cycle: each scene starts with its own palette on the channel's screen material.
        Material screen = room.tvScreenMaterials[0];
        float palette = screen.GetFloat("_Palette1");
        // A different palette value on the shared screen material shows that a new scene has
        // started within 400 frames.
        Assert.True(Play.Until(() => screen.GetFloat("_Palette1") != palette, 400));

        // The channel cameras are rendered in turn, two a frame.
        int rendered = main.channels.Sum(c => c.channelCamera.renderCount);
        Play.Frames(10);
        // Ten frames at two channel renders a frame gives exactly 20 more renders in total.
        Assert.Equal(rendered + 20, main.channels.Sum(c => c.channelCamera.renderCount));

        // Scene things animate their shader values.
        ST_CycleQuad quad = Object.FindObjectsOfType<ST_CycleQuad>().First(q => q.enabled);
        float offset = quad.quadMeshRenderer.material.GetFloat("_OffsetX");
        Assert.True(Play.Until(() => quad.quadMeshRenderer.material.GetFloat("_OffsetX") != offset, 120));

        // The room behind a door gets the secondary station, with the same seeds; entering that
        // room makes it the main one.
        TelevisionStation secondary = TelevisionGenerator.secondaryStation;
        // A door being entered starts the secondary station for the room behind it, built from the
        // same channel seeds. Entering the room then swaps the two stations.
        TelevisionGenerator.PortalEntered(room);
        TelevisionGenerator.StartSecondary();
        Assert.Equal(main.channelSeeds, secondary.channelSeeds);
        TelevisionGenerator.StopSecondary();
        TelevisionGenerator.RoomEntered(room);
        // After the swap the secondary station is the main one and belongs to the room. Later
        // tests read `TelevisionGenerator.mainStation` as this station.
        Assert.Same(secondary, TelevisionGenerator.mainStation);
        Assert.Same(secondary, room.tvStation);

        // A loop that turns the pitch round plays on backwards from its start.
        TelevisionChannel channel = secondary.channels[0];
        AudioSource source = channel.GetComponent<AudioSource>();
        AudioClip[] clips = channel.audioClips;
        // The clip is four seconds of mono audio at 44100 Hz, 176400 samples in all.
        channel.audioClips = new[] { AudioClip.Create("Long", 44100 * 4, 1, 44100, false) };
        // The seed is the first one under 100 for which a freshly reinitialised FastRandom, after
        // one Next(1) draw, gives a NextDouble of at least 0.5. That seed is then passed to Play.
        int seed = Enumerable.Range(0, 100).First(s => { SharpNeatLib.Maths.FastRandom r = new SharpNeatLib.Maths.FastRandom(); r.Reinitialise(s); r.Next(1); return r.NextDouble() >= 0.5; });
        channel.paused = true;
        channel.AddActiveTelevision();
        // The channel is paused and registered as active for the duration of this check.
        channel.Play(0.5f, 1, 1, 0.1f, 1, seed);
        Assert.True(Play.Until(() => source.pitch < 0, 10));
        // 88200 samples is two seconds at 44100 Hz. Once the pitch is negative, the play position
        // has to fall 1500 samples below that point within 30 frames.
        Assert.True(Play.Until(() => source.timeSamples < 88200 - 1500, 30));
        // The channel's registration, pause flag and original clips are all put back, so later
        // tests see the station unchanged.
        channel.RemoveActiveTelevision();
        channel.paused = false;
        channel.audioClips = clips;
        Play.NoErrors();
    }

    [Fact]
    public void Job10_TelevisionSetsSettleUnsettledOnesAreRemovedAndNearbySetsPlayTheirChannel()
    {
        Room room = Game.instance.inRoom;
        // The room's sets are found by their screen material, which comes from the room's list.
        Television[] sets = Object.FindObjectsOfType<Television>().Where(t => room.tvScreenMaterials.Contains(t.screenMeshRenderer.sharedMaterial)).ToArray();
        Assert.NotEmpty(sets);
        // Settled sets have their script disabled.
        Assert.All(sets, t => Assert.False(t.enabled));

        Television moving = sets[0];
        Television settled = sets[1];
        // The first set is placed again and pushed sideways. After two frames it is still moving,
        // so hiding moving sets removes it, while the untouched set stays.
        moving.Place(moving.transform.position);
        moving.GetComponent<Rigidbody>().velocity = Vector3.right;
        Play.Frames(2);
        RoomGenerator.instance.HideMovingTelevisions(room.roomNum);
        Assert.False(moving.gameObject.activeSelf);
        Assert.True(settled.gameObject.activeSelf);

        // A channel sound the filters can be seen to pass on: the host's clips are silent.
        TelevisionChannel channelOfSet = room.tvStation.channels[settled.channelNum];
        AudioClip tone = AudioClip.Create("Tone", 44100, 1, 44100, false);
        // One second of constant 0.5 samples, so any sound that gets through the filters shows up
        // as positive data.
        tone.SetData(Enumerable.Repeat(0.5f, 44100).ToArray(), 0);
        channelOfSet.audioClips = new[] { tone };

        // Three units away the set's channel plays through one TelevisionAudio at the set's
        // position. Twenty units away all of them are disabled again, along with the channel's
        // source.
        GameScene.PlacePlayer(settled.transform.position + Vector3.right * 3);
        Play.Frames(1);
        Assert.True(Play.Until(() => channelOfSet.audioData.Any(sample => sample > 0), 30));
        TelevisionAudio sound = Object.FindObjectsOfType<TelevisionAudio>().Single(a => a.enabled && a.transform.position == settled.transform.position);
        Assert.True(sound.audioSource.isPlaying);
        AudioSource channel = channelOfSet.GetComponent<AudioSource>();
        Assert.True(channel.enabled && channel.isPlaying);

        GameScene.PlacePlayer(settled.transform.position + Vector3.right * 20);
        Play.Frames(1);
        Assert.DoesNotContain(Object.FindObjectsOfType<TelevisionAudio>(), a => a.enabled);
        Assert.False(sound.audioSource.enabled);
        Assert.False(channel.enabled);

        // A set switched off while the player stands by it gives its sound back too.
        GameScene.PlacePlayer(settled.transform.position + Vector3.right * 3);
        Play.Frames(1);
        Assert.True(channel.enabled);
        // Turning the set off while the player stays nearby releases its TelevisionAudio and
        // disables the channel source within one frame.
        settled.TurnOff();
        Play.Frames(1);
        Assert.DoesNotContain(Object.FindObjectsOfType<TelevisionAudio>(), a => a.enabled);
        Assert.False(channel.enabled);
        // The set is placed again after being turned off.
        settled.Place(settled.transform.position);
        Play.NoErrors();
    }

    [Fact]
    public void Job11_SteppingOnATextTriggerSendsSeededBrushesUntilTheyExpire()
    {
        Room room = Game.instance.inRoom;
        // The trigger used is the first one with an enabled collider within 125 units of the
        // room's centre.
        TextTrigger trigger = Object.FindObjectsOfType<TextTrigger>().First(t => t.GetComponent<Collider>().enabled && Vector3.Distance(t.position, room.transform.position) < 125);
        GameScene.PlacePlayer(trigger.position + Vector3.up);
        Play.Frames(1);
        // Stepping on the trigger sends between five and eight brushes. The room counts one active
        // trigger and switches its text camera on.
        Assert.InRange(trigger.activeBrushes, 5, 8);
        Assert.Equal(1, room.activeTriggers);
        Assert.True(room.textCamera.enabled);

        Assert.True(Play.Until(() => trigger.activeBrushes == 0, 300));
        // One frame after the last brush expires, the room drops the trigger count and turns the
        // text camera off.
        Play.Frames(1);
        Assert.Equal(0, room.activeTriggers);
        Assert.False(room.textCamera.enabled);
        Play.NoErrors();
    }

    [Fact]
    public void Job12_PostersWallpapersAndTilesComeOutTheSameStepByStepAndAllAtOnce()
    {
        // Another room is made step by step in between, so the shared materials hold its values
        // when the all-at-once call comes.
        Room room = Game.instance.inRoom;
        Room other = GameScene.LinkedPortal(room).targetPortal.room;
        PosterGenerator posters = PosterGenerator.instance;
        GameObject[] pieces = { posters.body1GameObject, posters.body2GameObject, posters.head1GameObject, posters.head2GameObject, posters.faceGameObject };
        string[] names = { "_ClipScale", "_Scale", "_OffsetX", "_OffsetY", "_ClipOffsetX", "_ClipOffsetY", "_VScale", "_Lerp1", "_Lerp2", "_ClipAmount" };
        Camera camera = posters.GetComponent<Camera>();
        // Reads the ten named floats from each of the five poster pieces' shared materials as one
        // string, 50 numbers in all.
        System.Func<string> posterValues = () => Values(pieces.Select(p => p.GetComponent<MeshRenderer>().sharedMaterial), names);

        int renders = camera.renderCount;
        PostersStepByStep(room);
        // The step-by-step run for the room gives both the reference values and the number of
        // camera renders the all-at-once call must match.
        int stepRenders = camera.renderCount - renders;
        string stepByStep = posterValues();
        PostersStepByStep(other);
        // Generating the other room has to change the values first; otherwise equal strings
        // afterwards would prove nothing.
        Assert.NotEqual(stepByStep, posterValues());
        renders = camera.renderCount;
        PosterGenerator.GenerateAllPosters(room);
        Assert.Equal(stepRenders, camera.renderCount - renders);
        Assert.Equal(stepByStep, posterValues());

        TextGenerator texts = TextGenerator.instance;
        string[] wallpaper = { "_Fade", "_Fade2", "_OffsetX", "_OffsetY", "_Rotate", "_Scale" };
        // The wallpaper material is checked the same way as the posters, without counting renders.
        TextsStepByStep(room);
        stepByStep = Values(new[] { texts.wallpaperMaterial }, wallpaper);
        TextsStepByStep(other);
        Assert.NotEqual(stepByStep, Values(new[] { texts.wallpaperMaterial }, wallpaper));
        texts.GenerateAllTexts(room);
        Assert.Equal(stepByStep, Values(new[] { texts.wallpaperMaterial }, wallpaper));

        // Accessing `.material` gives the renderer its own material instance, and the floor-tile
        // values are read from that instance.
        Material tile = IconGenerator.instance.floorTileRenderer.material;
        string[] tiles = { "_OffsetX", "_OffsetY", "_Scale", "_Rotate" };
        TilesStepByStep(room);
        stepByStep = Values(new[] { tile }, tiles);
        TilesStepByStep(other);
        Assert.NotEqual(stepByStep, Values(new[] { tile }, tiles));
        IconGenerator.GenerateAllIcons(room);
        Assert.Equal(stepByStep, Values(new[] { tile }, tiles));
        Play.NoErrors();
    }

    /// <summary>
    /// Sets up the room, then renders after each generated poster until GenerateNextPoster returns
    /// false.
    /// </summary>
    static void PostersStepByStep(Room room)
    {
        PosterGenerator.SetupPosterGen(room);
        while (PosterGenerator.GenerateNextPoster())
        {
            PosterGenerator.RenderNextPoster();
        }
    }

    /// <summary>
    /// Calls GenerateNextText until it returns false; the loop body is empty because each call does
    /// the work.
    /// </summary>
    static void TextsStepByStep(Room room)
    {
        TextGenerator.instance.SetupTextGen(room);
        while (TextGenerator.instance.GenerateNextText())
        {
        }
    }

    /// <summary>
    /// Initialises the tiles for the room, then generates them one floor at a time, from 0 to
    /// numberOfFloors - 1.
    /// </summary>
    static void TilesStepByStep(Room room)
    {
        IconGenerator.InitializeFloorTiles(room);
        for (int i = 0; i < room.numberOfFloors; i++)
        {
            IconGenerator.GenerateFloorTiles(i);
        }
    }

    /// <summary>
    /// Joins the floats of every material in turn, each name in order, separated by spaces. The "R"
    /// format gives round-trip strings, so two results match only when every float formats the
    /// same.
    /// </summary>
    static string Values(IEnumerable<Material> materials, string[] names)
    {
        return string.Join(" ", materials.SelectMany(m => names.Select(n => m.GetFloat(n).ToString("R"))));
    }

    [Fact]
    public void Job13_WaterRipplesUnderThePlayerAndPausesTelevisionRendering()
    {
        Room room = Game.instance.inRoom;
        // This ground point lies below the water surface. Standing at water height over it puts
        // the player in the water.
        Vector3 shore = GameScene.Ground(room, 115, 115);
        Assert.True(shore.y < room.water.position.y);
        GameScene.StandAt(new Vector3(shore.x, room.water.position.y, shore.z));
        Assert.True(WaterEffect.instance.enabled);
        Assert.True(WaterEffect.instance.waterCamera.enabled);

        TelevisionChannel[] channels = TelevisionGenerator.mainStation.channels;
        int rendered = channels.Sum(c => c.channelCamera.renderCount);
        Play.Frames(10);
        // While the water effect runs, the channel cameras are not rendered at all across ten
        // frames.
        Assert.Equal(rendered, channels.Sum(c => c.channelCamera.renderCount));

        int ripples = Ripples();
        WaterEffect.instance.Splash(20);
        // Splash(20) adds 17 visible ripples and Splash(30) adds another 25. Ripples parked at the
        // pool position are not counted.
        Assert.Equal(ripples + 17, Ripples());
        WaterEffect.instance.Splash(30);
        Assert.Equal(ripples + 17 + 25, Ripples());

        GameScene.StandAt(GameScene.DryGround(room));
        // After the player leaves the water, the effect switches itself off within 400 frames.
        // Channel rendering then resumes, as the render count shows.
        Assert.True(Play.Until(() => !WaterEffect.instance.enabled, 400));
        Play.Frames(2);
        Assert.True(channels.Sum(c => c.channelCamera.renderCount) > rendered);
        Play.NoErrors();
    }

    /// <summary>
    /// Counts clones named "Ripple(Clone)" that are in use, leaving out those parked at the water
    /// pool position.
    /// </summary>
    static int Ripples()
    {
        return Object.FindObjectsOfType<MeshRenderer>().Count(r => r.name == "Ripple(Clone)" && r.transform.position != WaterEffect.instance.waterPoolPosition);
    }

    [Fact]
    public void Job14_MusicSwapsOneSourceAtATimeAndFollowsIndoorOutdoor()
    {
        MusicController music = MusicController.instance;
        AudioClip[] playing = music.audioSources.Select(a => a.clip).ToArray();
        // Each music source starts with a different clip, is playing and is looping.
        Assert.Equal(playing.Length, playing.Distinct().Count());
        Assert.All(music.audioSources, a => Assert.True(a.isPlaying && a.loop));

        // One source fades out, takes a clip no source holds and fades back in.
        Assert.True(Play.Until(() => music.audioSources.Any(a => a.volume < 1), 3000));
        AudioSource fading = music.audioSources.First(a => a.volume < 1);
        AudioClip before = fading.clip;
        Assert.True(Play.Until(() => fading.clip != before, 1200));
        Assert.True(Play.Until(() => fading.volume == 1, 1200));
        Assert.Equal(music.audioSources.Length, music.audioSources.Select(a => a.clip).Distinct().Count());

        // A television's top counts as indoors; the terrain as outdoors.
        Room room = Game.instance.inRoom;
        Television set = Object.FindObjectsOfType<Television>().First(t => room.tvScreenMaterials.Contains(t.screenMeshRenderer.sharedMaterial));
        // Standing two units above a set counts as indoors and moves the mixer to the indoor
        // snapshot. Dry terrain moves it back to the outdoor snapshot.
        GameScene.StandAt(set.transform.position + Vector3.up * 2);
        Assert.Same(music.indoorSnapshot, UnityEngine.Audio.AudioMixerSnapshot.lastTransitioned);
        GameScene.StandAt(GameScene.DryGround(room));
        Assert.Same(music.outdoorSnapShot, UnityEngine.Audio.AudioMixerSnapshot.lastTransitioned);
        Play.NoErrors();
    }

    [Fact]
    public void Job15_SkyDriftsAndFogFadesInWithDistanceAndSurvivesTextureRebuilds()
    {
        Room room = Game.instance.inRoom;
        Material post = Room.playerPost.materialFXAAPreset3;
        // The post effect's fade depends on where the player stands: 0.5 at 57.5, 0.001 at 20, and
        // above 0.6 at 60 later on, in the same room and column.
        GameScene.StandAt(GameScene.Ground(room, 0, 57.5f));
        Assert.Equal(0.5f, post.GetFloat("_FadeAmount"), 2);
        GameScene.StandAt(GameScene.Ground(room, 0, 20));
        Assert.Equal(0.001f, post.GetFloat("_FadeAmount"), 4);
        Assert.Equal(room.fog, post.GetColor("_FadeColor"));

        Vector4 sky = room.skyMaterial.GetVector("_Position");
        Play.Frames(5);
        // The sky position is compared as strings before and after five frames.
        Assert.NotEqual(sky.ToString(), room.skyMaterial.GetVector("_Position").ToString());

        GameScene.StandAt(GameScene.Ground(room, 0, 60));
        // Recording the render textures disables the player's post effect. While it is off, the
        // fade keeps its last value of 0.001 even though the player now stands at 60.
        Game.instance.RecordRenderTextures();
        Assert.False(Room.playerPost.enabled);
        Play.Frames(3);
        Assert.Equal(0.001f, post.GetFloat("_FadeAmount"), 4);
        // Updating the textures re-enables the effect and restores the room's fog colour, and one
        // frame later the fade follows the new position.
        Game.instance.UpdateRenderTextures();
        Assert.True(Room.playerPost.enabled);
        Assert.Equal(room.fog, post.GetColor("_FadeColor"));
        Play.Frames(1);
        Assert.True(post.GetFloat("_FadeAmount") > 0.6f);
        Play.NoErrors();
    }

    [Fact]
    public void RuleDoorsOfNeighboursAgreeAndPairOppositeSlots()
    {
        for (int i = 0; i < 8; i++)
        {
            // The reverse slot is opposite and its own inverse. For example, 6 maps to 2 and 2
            // maps back to 6.
            Assert.Equal((i + 4) % 8, Room.ReversePortalIndex(i));
            Assert.Equal(i, Room.ReversePortalIndex(Room.ReversePortalIndex(i)));
        }
        int pairs = 0;
        foreach (Room room in Pooler.rooms.Where(r => r.isGenerated))
        {
            for (int i = 0; i < 8; i++)
            {
                Room neighbour = room.connectedRooms[i];
                // Only pairs where both rooms are generated are compared; an empty slot or an
                // ungenerated neighbour is skipped.
                if (neighbour == null || !neighbour.isGenerated)
                {
                    continue;
                }
                int back = Room.ReversePortalIndex(i);
                Assert.Equal(room.connections[i], neighbour.connections[back]);
                // The neighbour's coordinates are the room's coordinates plus the offset for that
                // slot, within 0.001.
                Assert.True((room.roomCoordinates + room.roomCheckDistances[i] - neighbour.roomCoordinates).magnitude < 0.001f);
                pairs++;
            }
        }
        // Each pair is counted from both of its rooms.
        Assert.True(pairs >= 8);
    }

    [Fact]
    public void RuleJumpIsTakenOnTheGroundOrWithinTheLeewayAfterLeavingIt()
    {
        Vector3 ground = GameScene.DryGround(Game.instance.inRoom);
        GameScene.StandAt(ground);
        Play.Hold(KeyCode.Space, 1);
        // A jump from the ground gives an upward speed above 3.
        Assert.True(Player.playerRigidbody.velocity.y > 3);
        // Up in the air, then down again: a jump is over once the player lands.
        Play.Frames(10);
        GameScene.StandAt(ground);

        // Four units up and three frames into the fall, the player is no longer grounded but the
        // jump is still taken.
        GameScene.PlacePlayer(ground + Vector3.up * 4);
        Play.Frames(3);
        Assert.False(Player.instance.isGrounded);
        Play.Hold(KeyCode.Space, 1);
        Assert.True(Player.playerRigidbody.velocity.y > 3);
        Play.Frames(10);
        GameScene.StandAt(ground);
        // Eight units up and twenty frames into the fall, the jump is refused and the player keeps
        // falling.
        GameScene.PlacePlayer(ground + Vector3.up * 8);
        Play.Frames(20);
        Play.Hold(KeyCode.Space, 1);
        Assert.True(Player.playerRigidbody.velocity.y < 0);
        GameScene.StandAt(ground);
        Play.NoErrors();
    }

    [Fact]
    public void RuleHoldingTheLeftButtonZoomsAndAShortClickJumps()
    {
        Camera camera = Player.instance.playerCamera;
        GameScene.StandAt(GameScene.DryGround(Game.instance.inRoom));
        Input.SetMouseButton(0, true);
        Play.Frames(60);
        // A long hold narrows the view by more than 20 degrees. Releasing it after the hold does
        // not jump, and the view widens back to normal within 60 frames.
        Assert.True(camera.fieldOfView < Player.instance.normalFOV - 20);
        Input.SetMouseButton(0, false);
        Play.Frames(2);
        Assert.True(Player.playerRigidbody.velocity.y < 1);
        Play.Frames(60);
        Assert.Equal(Player.instance.normalFOV, camera.fieldOfView, 0);

        // A click of two frames is short enough to jump instead of zooming.
        Input.SetMouseButton(0, true);
        Play.Frames(2);
        Input.SetMouseButton(0, false);
        Play.Frames(2);
        Assert.True(Player.playerRigidbody.velocity.y > 3);
        Play.Frames(10);
        GameScene.StandAt(GameScene.DryGround(Game.instance.inRoom));
        Play.NoErrors();
    }

    [Fact]
    public void RuleThePlayerCrouchesUnderALowCeilingAndCannotJumpThere()
    {
        Vector3 ground = GameScene.DryGround(Game.instance.inRoom);
        GameScene.StandAt(ground);
        GameObject ceiling = new GameObject("Ceiling");
        // The box's underside is 1.5 units above the ground, low enough for the player to crouch
        // to a head height under 1 after 60 frames.
        ceiling.transform.position = ground + Vector3.up * 1.6f;
        ceiling.AddComponent<BoxCollider>().size = new Vector3(4, 0.2f, 4);
        Play.Frames(60);
        Assert.True(Player.headPosition.y < 1);
        Play.Hold(KeyCode.Space, 1);
        Assert.True(Player.playerRigidbody.velocity.y < 1);

        Object.Destroy(ceiling);
        Play.Frames(60);
        // Once the box is destroyed, the head returns to its standing height within a tenth of a
        // unit.
        Assert.Equal(Player.instance.headHeight, Player.headPosition.y, 1);
        Play.NoErrors();
    }

    [Fact]
    public void RuleFootstepsFollowTheSurface()
    {
        Player player = Player.instance;
        AudioSource steps = player.GetComponent<AudioSource>();
        HashSet<AudioClip> heard = new HashSet<AudioClip>();
        GameScene.StandAt(GameScene.DryGround(Game.instance.inRoom));
        GameScene.Face(Vector3.right);
        Input.SetKey(KeyCode.W, true);
        // The last one-shot is recorded every frame for 90 frames of walking. Dry terrain must
        // give only earth steps and no structure steps.
        for (int i = 0; i < 90; i++)
        {
            Play.Frames(1);
            heard.Add(steps.lastOneShot);
        }
        Input.SetKey(KeyCode.W, false);
        Assert.Contains(heard, clip => player.earthSteps.Contains(clip));
        Assert.DoesNotContain(heard, clip => player.structureSteps.Contains(clip));
        Play.NoErrors();
    }

    [Fact]
    public void RuleRSavesAScreenshotTwiceTheScreenSize()
    {
        string folder = System.IO.Directory.GetCurrentDirectory();
        // Only .png files that did not exist before the key press count as the new screenshot.
        HashSet<string> before = new HashSet<string>(System.IO.Directory.GetFiles(folder, "*.png"));
        Play.Hold(KeyCode.R, 1);
        string[] shots = System.IO.Directory.GetFiles(folder, "*.png").Where(f => !before.Contains(f)).ToArray();
        Assert.Single(shots);
        byte[] png = System.IO.File.ReadAllBytes(shots[0]);
        // The file is deleted once read, so the folder is left as it was.
        System.IO.File.Delete(shots[0]);
        // PNG stores the width big-endian in bytes 16 to 19, and only the low two bytes are read
        // here. At 1600 wide, a 3200-pixel image gives 0x0C and 0x80, and 12 << 8 | 128 = 3200.
        Assert.Equal(Screen.width * 2, (png[18] << 8) | png[19]);
        Assert.Equal(Screen.height * 2, (png[22] << 8) | png[23]);
    }

    [Fact]
    public void RuleReturnedSceneThingsGoBackToTheirOwnPool()
    {
        SceneThing thing = Pooler.GetSceneThing(1);
        thing.ReturnToPool();
        List<SceneThing> taken = new List<SceneThing>();
        // Things of type 1 are taken until the returned one comes back, with at most 100 tries.
        // All of them are returned afterwards, so the pool ends up whole.
        while (taken.Count < 100 && !taken.Contains(thing))
        {
            taken.Add(Pooler.GetSceneThing(1));
        }
        taken.ForEach(t => t.ReturnToPool());
        Assert.Contains(thing, taken);
        Assert.IsType<STT_Seq>(Pooler.GetSceneThingText(0));
        Play.NoErrors();
    }

    [Fact]
    public void RuleFloorTexturesFilterAndRepeat()
    {
        Room[] rooms = Pooler.rooms.Where(r => r.hasFloorTextures).ToArray();
        // At least two pooled rooms must have floor textures.
        Assert.True(rooms.Length >= 2);
        foreach (Room room in rooms)
        {
            foreach (Material floor in room.floorMaterials)
            {
                RenderTexture texture = (RenderTexture)floor.GetTexture("_FMap");
                Assert.Equal(FilterMode.Bilinear, texture.filterMode);
                Assert.Equal(TextureWrapMode.Repeat, texture.wrapMode);
            }
        }
    }

    [Fact]
    public void RuleEveryTelevisionScreenKnowsItsTileCount()
    {
        foreach (Room room in Pooler.rooms)
        {
            Assert.All(room.tvScreenMaterials, m => Assert.Equal(2, m.GetFloat("_TilesPerSide")));
        }
    }

    [Fact]
    public void RuleSmallColourShiftsTakeTheirWholeRangeBothWays()
    {
        // 200 shifts of a mid hue are sorted by direction. Each must move the hue between 0.05 and
        // 0.1, with a little slack for float rounding. Max and Min throw on an empty list, so both
        // directions must occur and each must spread more than 0.03.
        List<float> down = new List<float>();
        List<float> up = new List<float>();
        ColorHSL colour = new ColorHSL(0.5f, 0.5f, 0.5f, 1);
        for (int i = 0; i < 200; i++)
        {
            ColorHSL shifted = RoomGenerator.instance.shiftColSmall(colour);
            (shifted.h < colour.h ? down : up).Add(Mathf.Abs(shifted.h - colour.h));
        }
        Assert.All(down.Concat(up), d => Assert.InRange(d, 0.0499f, 0.1001f));
        Assert.True(down.Max() - down.Min() > 0.03f);
        Assert.True(up.Max() - up.Min() > 0.03f);
    }

    [Fact]
    public void RuleTelevisionsPlacedFollowTheRoomsComplexity()
    {
        // A free room 50 coordinate units beside the start room is generated, counted and cleared
        // again.
        Room room = Room.freeRooms.Dequeue();
        room.SetCoords(GameScene.Room(0).roomCoordinates.x + 50, GameScene.Room(0).roomCoordinates.y);
        room.GenerateConnections();
        RoomGenerator.instance.AddToGenerateList(room);
        Assert.True(Play.Until(() => RoomGenerator.isCompleted, 100));

        // The cast truncates. For example, 10 televisions per room at complexity 0.5 gives
        // (int)(10 * 0.7) = 7.
        int expected = (int)(RoomGenerator.instance.numberOfTelevisionsPerRoom * Mathf.Clamp01(RoomGenerator.instance.complexity + 0.2f));
        Assert.InRange(expected, 1, RoomGenerator.instance.numberOfTelevisionsPerRoom - 1);
        Assert.Equal(expected, Object.FindObjectsOfType<Television>().Count(t => room.tvScreenMaterials.Contains(t.screenMeshRenderer.sharedMaterial)));
        room.ReturnPortalsAndClearRoom();
        Play.NoErrors();
    }

    [Fact]
    public void RuleMenuSettingsHaveDefaultsAndComeBackFromTheirKeys()
    {
        MenuScript menu = MenuScript.instance;
        // With every key deleted, loading gives the defaults. The order is volume, field of view,
        // resolution, fullscreen, FXAA, MSAA, sensitivity, smoothing, invert, head bob and
        // keyboard.
        PlayerPrefs.DeleteAll();
        menu.LoadSettings();
        // Values are boxed, and a boxed float never equals a boxed int. The expected list must
        // therefore match each setting's type, such as 75f for volume but 1 for fullscreen.
        Assert.Equal(new object[] { 75f, 90f, new Vector2(Screen.width, Screen.height), 1, 1, 1, 50f, 75f, 0, 1, 0 }, Settings(menu));

        menu.currentVolume = 20;
        menu.currentFov = 100;
        menu.currentResolution = new Vector2(1280, 720);
        menu.fullscreen = 0;
        menu.fxaa = 0;
        menu.msaa = 3;
        menu.currentMouseSensitivity = 10;
        menu.currentMouseSmoothing = 5;
        menu.currentInvert = 1;
        menu.currentHeadBob = 0;
        menu.currentKeyboard = 2;
        object[] saved = Settings(menu);
        menu.SaveSettings();
        // Two settings are changed after saving, so loading has to restore them from their keys.
        menu.currentVolume = 75;
        menu.currentKeyboard = 0;
        menu.LoadSettings();
        Assert.Equal(saved, Settings(menu));
        // The keys are deleted and the defaults loaded again, so no saved setting carries over to
        // later tests.
        PlayerPrefs.DeleteAll();
        menu.LoadSettings();
    }

    static object[] Settings(MenuScript m)
    {
        // Gathers the settings into an array in the same order as the expected defaults.
        return new object[] { m.currentVolume, m.currentFov, m.currentResolution, m.fullscreen, m.fxaa, m.msaa, m.currentMouseSensitivity, m.currentMouseSmoothing, m.currentInvert, m.currentHeadBob, m.currentKeyboard };
    }

    [Fact]
    public void ZzExitTurnsTheMusicOffFadesAndQuits()
    {
        Play.Hold(KeyCode.Escape, 1);
        Play.Frames(60);
        Play.Click("EXIT");
        // Clicking EXIT switches the mixer to the off snapshot straight away. The quit request
        // follows within 100 frames, by which time the fader is fully opaque.
        Assert.Same(MusicController.instance.offSnapshot, UnityEngine.Audio.AudioMixerSnapshot.lastTransitioned);
        Assert.False(Application.quitRequested);
        Assert.True(Play.Until(() => Application.quitRequested, 100));
        Assert.Equal(1, MenuScript.instance.faderCanvasGroup.alpha);

        // The controller of a Game scene loaded again follows indoor and outdoor once more.
        MusicController next = Object.Instantiate(MusicController.instance.gameObject).GetComponent<MusicController>();
        next.SetIndoor();
        Assert.Same(next.indoorSnapshot, UnityEngine.Audio.AudioMixerSnapshot.lastTransitioned);
        Play.NoErrors();
    }
}
