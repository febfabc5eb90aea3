/*
 * Sets up and starts the game scene, and applies settings changes while it runs. Start initializes
 * the player, the water effect and the generator singletons, and builds a 4 by 4 grid of rooms. A
 * coroutine then takes the first free room as the start room, generates it in instant mode, places
 * the player and opens the start menu. UpdateSettings sends field of view, key bindings and mouse
 * values to the player. When display settings differ from the live screen, ChangeRes backs up each
 * pooled room, switches resolution and MSAA, then regenerates every room's texts, posters, floor
 * textures and icons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, which runs before any Start, so other components' Start methods can read
    /// it.
    /// </summary>
    public static Game instance;
    public Room inRoom;
    MenuScript settings;

    public Vector3 startPosition;
    public float startHorizontalLook;
    public float startVerticalLook;
    public int startSeed;
    public Vector2 startCoord;

    GameObject currentPrefab;
    Room currentRoom;

    public GameObject roomPrefab;
    public Room startRoom;

    /// <summary>
    /// One row per keyboard layout, chosen by settings.currentKeyboard (0 to 2). The columns are
    /// forward, left, backward, right and jump, in the order SetKeyboard reads them.
    /// </summary>
    KeyCode[,] keyboards = new KeyCode[,]
    {
        { KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.Space }, //WASD
        { KeyCode.Z, KeyCode.Q, KeyCode.S, KeyCode.D, KeyCode.Space }, //ZQSD
        { KeyCode.Keypad8, KeyCode.Keypad4, KeyCode.Keypad5, KeyCode.Keypad6, KeyCode.Keypad0 } //NUMPAD
    };

    private void Awake()
    {
        instance = this;  
    }
    void Start()
    {
        Player.instance.Initialize();
        WaterEffect.instance.Initialize();
        settings = MenuScript.instance;

        // Fills Room.freeRooms, and DoStartGame dequeues from it, so this must run before that
        // coroutine starts.
        CreateRooms();

        Pooler.instance.FillPools();
        RoomGenerator.instance.Initialize();
        PosterGenerator.instance.Initialize();
        TextGenerator.instance.Initialize();
        TelevisionGenerator.instance.Initialize();

        StartCoroutine(DoStartGame());
        // Only stops per-frame callbacks; the coroutine started above keeps running.
        enabled = false;
    }

    IEnumerator DoStartGame()
    {
        // The queue is first-in first-out, so this is Room0, the first room CreateRooms made, at
        // (-1125, 0, -1125).
        startRoom = currentRoom = Room.freeRooms.Dequeue();

        // A zero startCoord means "random", so the coordinate (0, 0) itself cannot be requested
        // here.
        if (startCoord == Vector2.zero)
            currentRoom.SetRandomCoordinates();
        else
            currentRoom.SetCoords(startCoord.x, startCoord.y);

        // Rebuilds connections now that the coordinates have been set; CreateRooms already built
        // them once before any coordinates were assigned.
        currentRoom.GenerateConnections();

        RoomGenerator.instance.SetInstant(true);
        currentRoom.generateStartPos = true;
        RoomGenerator.instance.AddToGenerateList(currentRoom);

        // Waits for the start room to finish generating; the generator's flag is polled once per
        // frame.
        while (!RoomGenerator.isCompleted)
            yield return null;

        yield return null;
        Player.instance.transform.position = startPosition;
        Player.instance.lookVertical = startVerticalLook;
        Player.instance.lookHorizontal = startHorizontalLook;
        yield return null;

        // Waits a second time after the player is placed, so StartMenu only runs once the
        // generator reports completion at this point too.
        while (!RoomGenerator.isCompleted)
            yield return null;

        MenuScript.instance.StartMenu();
        yield return null;
        // Instant mode is switched off one frame after the menu opens.
        RoomGenerator.instance.SetInstant(false);
    }

    void CreateRooms()
    {
        int currentRoomNum = 0;
        Vector3 roomPos = Vector3.zero;

        // Four positions per axis (-1125, -375, 375, 1125), 750 apart, giving 16 rooms. Room k
        // sits at column k % 4 and row k / 4, so Room5 is at (-375, 0, -375).
        for (int z = -1125; z <= 1125; z += 750)
        {
            for (int x = -1125; x <= 1125; x += 750)
            {
                roomPos.x = x;
                roomPos.z = z;

                currentPrefab = Instantiate(roomPrefab, roomPos, Quaternion.identity) as GameObject;
                currentPrefab.name = "Room" + currentRoomNum.ToString();
                currentRoom = currentPrefab.GetComponent<Room>();
                currentRoom.roomNum = currentRoomNum;
                currentRoom.InitializeRoom();
                currentRoom.GenerateConnections();

                Room.freeRooms.Enqueue(currentRoom);
                Pooler.rooms.Add(currentRoom);
                currentRoomNum++;
            }
        }
    }

    public void UpdateSettings()
    {
        Player.instance.playerCamera.fieldOfView = settings.currentFov;
        Player.instance.normalFOV = settings.currentFov;
        PortalCamera.SetPortalCameraFOV(settings.currentFov);

        // fullscreen is stored as an int, where any value above 0 means fullscreen. The resolution
        // coroutine runs only if MSAA, width, height or fullscreen differs from what is live now.
        if (QualitySettings.antiAliasing != settings.msaaValues[settings.msaa]
            || settings.currentResolution.x != Screen.width
            || settings.currentResolution.y != Screen.height
            || Screen.fullScreen != (settings.fullscreen > 0))
        {
            StartCoroutine(ChangeRes());
        }

        SetKeyboard(settings.currentKeyboard);

        // The sliders run from 0 to 100. Sensitivity maps linearly, while smoothing is raised to
        // the power 0.75 first. A smoothing setting of 50 gives 0.5^0.75 ≈ 0.59, so the slider's
        // midpoint sits about 59% of the way from minSmoothing to maxSmoothing.
        Player.instance.mouseSensitivity = Mathf.Lerp(Player.instance.minSensitivity, Player.instance.maxSensitivity, settings.currentMouseSensitivity / 100f);
        Player.instance.mouseSmoothing = Mathf.Lerp(Player.instance.minSmoothing, Player.instance.maxSmoothing, Mathf.Pow(settings.currentMouseSmoothing / 100f, 0.75f));
        Player.instance.invertMouse = settings.currentInvert;
        Player.instance.doHeadBob = settings.currentHeadBob > 0;
    }

    /// <summary>
    /// Room fog and text state are backed up one frame before the resolution and MSAA change and
    /// rebuilt one frame after it.
    /// </summary>
    IEnumerator ChangeRes()
    {
        RecordRenderTextures();
        yield return null;

        Screen.SetResolution((int)settings.currentResolution.x, (int)settings.currentResolution.y, settings.fullscreen > 0);
        QualitySettings.antiAliasing = settings.msaaValues[settings.msaa];

        yield return null;

        UpdateRenderTextures();
    }

    public void RecordRenderTextures()
    {
        for (int i = 0; i < Pooler.rooms.Count; i++)
        {
            Pooler.rooms[i].BackupFog();
            Pooler.rooms[i].BackupText();
        }
    }

    /// <summary>
    /// Regenerates texts, posters, floor textures (only for rooms that have them) and icons for
    /// each room. It then restores the text camera and fog saved by RecordRenderTextures, so it
    /// pairs with that call.
    /// </summary>
    public void UpdateRenderTextures()
    {
        for (int i = 0; i < Pooler.rooms.Count; i++)
        {
            TextGenerator.instance.GenerateAllTexts(Pooler.rooms[i]);
            PosterGenerator.GenerateAllPosters(Pooler.rooms[i]);
            if (Pooler.rooms[i].hasFloorTextures)
            {
                Pooler.rooms[i].GetFloorTextures();
            }
            IconGenerator.GenerateAllIcons(Pooler.rooms[i]);
            Pooler.rooms[i].RestoreTextCam();
            Pooler.rooms[i].RestoreFog();
        }        
    }

    /// <summary>
    /// keyboardIndex must be 0, 1 or 2; any other value is outside the keyboards array and throws.
    /// </summary>
    void SetKeyboard(int keyboardIndex)
    {
        Player.instance.forwardKey = keyboards[keyboardIndex, 0];
        Player.instance.leftKey = keyboards[keyboardIndex, 1];
        Player.instance.backwardKey = keyboards[keyboardIndex, 2];
        Player.instance.rightKey = keyboards[keyboardIndex, 3];
        Player.instance.jumpKey = keyboards[keyboardIndex, 4];
    }
}
