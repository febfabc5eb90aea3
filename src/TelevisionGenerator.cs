/*
 * Owns two TelevisionStations and splits per-frame channel rendering between them. The main one
 * serves the room the player is in, and the secondary one is built when a portal is entered.
 * Initialize must run before either station is used: it loads the phrase text that STT_Seq reads
 * and sets numberOfChannels from the texture grid. Update renders channelsPerFrame channels a
 * frame and gives one of them to the secondary station while it is active. Entering the secondary
 * station's room swaps the two stations instead of regenerating.
 */
using UnityEngine;

public class TelevisionGenerator : MonoBehaviour {
    public static TelevisionGenerator instance;

    public TextAsset televisionTextAsset;

    public static string[] televisionTextFullPhrases;
    public static string[][] televisionTextPhrases;

    public static TelevisionStation mainStation;
    public static TelevisionStation secondaryStation;
    static TelevisionStation currentStation;

    public int economyRate;
    public int normalRate;
    int channelsPerFrame;

    public int channelsPerTextureSide;
    public static int numberOfChannels;
    public int textureSize;

    public int minScenes;
    public int maxScenes;

    static bool renderSecondary;

    void Awake() {
        channelsPerFrame = normalRate;
        instance = this;
        // Stays off until RoomEntered builds a main station.
        enabled = false;
    }

    public static void StopSecondary() {
        secondaryStation.Pause();
        renderSecondary = false;
    }

    public static void StartSecondary() {
        secondaryStation.Unpause();
        renderSecondary = true;
    }

    public void SetEconomy() {
        channelsPerFrame = economyRate;

    }

    public void SetNormal() {
        channelsPerFrame = normalRate;

    }

    public void Initialize() {
        mainStation = transform.GetChild(0).GetComponent<TelevisionStation>();
        secondaryStation = transform.GetChild(1).GetComponent<TelevisionStation>();

        // Text is uppercased, and each '\r' ends a phrase. For example, "Hello there\rGood night"
        // gives the phrases HELLO THERE and GOOD NIGHT, which then split into words on single
        // spaces.
        televisionTextFullPhrases = televisionTextAsset.text.ToUpper().Split('\r');
        televisionTextPhrases = new string[televisionTextFullPhrases.Length][];

        for (int i = 0; i < televisionTextFullPhrases.Length; i++) {
            televisionTextPhrases[i] = televisionTextFullPhrases[i].Split(' ');
        }
        // A grid of channelsPerTextureSide squared cells, for example 4 per side gives 16
        // channels.
        numberOfChannels = channelsPerTextureSide * channelsPerTextureSide;

        mainStation.Initialize();
        secondaryStation.Initialize();
    }

    void Update() {
        // The frame budget stays the same. For example, with 4 channels per frame and the
        // secondary station active, the main station gets 3 and the secondary gets 1.
        int p = renderSecondary ? channelsPerFrame - 1 : channelsPerFrame;
        for (int i = 0; i < p; i++) {
            mainStation.RenderNext();
        }
        if (renderSecondary) {
            secondaryStation.RenderNext();
        }
    }

    public static void RoomEntered(Room room) {
        // That room was already built through a portal, so its station is promoted instead of
        // rebuilt.
        if (room == secondaryStation.stationRoom) {
            SwapStations();
        }
        else {
            instance.enabled = true;
            mainStation.SetStation(room);

            mainStation.Generate();
        }

    }

    public static void PortalEntered(Room r) {
        secondaryStation.SetStation(r);

        secondaryStation.Generate();
    }

    /// <summary>
    /// currentStation is a temporary for the swap. The new main station is unpaused, since
    /// StopSecondary may have paused it.
    /// </summary>
    static void SwapStations() {
        currentStation = mainStation;
        mainStation = secondaryStation;
        secondaryStation = currentStation;
        mainStation.Unpause();
    }

}
