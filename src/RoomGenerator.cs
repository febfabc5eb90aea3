/*
 * Builds the rooms' multi-floor buildings, props and terrain a little at a time across frames.
 * AddToGenerateList queues a room. Update then takes the nearest queued room, DefineGeneration
 * seeds roomRand from it and fills generatorStepQueue with coroutine steps, and Update advances
 * those steps until the frameTime budget runs out, while hardYield makes later frames skip work.
 * Every step reads and writes static grids and heightmaps sized once in Awake, so one room is
 * built at a time and the step order carries data forward: floor plans, atriums and walkways feed
 * walls; walls feed portals and paintings; and the grids then shape the terrain. Geometry is added
 * to the room's mesh objects and combined per floor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CatlikeCoding.Noise;

/// <summary>
/// Keeps most of its state in static fields shared by every step. Awake resizes those fields and
/// sets instance, so a second component in the scene would replace both.
/// </summary>
public class RoomGenerator : MonoBehaviour
{
    /// <summary>
    /// Written once, to the coordinates of the first room DefineGeneration sees while this still
    /// holds Vector2.zero.
    /// </summary>
    private Vector2 start = Vector2.zero;
    private Vector3 startPosition = Vector3.zero;

    /// <summary>
    /// Set in Awake; other code reaches the generator through it.
    /// </summary>
    public static RoomGenerator instance;
    /// <summary>
    /// Scratch references reused while creating or placing one object at a time; they hold nothing
    /// between steps.
    /// </summary>
    private static GameObject currentPrefab;

    /// <summary>
    /// DefineGeneration fills this with one room's steps in run order and Update drains it. A room
    /// is done when the current step ends and this queue is empty.
    /// </summary>
    public Queue<IEnumerator> generatorStepQueue = new Queue<IEnumerator>();

    public GameObject[] televisionPrefab;
    public GameObject televisionQuadPrefab;
    /// <summary>
    /// Televisions created per room slot in Initialize. PlaceTelevisions shows a share of them set
    /// by complexity and turns the rest off.
    /// </summary>
    public int numberOfTelevisionsPerRoom;
    /// <summary>
    /// Chance for each further television at one spot. PlaceTelevisions keeps stacking while
    /// roomRand.nextValue falls below it, so it must be above zero for placement to finish.
    /// </summary>
    public float televisionChance;
    private static Television currentTelevision;

    /// <summary>
    /// Set by AddToGenerateList and cleared by Update once a room finishes with nothing left
    /// queued. Update does no generation work while it is false.
    /// </summary>
    public static bool isGenerating = false;
    /// <summary>
    /// Per-frame time budget in normal mode. frameTime is the value Update compares against, and
    /// SetInstant switches it between this and one second.
    /// </summary>
    public float generateFrameTime;
    public float frameTime;
    /// <summary>
    /// Room whose steps are running; null means Update should pick the next queued room.
    /// roomBeingGeneratedNum is its roomNum and indexes the per-slot tables worldMapPositions,
    /// worldMapMeshPositions and televisions, which hold 16 slots.
    /// </summary>
    private static Room RoomBeingGenerated;
    private static int roomBeingGeneratedNum = 0;

    /// <summary>
    /// Step coroutine being advanced. Update calls MoveNext on it until it ends, then dequeues the
    /// next one.
    /// </summary>
    private static IEnumerator currentGenStep;
    private static Portal currentPortal;

    /// <summary>
    /// Side length of every working heightmap. The floor plan grid maps onto it through
    /// mapToRoomRatio, and SetTerrain resamples it to finalTerrainHeightmapResolution for the
    /// terrain data.
    /// </summary>
    public int terrainHeightmapResolution;
    public int finalTerrainHeightmapResolution;
    /// <summary>
    /// World height of one floor and of floor 0 above the base. CalculateWorldPositions uses them
    /// to place cells, and PositionToFloor inverts them.
    /// </summary>
    public float floorHeight;
    public float distanceFromGround;
    /// <summary>
    /// x sets the floor plan size in Awake and is then rewritten to fit the heightmap spacing; y is
    /// the world height that HeightToTerrainHeight divides by.
    /// </summary>
    public Vector3 terrainSize;
    public float roomTileSize;
    /// <summary>
    /// DefineGeneration replaces these inspector values for each room, and CalculateMargins turns
    /// them into the usable cell ranges.
    /// </summary>
    public float roomMargin;
    public float walkwayMargin;
    /// <summary>
    /// Step limits for a walkway's walk out of a room and for its later path toward stairs. Both
    /// are rolled per room and compared with integer counters.
    /// </summary>
    public float walkwayTries;
    public float stairTries;
    /// <summary>
    /// The inspector value sizes every grid in Awake. DefineGeneration then replaces it with the
    /// room's own floor count, which is what the loops use.
    /// </summary>
    public int numberOfFloors;
    /// <summary>
    /// Rolled per room. It scales the number of floor plan draws in GenerateFloorplans and the
    /// share of televisions shown.
    /// </summary>
    public float complexity;
    public float supportChance;
    /// <summary>
    /// Rerolled for each walkway and each walkway step; a roll above it turns the path 90 degrees.
    /// </summary>
    public float walkwayStraightness;
    /// <summary>
    /// Rolled per room, then replaced at every walkway step by a value that grows with the step
    /// count.
    /// </summary>
    public float stairChance;
    public float walkwayChance;
    public float windowChance;
    public float paintingChance;
    public int numberOfPaintings;

    /// <summary>
    /// Cell range for rooms, set per room by CalculateMargins. Range draws stay below the maximum
    /// while mapClamp allows it, and several loops reach one cell past either end.
    /// </summary>
    private static int minUsableFloorplan;
    private static int maxUsableFloorplan;

    /// <summary>
    /// Wider cell range, from the smaller walkwayMargin. Walkway ends and door searches must stay
    /// inside it.
    /// </summary>
    private static int minUsableWalkwayFloorplan;
    private static int maxUsableWalkwayFloorplan;

    /// <summary>
    /// Grid scale values set in Awake: floorPlanSize cells per side, mapToRoomRatio heightmap
    /// samples per cell, half of that for centring, and worldSpacing world units per heightmap
    /// sample.
    /// </summary>
    private static int floorPlanSize;
    private static float mapToRoomRatio;
    private static float mapToRoomRatioHalf;
    private static float worldSpacing;

    /// <summary>
    /// The three heightmaps that the terrain generator steps fill, in this order. MixTerrain blends
    /// them into heightmap1, which then carries the terrain to SetTerrain; heightmap2 is reused
    /// afterwards as scratch for neighbourhood sums.
    /// </summary>
    private static float[,] heightmap1;
    private static float[,] heightmap2;
    private static float[,] heightmapMix;

    /// <summary>
    /// Working buffers for DegradeTerrain: heightmapTemp points at the map being changed, and
    /// heightmapDegrade holds the new values until they are copied back.
    /// </summary>
    private static float[,] heightmapDegrade;
    private static float[,] heightmapTemp;

    /// <summary>
    /// Per-sample lower and upper bounds for the final terrain, as 0-1 fractions of terrainSize.y.
    /// TerrainMinMax builds them from the ground floor layout, and IslandTerrainFast smooths them
    /// and clamps the terrain between them.
    /// </summary>
    private static float[,] flattenMinHeightmap;
    private static float[,] flattenMaxHeightmap;

    /// <summary>
    /// Falloff computed once in Awake: 1 at the centre, falling linearly to 0 at the edges along
    /// whichever axis offset is larger.
    /// </summary>
    private static float[,] islandHeightmap;

    /// <summary>
    /// Target of the running terrain generator step, taken from heightmapQueue when that step
    /// starts.
    /// </summary>
    private float[,] generateHeightmap;

    /// <summary>
    /// Floor plan grids indexed [floor, x, y], reused for every room and cleared by the step that
    /// fills them. floorPlan marks room cells and portalPlace the cells holding a portal. atrium
    /// holds -1 or -3 on the lower floor of an atrium and 1 or 3 on the upper floor, with the 3s
    /// marking the centre cell.
    /// </summary>
    private static bool[,,] portalPlace;
    private static bool[,,] floorPlan;
    private static int[,,] atrium;
    private static int[,,] texts;
    /// <summary>
    /// Walkway codes: 0 empty; -1 walkway; 1 to 4 stair top, as rotation index plus 1; -2 to -5
    /// stair bottom, as minus (rotation index plus 2); and -10 for an open cell in front of a wall
    /// that may hold a portal. The Temp grids hold one walkway attempt until it is accepted.
    /// </summary>
    private static int[,,] walkways;
    private static int[,,] walkwaysTemp;
    /// <summary>
    /// Pillar codes: a positive value is pillar mesh index plus 1 on every floor the pillar
    /// crosses, and -1 on floor 0 marks the ground cell just past a stair bottom.
    /// </summary>
    private static int[,,] pillars;
    private static int[,,] pillarsTemp;
    /// <summary>
    /// For each room cell, each side's state: -1 wall, 1 doorway, 0 nothing drawn. Each cell also
    /// records whether it has a door and whether it may hold a portal.
    /// </summary>
    private static doorPosition[,,] doorPositions;

    /// <summary>
    /// One row of heights, shaped [1, finalTerrainHeightmapResolution], rewritten and sent to the
    /// terrain once per row in SetTerrain.
    /// </summary>
    private static float[,] terrainHeightmap;

    /// <summary>
    /// World position of each cell's centre for each of 16 room slots, plus the same position
    /// relative to the room's transform, which is what mesh placement uses.
    /// </summary>
    private static Vector3[,,,] worldMapPositions;
    private static Vector3[,,,] worldMapMeshPositions;

    /// <summary>
    /// Scratch placement objects. combineTransform is an empty object used only to build a matrix,
    /// and combineInstance has its mesh and transform set before each Add to a room mesh object.
    /// </summary>
    private static CombineInstance combineInstance;
    private static Transform combineTransform;

    public Mesh portalOuterMesh;
    public Mesh innerFloorMesh;
    public Mesh outerFloorMesh;
    public Mesh[] innerRoofMesh;
    public Mesh[] outerRoofMesh;
    public Mesh[] stairMesh;
    public Mesh[] stairMeshCollider;
    public Mesh[] pillarMesh;
    public Mesh innerDoorwayMesh;
    public Mesh outerDoorwayMesh;
    public Mesh windowTrim;
    public Mesh wallTrim;
    public Mesh doorTrim;
    public Mesh portalTrim;
    public Mesh innerWallMesh;
    public Mesh outerWallMesh;
    public Mesh[] outerWallCollider;
    public Mesh[] innerWindowMesh;
    public Mesh[] outerWindowMesh;
    public Mesh[] cornerWalkwayMesh;
    public Mesh[] teeWalkwayMesh;
    public Mesh[] crossWalkwayMesh;
    public Mesh[] straightWalkwayMesh;
    public Mesh[] atriumFloor;
    public Mesh[] atriumCeiling;
    public Mesh[] atriumOuter;

    public Mesh paintingFrame;
    public Mesh paintingTrim;
    /// <summary>
    /// Copies of paintingFrame, each with its UVs moved to its own cell of the shared painting
    /// texture.
    /// </summary>
    private static Mesh[] paintingFrames;
    
    /// <summary>
    /// Drawing cursor for the floor plan delegates. Only its x and y are used, and
    /// DrawFloorPlanLine moves it.
    /// </summary>
    private static MapCoord mapCoord = new MapCoord();
    private static MapCoord edgeMapCoord = new MapCoord();

    /// <summary>
    /// Number of upcoming Update calls to skip outright. Steps set it before yielding after heavy
    /// work such as mesh combining.
    /// </summary>
    private int hardYield;

    /// <summary>
    /// Source textures for GenerateTextureTerrain. Awake splits each into three normalised channel
    /// maps in heightmapData.
    /// </summary>
    public Texture2D[] heightmaps;
    private bool channelsGenerated;
    public Mesh postMesh;

    /// <summary>
    /// For walls, windows, paintings and portals, index 0 faces the +y side, 1 the +x side, 2 the
    /// -y side and 3 the -x side. Stairs index it through DirectionToRotationIndex, whose fallback
    /// value 4 is the last entry.
    /// </summary>
    private static Quaternion[] directionRotations = new Quaternion[5];
    /// <summary>
    /// Offset from a wall cell's position to its portal, 3 units toward the side with the same
    /// index: 0 is +z (floor plan +y), 1 is +x, 2 is -z and 3 is -x.
    /// </summary>
    private static Vector3[] directionOffsets = new Vector3[4];
    /// <summary>
    /// Cells of portals placed in the current room, used by TestPortalDistances to keep new portals
    /// apart.
    /// </summary>
    private static List<MapCoord> portalPositions = new List<MapCoord>();

    /// <summary>
    /// Builds the painting atlas meshes and the normalised heightmap channels, then sizes every
    /// grid. Grid sizes use the inspector numberOfFloors. DefineGeneration later sets
    /// numberOfFloors to 3-5 per room, and some reads reach one floor above the top, so the
    /// inspector value must be at least 6.
    /// </summary>
    void Awake()
    {
        paintingFrames = new Mesh[numberOfPaintings];
        // One UV buffer, the same length as the source mesh's UVs, reused for every painting copy.
        Vector2[] uvs = new Vector2[paintingFrame.uv.Length];
        // The paintings share one texture split into a sqrt x sqrt grid, rounded up as the poster
        // tiles are. With 16 paintings, sqrt is 4 and each frame's UVs are scaled by 1/4. Painting
        // 5 uses column 5/4 = 1 and row 5%4 = 1, so it is offset by 0.25 on both axes.
        int sqrt = Mathf.CeilToInt(Mathf.Sqrt(numberOfPaintings));
        float sqrtPercent = 1.0f / sqrt;
        for (int pcount = 0; pcount < numberOfPaintings; pcount++)
        {
            paintingFrames[pcount] = Object.Instantiate(paintingFrame);

            for (int ucount = 0; ucount < uvs.Length; ucount++)
            {
                // Source UVs with negative x are written as (-1, -1) instead of being moved into
                // an atlas cell, so those vertices keep the out-of-range marker.
                if (paintingFrame.uv[ucount].x >= 0)
                {
                    uvs[ucount].x = paintingFrame.uv[ucount].x / sqrt + ((pcount / sqrt) * sqrtPercent);
                    uvs[ucount].y = paintingFrame.uv[ucount].y / sqrt + ((pcount % sqrt) * sqrtPercent);
                }
                else
                {
                    uvs[ucount].x = -1;
                    uvs[ucount].y = -1;
                }
            }
            paintingFrames[pcount].uv = uvs;
        }

        // Each texture adds three maps to heightmapData, one per red, green and blue channel, each
        // stretched to 0-1 by its own minimum and maximum. A channel spanning 0.2 to 0.6 maps 0.4
        // to 0.5, and a flat channel becomes all zeros. GenerateTextureTerrain reads indices up to
        // 511, so each texture needs at least 512 pixels per side.
        for (int hcount = 0; hcount < heightmaps.Length; hcount++)
        {
            for (int ccount = 0; ccount < 3; ccount++)
            {
                heightmapData.Add(new float[heightmaps[hcount].width, heightmaps[hcount].height]);
                for (int xcount = 0; xcount < heightmaps[hcount].width; xcount++)
                {
                    for (int ycount = 0; ycount < heightmaps[hcount].height; ycount++)
                    {
                        heightmapData[heightmapData.Count - 1][xcount, ycount] = heightmaps[hcount].GetPixel(xcount, ycount)[ccount];
                    }
                }

                float min = 1;
                float max = 0;

                for (int xcount = 0; xcount < heightmaps[hcount].width; xcount++)
                {
                    for (int ycount = 0; ycount < heightmaps[hcount].height; ycount++)
                    {
                        min = Mathf.Min(min, heightmapData[heightmapData.Count - 1][xcount, ycount]);
                        max = Mathf.Max(max, heightmapData[heightmapData.Count - 1][xcount, ycount]);
                    }
                }
                for (int xcount = 0; xcount < heightmaps[hcount].width; xcount++)
                {
                    for (int ycount = 0; ycount < heightmaps[hcount].height; ycount++)
                    {
                        heightmapData[heightmapData.Count - 1][xcount, ycount] = Mathf.InverseLerp(min, max, heightmapData[heightmapData.Count - 1][xcount, ycount]);
                    }
                }
            }
        }

        // directionRotations[i] and directionOffsets[i] describe the same side, so the two tables
        // must stay in step.
        directionRotations[0] = Quaternion.Euler(0, 180, 0);
        directionRotations[1] = Quaternion.Euler(0, 270, 0);
        directionRotations[2] = Quaternion.Euler(0, 0, 0);
        directionRotations[3] = Quaternion.Euler(0, 90, 0);
        directionRotations[4] = Quaternion.Euler(36, 94, 36);

        directionOffsets[0] = new Vector3(0, 0, 3);
        directionOffsets[1] = new Vector3(3, 0, 0);
        directionOffsets[2] = new Vector3(0, 0, -3);
        directionOffsets[3] = new Vector3(-3, 0, 0);

        // GenerateFloorplans picks among these by index. Each returns false when its own roll
        // declines to draw.
        floorplanDrawDelegates.Add(DrawFloorPlanLine);
        floorplanDrawDelegates.Add(DrawFloorplanSquare);
        floorplanDrawDelegates.Add(DrawFloorPlanLoop);
        
        // Allocated once and reused for every room; every terrain step assumes this square size.
        heightmap1 = new float[terrainHeightmapResolution, terrainHeightmapResolution];
        heightmap2 = new float[terrainHeightmapResolution, terrainHeightmapResolution];
        heightmapMix = new float[terrainHeightmapResolution, terrainHeightmapResolution];
        heightmapDegrade = new float[terrainHeightmapResolution, terrainHeightmapResolution];
        flattenMinHeightmap = new float[terrainHeightmapResolution, terrainHeightmapResolution];
        flattenMaxHeightmap = new float[terrainHeightmapResolution, terrainHeightmapResolution];
        islandHeightmap = new float[terrainHeightmapResolution, terrainHeightmapResolution];

        // halfRes uses integer division, so resolution 513 gives 256. Sample (256, 256) then gets
        // 1, (128, 256) gets 1 - 128/256 = 0.5, and (0, 128) or (512, 0) gets 0. The falloff is
        // therefore a square pyramid.
        Vector2 halfRes;
        halfRes.x = halfRes.y = terrainHeightmapResolution / 2;

        for (int xcount = 0; xcount < terrainHeightmapResolution; xcount++)
        {
            for (int ycount = 0; ycount < terrainHeightmapResolution; ycount++)
            {
                Vector2 tpos;
                tpos.x = xcount;
                tpos.y = ycount;

                Vector2 v = tpos - halfRes;
                islandHeightmap[xcount, ycount] = Mathf.Clamp01(1 - Mathf.Max(Mathf.Abs(v.x), Mathf.Abs(v.y)) / halfRes.x);
            }
        }
        

        // Matrix builder only: placements set its position and rotation, then read
        // localToWorldMatrix.
        combineTransform = new GameObject().transform;

        // Example: terrainSize.x 500 and roomTileSize 5 give 100 cells. Resolution 513 then gives
        // 513 / 100 = 5 samples per cell by integer division, a half of 2.5, and worldSpacing 5 /
        // 5 = 1 unit per sample.
        floorPlanSize = Mathf.FloorToInt(terrainSize.x / roomTileSize);
        mapToRoomRatio = Mathf.Floor(terrainHeightmapResolution / floorPlanSize);
        mapToRoomRatioHalf = mapToRoomRatio / 2f;
        worldSpacing = roomTileSize / mapToRoomRatio;

        // Resizes the terrain so samples sit exactly worldSpacing apart; in the example that is
        // (513 - 1) × 1 = 512 units instead of 500.
        terrainSize.x = terrainSize.z = (terrainHeightmapResolution - 1) * worldSpacing;

        instance = this;

        // Every grid is sized from the inspector numberOfFloors, not from the per-room count.
        terrainHeightmap = new float[1, finalTerrainHeightmapResolution];
        floorPlan = new bool[numberOfFloors, floorPlanSize, floorPlanSize];

        walkways = new int[numberOfFloors, floorPlanSize, floorPlanSize];
        walkwaysTemp = new int[numberOfFloors, floorPlanSize, floorPlanSize];
        pillars = new int[numberOfFloors, floorPlanSize, floorPlanSize];
        pillarsTemp = new int[numberOfFloors, floorPlanSize, floorPlanSize];
        portalPlace = new bool[numberOfFloors, floorPlanSize, floorPlanSize];
        atrium = new int[numberOfFloors, floorPlanSize, floorPlanSize];
        texts = new int[numberOfFloors, floorPlanSize, floorPlanSize];
        doorPositions = new doorPosition[numberOfFloors, floorPlanSize, floorPlanSize];

        // The first dimension is the room slot. Initialize and CalculateWorldPositions fill it
        // from Pooler.rooms, one reading 16 slots and the other looping over the pool, so that
        // pool must hold exactly 16 rooms.
        worldMapPositions = new Vector3[16, numberOfFloors, floorPlanSize, floorPlanSize];
        worldMapMeshPositions = new Vector3[16, numberOfFloors, floorPlanSize, floorPlanSize];
        // Starts in normal pacing; SetInstant can switch it later.
        frameTime = generateFrameTime;
    }

    private static List<Television>[] televisions = new List<Television>[16];
    /// <summary>
    /// Must run after Awake and after Pooler.rooms holds its 16 rooms. For each slot it creates
    /// numberOfTelevisionsPerRoom inactive televisions. Each is paired with an inactive quad and a
    /// channel, and its collider is added to Player.surfaces with the television surface index. The
    /// method then fills the world position tables.
    /// </summary>
    public void Initialize()
    {
        for (int rcount = 0; rcount < 16; rcount++)
        {
            televisions[rcount] = new List<Television>();
            // Reseeding inside the slot loop starts each slot's prefab picks from the same random
            // state.
            UnityEngine.Random.seed = 0;

            int numChannels = TelevisionGenerator.instance.channelsPerTextureSide * TelevisionGenerator.instance.channelsPerTextureSide;
            for (int tcount = 0; tcount < numberOfTelevisionsPerRoom; tcount++)
            {
                currentPrefab = Instantiate(televisionPrefab[Random.Range(0, televisionPrefab.Length)], transform.position, Quaternion.identity) as GameObject;
                Player.surfaces.Add(currentPrefab.GetComponent<Collider>(), Player.surfaceIndexTelevision);
                currentPrefab.SetActive(false);
                currentTelevision = currentPrefab.GetComponent<Television>();
                televisions[rcount].Add(currentTelevision);
                currentPrefab = Instantiate(televisionQuadPrefab, transform.position, Quaternion.identity) as GameObject;
                currentPrefab.SetActive(false);
                // Channels are handed out round-robin: with 4 channels per texture side there are
                // 16 channels, so television 17 gets channel 1.
                currentTelevision.Initialize(currentPrefab.transform, (int)Mathf.Repeat(tcount, numChannels));
                currentTelevision.SetRoom(Pooler.rooms[rcount]);
            }
        }
        CalculateWorldPositions();
    }

    static List<Vector3> televisionPositions = new List<Vector3>();
    /// <summary>
    /// Runs generation in slices. Each call spends up to frameTime seconds, measured from
    /// Timer.time, calling MoveNext on the current step. When a step ends the next is dequeued;
    /// when the queue is empty the room is marked generated and the loop stops, so the next room
    /// starts on a later call.
    /// </summary>
    void Update()
    {
        // hardYield is only checked here, not inside the loop below. A step that sets it may keep
        // running in this call; the following Update calls then return at once.
        if (hardYield > 0)
        {
            hardYield--;
            return;
        }

        if (isGenerating)
        {
            if (RoomBeingGenerated == null && roomsToGenerate.Count > 0)
            {
                // Sorts farthest first, so the nearest room is last and can be taken from the end.
                // The sort repeats for each new room because the player moves.
                roomsToGenerate.Sort(delegate (Room x, Room y)
                {
                    return y.GetDistanceFromPlayer().CompareTo(x.GetDistanceFromPlayer());
                });

                RoomBeingGenerated = roomsToGenerate[roomsToGenerate.Count - 1];
                roomBeingGeneratedNum = RoomBeingGenerated.roomNum;
                roomsToGenerate.RemoveAt(roomsToGenerate.Count - 1);
                RoomBeingGenerated.isBeingGenerated = true;
                // Seeds roomRand and queues the steps before the first is taken. The queue is
                // empty here, because the previous room only ended once the queue ran dry.
                DefineGeneration();

                currentGenStep = generatorStepQueue.Dequeue();
            }

            if (RoomBeingGenerated != null)
            {
                // Control stays in this loop across step boundaries and leaves when the budget is
                // spent or the room is finished.
                do
                {
                    if (!currentGenStep.MoveNext())
                    {
                        if (generatorStepQueue.Count > 0)
                        {
                            currentGenStep = generatorStepQueue.Dequeue();
                        }
                        else
                        {
                            RoomBeingGenerated.isGenerated = true;
                            RoomBeingGenerated.isBeingGenerated = false;
                            RoomBeingGenerated = null;
                            if (roomsToGenerate.Count == 0)
                            {
                                isGenerating = false;
                            }
                        }
                    }
                } while ((Time.realtimeSinceStartup - Timer.time) < frameTime && RoomBeingGenerated != null);
            }
        }
    }

    /// <summary>
    /// Instant mode gives each Update call a one-second budget instead of generateFrameTime.
    /// </summary>
    public void SetInstant(bool instant)
    {
        frameTime = instant ? 1 : generateFrameTime;
    }

    /// <summary>
    /// There is no duplicate check: a room added twice is generated twice.
    /// </summary>
    public void AddToGenerateList(Room room)
    {
        isGenerating = true;
        roomsToGenerate.Add(room);
    }

    /// <summary>
    /// Only clears in normal mode, so queued rooms survive while instant mode is on. The room
    /// already being built is not affected either way.
    /// </summary>
    public void ClearGenerationList()
    {
        if(frameTime == generateFrameTime)
            roomsToGenerate.Clear();
    }
    /// <summary>
    /// Drives every layout choice after DefineGeneration seeds it from the room. Adding, removing
    /// or reordering a draw in any step therefore changes every later result for that room.
    /// </summary>
    public static StrangeRandom roomRand = new StrangeRandom();
    static List<Room> roomsToGenerate = new List<Room>();
    /// <summary>
    /// Prepares one room: seeds roomRand, rolls its parameters, recalculates the usable ranges and
    /// queues the steps. Some grids are cleared here and the rest by the steps that fill them.
    /// </summary>
    private void DefineGeneration()
    {
        roomRand.SetSeed(RoomBeingGenerated);

        // pillars is cleared here rather than in a step, because GenerateWalkways copies walkway
        // pillar markers into it before GeneratePillars adds pillars.
        System.Array.Clear(pillars, 0, pillars.Length);
        System.Array.Clear(pillarsTemp, 0, pillarsTemp.Length);

        roomMargin = roomRand.Range(0.3f, 0.375f);
        // walkwayMargin stays at least 0.05 below roomMargin, so the walkway range is wider than
        // the room range and walkways can run past the outer rooms.
        walkwayMargin = roomRand.Range(0.25f, roomMargin - 0.05f);

        complexity = roomRand.Range(0.6f, 0.8f);

        // The per-room floor count replaces the inspector value that sized the grids, and the room
        // keeps a copy.
        numberOfFloors = roomRand.Range(3, 6);
        RoomBeingGenerated.numberOfFloors = numberOfFloors;
        walkwayChance = roomRand.Range(0.65f, 0.9f);
        stairChance = roomRand.Range(0.4f, 0.75f);
        stairTries = roomRand.Range(5, 20);
        walkwayTries = roomRand.Range(30, 50);
        // Must follow the margin rolls, since it reads roomMargin and walkwayMargin.
        CalculateMargins();

        // The terrain generators take maps from this queue in the order they run: the first fills
        // heightmap1, the second heightmap2 and the third heightmapMix.
        heightmapQueue.Enqueue(heightmap1);
        heightmapQueue.Enqueue(heightmap2);
        heightmapQueue.Enqueue(heightmapMix);


        if (start == Vector2.zero) start = RoomBeingGenerated.roomCoordinates;

        // Order carries data. Floor plans come first. Walkways precede walls, which choose doors
        // from walkway codes. Walls precede pillars, portals and paintings, which use the door
        // lists and codes. Portals precede paintings and floors, since portals remove wall sides
        // and door list entries. Floors come last, drawing whatever the earlier steps decided.
        generatorStepQueue.Enqueue(GenerateFloorplans());
        generatorStepQueue.Enqueue(PlaceAtrium());
        generatorStepQueue.Enqueue(PlaceTexts());

        generatorStepQueue.Enqueue(GenerateWalkways());
        generatorStepQueue.Enqueue(GeneratePosts());
        generatorStepQueue.Enqueue(GenerateWalls());
        generatorStepQueue.Enqueue(GeneratePillars());

        generatorStepQueue.Enqueue(PlacePortals());
        generatorStepQueue.Enqueue(PlacePaintings());
        generatorStepQueue.Enqueue(CreateFloors());


        // No step has run yet, so the queue still holds its three maps and three generator steps
        // are queued. Rolls 0, 4 and 5 choose a texture, so texture maps are picked half the time
        // and each noise type a sixth of the time.
        for (int i = 0; i < heightmapQueue.Count; i++)
        {
            int type = roomRand.Range(0, 6);
            switch (type)
            {
                case 0:
                    generatorStepQueue.Enqueue(GenerateTextureTerrain());
                    break;
                case 1:
                    generatorStepQueue.Enqueue(GeneratePerlinNoiseTerrain());
                    break;
                case 2:
                    generatorStepQueue.Enqueue(GenerateVoronoiNoiseTerrain());
                    break;
                case 3:
                    generatorStepQueue.Enqueue(GenerateChebychevNoiseTerrain());
                    break;
                case 4:
                    generatorStepQueue.Enqueue(GenerateTextureTerrain());
                    break;
                case 5:
                    generatorStepQueue.Enqueue(GenerateTextureTerrain());
                    break;
            }
        }

        // Terrain follows the building, because TerrainMinMax reads the ground floor's room,
        // walkway and pillar codes to set height bounds.
        generatorStepQueue.Enqueue(MixTerrain());
        generatorStepQueue.Enqueue(TerrainMinMax());
        generatorStepQueue.Enqueue(IslandTerrainFast());
        generatorStepQueue.Enqueue(SetTerrain());

        // Only runs when the room asks for it, and it reads heightmap1 after SetTerrain has given
        // it its final values.
        if (RoomBeingGenerated.generateStartPos)
        {
            generatorStepQueue.Enqueue(FindStartPosition());
        }

        // Televisions are placed after portals so portal cells can be skipped; posters come last.
        generatorStepQueue.Enqueue(PlaceTelevisions());

        generatorStepQueue.Enqueue(GeneratePosters());
    }

    /// <summary>
    /// Picks a random ground-floor cell in the room range that has neither a room nor a walkway,
    /// and stores its world position in the room. It uses UnityEngine.Random, not roomRand, so the
    /// result is not tied to the room's seed. The search does not yield, so it runs inside one
    /// MoveNext, and it does not end if no such cell exists.
    /// </summary>
    IEnumerator FindStartPosition()
    {
        bool found = false;
        while (!found)
        {
            int xPos = Random.Range(minUsableFloorplan, maxUsableFloorplan);
            int yPos = Random.Range(minUsableFloorplan, maxUsableFloorplan);
            if (!floorPlan[0, xPos, yPos] && walkways[0, xPos, yPos] == 0)
            {
                RoomBeingGenerated.startPos = WorldPositionFromMapCoord(0, xPos, yPos);
                // heightmap1 takes the floor plan y as its first index, matching the layout
                // AddFlatSpot and SetTerrain use.
                RoomBeingGenerated.startPos.y = HeightToTerrainHeight(heightmap1[FloorplanToTerrain(yPos), FloorplanToTerrain(xPos)]);
                found = true;
            }
        }
        RoomBeingGenerated.generateStartPos = false;
        yield return null;
    }

    /// <summary>
    /// Runs the poster generator one poster per pass: generate, set hardYield and yield, then
    /// render, until GenerateNextPoster reports no more. Text generation follows with the same
    /// pacing. TelevisionGenerator stays in its SetEconomy mode for the whole step and is returned
    /// to SetNormal at the end.
    /// </summary>
    IEnumerator GeneratePosters()
    {
        PosterGenerator.SetupPosterGen(RoomBeingGenerated);

        TelevisionGenerator.instance.SetEconomy();
        while (true)
        {
            if (!PosterGenerator.GenerateNextPoster())
                break;

            hardYield = 1;
            yield return null;

            PosterGenerator.RenderNextPoster();
        }
        hardYield = 1;
        yield return null;

        TextGenerator.instance.SetupTextGen(RoomBeingGenerated);
        while (true)
        {
            if (!TextGenerator.instance.GenerateNextText())
                break;

            hardYield = 1;
            yield return null;
        }
        TelevisionGenerator.instance.SetNormal();
    }

    /// <summary>
    /// Collects room cells that hold no portal, then shows a share of the slot's televisions there
    /// and turns the rest off.
    /// </summary>
    IEnumerator PlaceTelevisions()
    {
        for (int floor = 0; floor < numberOfFloors; floor++)
        {
            for (int cx = 0; cx < floorPlanSize; cx++)
            {
                for (int cy = 0; cy < floorPlanSize; cy++)
                {
                    if (!portalPlace[floor, cx, cy] && floorPlan[floor, cx, cy])
                    {

                        televisionPositions.Add(WorldPositionFromMapCoord(floor, cx, cy));
                    }
                }
                yield return null;
            }
        }

        hardYield = 1;
        yield return null;

        // Example: 10 televisions and complexity 0.7 give 10 × 0.9 = 9 shown and one turned off.
        // Complexity 0.8 or more shows all 10.
        int numberOfTv = (int)(numberOfTelevisionsPerRoom * Mathf.Clamp01(complexity + 0.2f));
        for (int i = numberOfTv; i < numberOfTelevisionsPerRoom; i++)
        {
            televisions[roomBeingGeneratedNum][i].TurnOff();
            yield return null;
        }

        hardYield = 1;
        yield return null;

        int TVCount = 0;
        // Each pass picks a random candidate cell and jitters it up to 1 unit in x and z, then
        // stacks televisions there while rolls stay under televisionChance. The first sits 0.5
        // above the cell and the second a further 3 (0.5 + 2.5). After two, the spot moves to a
        // new jitter of the same cell. At least one candidate cell must exist.
        while (TVCount < numberOfTv)
        {
            int televisionPosition = roomRand.Range(0, televisionPositions.Count);

            int TVOnAtPositionCount = 0;

            Vector3 pos = televisionPositions[televisionPosition];
            pos.x += roomRand.Range(-1f, 1f);
            pos.z += roomRand.Range(-1f, 1f);

            while (roomRand.nextValue < televisionChance && TVCount < numberOfTv)
            {
                pos.y += 0.5f + TVOnAtPositionCount * 2.5f;
                televisions[roomBeingGeneratedNum][TVCount].Place(pos);
                televisions[roomBeingGeneratedNum][TVCount].SetScale(roomRand.nextValue);
                TVCount++;
                TVOnAtPositionCount++;
                if (TVOnAtPositionCount > 1)
                {
                    TVOnAtPositionCount = 0;
                    pos = televisionPositions[televisionPosition];
                    pos.x += roomRand.Range(-1f, 1f);
                    pos.z += roomRand.Range(-1f, 1f);
                }
            }
            hardYield = 1;
            yield return null;
        }

        yield return null;
        // Cleared at the end because the list is static and shared between rooms.
        televisionPositions.Clear();
        yield return null;
    }

    /// <summary>
    /// Builds each floor from random draws in stages: a first pass of 15 × complexity successful
    /// draws, a carve, a second pass of 10 × complexity draws, another carve, then copying and
    /// repair. With complexity 0.7 the passes make 10 and then 7 draws. The carves, FloorCopy and
    /// RepairFloorplan work on every floor, so building a later floor can still change earlier
    /// ones.
    /// </summary>
    IEnumerator GenerateFloorplans()
    {
        System.Array.Clear(floorPlan, 0, floorPlan.Length);

        for (int floor = 0; floor < numberOfFloors; floor++)
        {
            mapCoord.floor = floor;

            SetMapCoordRandom();
            mapCoord.x = mapClamp(mapCoord.x);
            mapCoord.y = mapClamp(mapCoord.y);
            // Before each draw, a roll under jumpChance moves the cursor to a random cell;
            // otherwise the draw starts where the last line left the cursor.
            float jumpChance = roomRand.Range(0.15f, 0.75f);

            int numDraws = (int)(15 * complexity);
            for (int count = 0; count < numDraws;)
            {
                if (roomRand.nextValue < jumpChance)
                {
                    SetMapCoordRandom();
                }
                // The counter moves only when the chosen delegate actually draws, so a pass can
                // take many iterations.
                if (floorplanDrawDelegates[roomRand.Range(0, floorplanDrawDelegates.Count)](floor))
                {
                    count++;
                }
                yield return null;
            }

            // Separate and SquareDelete both clear cells, and a coin flip picks one.
            if (roomRand.nextBool)
            {
                Separate();
            }
            else
            {
                SquareDelete();
            }

            jumpChance = roomRand.Range(0.15f, 0.75f);
            numDraws = (int)(10 * complexity);
            for (int count = 0; count < numDraws;)
            {
                if (roomRand.nextValue < jumpChance)
                {
                    SetMapCoordRandom();
                }
                if (floorplanDrawDelegates[roomRand.Range(0, floorplanDrawDelegates.Count)](floor))
                {
                    count++;
                }
                yield return null;
            }

            if (roomRand.nextBool)
            {
                Separate();
            }
            else
            {
                SquareDelete();
            }

            // AddRandoms always writes floor 0, whichever floor is being built.
            if (roomRand.nextBool)
            {
                yield return null;
                AddRandoms();
            }
            yield return null;

            FloorCopy();
            yield return null;

            RepairFloorplan();
            yield return null;
        }
    }

    static List<Vector3> textPositions = new List<Vector3>();
    /// <summary>
    /// Collects every room cell, including one cell beyond each end of the usable range, then gives
    /// each text trigger a distinct random cell. Used cells are removed so they cannot be picked
    /// twice, and triggers beyond the number of cells are disabled.
    /// </summary>
    IEnumerator PlaceTexts()
    {

        textPositions.Clear();
        System.Array.Clear(texts, 0, texts.Length);
        yield return null;

        for (int floor = 0; floor < numberOfFloors; floor++)
        {
            for (int cx = minUsableFloorplan - 1; cx < maxUsableFloorplan + 1; cx++)
            {
                for (int cy = minUsableFloorplan - 1; cy < maxUsableFloorplan + 1; cy++)
                {
                    if (floorPlan[floor, cx, cy])
                    {
                        textPositions.Add(WorldPositionFromMapCoord(floor, cx, cy));
                    }
                }
            }
        }
        int textCount = 0;
        while (textCount < RoomBeingGenerated.numberOfTriggers)
        {
            if (textPositions.Count > 0)
            {
                int textPos = roomRand.Range(0, textPositions.Count);
                RoomBeingGenerated.PlaceTextTrigger(textCount, textPositions[textPos]);
                textPositions.RemoveAt(textPos);
            }
            else
            {
                RoomBeingGenerated.DisableTextTrigger(textCount);
            }
            yield return null;
            textCount++;
        }

    }

    /// <summary>
    /// Marks 3 × 3 blocks that are room cells on a floor and on the floor above, and not yet part
    /// of an atrium: -1 on the lower floor and 1 on the upper, with -3 and 3 at the centre. The
    /// scan starts one cell before the usable range and reads two cells past each start, so the
    /// grid must reach two cells beyond the range's upper end.
    /// </summary>
    IEnumerator PlaceAtrium()
    {
        System.Array.Clear(atrium, 0, atrium.Length);
        yield return null;

        for (int floor = 0; floor < numberOfFloors - 1; floor++)
        {
            for (int cx = minUsableFloorplan - 1; cx < maxUsableFloorplan + 1; cx++)
            {
                for (int cy = minUsableFloorplan - 1; cy < maxUsableFloorplan + 1; cy++)
                {
                    bool check = true;
                    for (int xCheck = cx; xCheck < cx + 3; xCheck++)
                    {
                        for (int yCheck = cy; yCheck < cy + 3; yCheck++)
                        {
                            // This loop runs once, for the current floor; the reads inside cover
                            // it and the floor above.
                            for (int fCheck = floor; fCheck < floor + 1; fCheck++)
                            {
                                check = check && floorPlan[fCheck, xCheck, yCheck];
                                check = check && floorPlan[fCheck + 1, xCheck, yCheck];
                                check = check && atrium[fCheck, xCheck, yCheck] == 0;
                                check = check && atrium[fCheck + 1, xCheck, yCheck] == 0;
                            }
                        }
                    }

                    if (check)
                    {
                        for (int xCheck = cx; xCheck < cx + 3; xCheck++)
                        {
                            for (int yCheck = cy; yCheck < cy + 3; yCheck++)
                            {
                                atrium[floor, xCheck, yCheck] = -1;

                                atrium[floor + 1, xCheck, yCheck] = 1;
                            }
                        }
                        // In CreateFloors, lower atrium cells get a floor and no roof, the lower
                        // centre also gets an atrium ceiling, upper cells get a roof and no floor,
                        // and the upper centre gets the atrium floor.
                        atrium[floor, cx + 1, cy + 1] = -3;

                        atrium[floor + 1, cx + 1, cy + 1] = 3;
                    }

                    yield return null;

                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Goes through the four wall-side lists in parallel by index and gives each wall cell without
    /// a portal a window or, if that roll fails, a painting. A window zeroes that side in
    /// doorPositions, so CreateFloors draws no wall there; a painting is added in front of the
    /// wall. Paintings cycle through paintingFrames, and each full cycle moves to the next painting
    /// mesh object, wrapping to the first. With 16 frames and 2 objects, paintings 0-15 go to the
    /// first object and 16-31 to the second.
    /// </summary>
    IEnumerator PlacePaintings()
    {
        int currentPainting = 0;
        int currentPaintingMesh = 0;
        int maxCount = Mathf.Max(upDoorPositions.Count, downDoorPositions.Count);
        maxCount = Mathf.Max(maxCount, leftDoorPositions.Count);
        maxCount = Mathf.Max(maxCount, rightDoorPositions.Count);
        for (int count = 0; count < maxCount; count++)
        {
            if (count < upDoorPositions.Count)
            {
                if (!portalPlace[upDoorPositions[count].floor, upDoorPositions[count].x, upDoorPositions[count].y])
                {
                    // MapCoord is a struct, so m is a copy and the list entry is unchanged. A
                    // window needs the outside neighbour to hold a walkway code of -1 or above.
                    // That excludes stair bottoms and the -10 cells reserved in front of possible
                    // portals.
                    MapCoord m = upDoorPositions[count];
                    m.y++;
                    if (roomRand.nextValue < windowChance && Walkway(m) >= -1)
                    {
                        // upDoorPositions holds cells with a wall on the +y side, which
                        // doorPositions stores in Down.
                        doorPositions[upDoorPositions[count].floor, upDoorPositions[count].x, upDoorPositions[count].y].Down = 0;
                        combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, upDoorPositions[count].floor, upDoorPositions[count].x, upDoorPositions[count].y];
                        combineTransform.rotation = directionRotations[0];
                        combineInstance.transform = combineTransform.localToWorldMatrix;
                        combineInstance.mesh = windowTrim;
                        RoomBeingGenerated.trimMeshObject[upDoorPositions[count].floor].Add(combineInstance);

                        combineInstance.mesh = innerWindowMesh[0];
                        RoomBeingGenerated.wallMeshObject[upDoorPositions[count].floor].Add(combineInstance);

                        combineInstance.mesh = outerWindowMesh[0];
                        RoomBeingGenerated.outerMeshObject[upDoorPositions[count].floor].Add(combineInstance);
                    }
                    else if (roomRand.nextValue < paintingChance)
                    {
                        combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, upDoorPositions[count].floor, upDoorPositions[count].x, upDoorPositions[count].y];
                        combineTransform.rotation = directionRotations[0];
                        combineInstance.mesh = paintingFrames[currentPainting];
                        combineInstance.transform = combineTransform.localToWorldMatrix;
                        RoomBeingGenerated.paintingMeshes[currentPaintingMesh].Add(combineInstance);

                        combineInstance.mesh = paintingTrim;
                        RoomBeingGenerated.trimMeshObject[upDoorPositions[count].floor].Add(combineInstance);
                        currentPainting++;
                        if (currentPainting == paintingFrames.Length)
                        {
                            currentPainting = 0;
                            currentPaintingMesh = (currentPaintingMesh + 1 < RoomBeingGenerated.numberOfPaintingMeshes) ? currentPaintingMesh + 1 : 0;
                        }
                    }
                }
            }
            yield return null;

            if (count < downDoorPositions.Count)
            {
                if (!portalPlace[downDoorPositions[count].floor, downDoorPositions[count].x, downDoorPositions[count].y])
                {
                    MapCoord m = downDoorPositions[count];
                    m.y--;
                    if (roomRand.nextValue < windowChance && Walkway(m) >= -1)
                    {
                        doorPositions[downDoorPositions[count].floor, downDoorPositions[count].x, downDoorPositions[count].y].Up = 0;
                        combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, downDoorPositions[count].floor, downDoorPositions[count].x, downDoorPositions[count].y];
                        combineTransform.rotation = directionRotations[2];
                        combineInstance.transform = combineTransform.localToWorldMatrix;
                        combineInstance.mesh = windowTrim;
                        RoomBeingGenerated.trimMeshObject[downDoorPositions[count].floor].Add(combineInstance);

                        combineInstance.mesh = innerWindowMesh[0];
                        RoomBeingGenerated.wallMeshObject[downDoorPositions[count].floor].Add(combineInstance);

                        combineInstance.mesh = outerWindowMesh[0];
                        RoomBeingGenerated.outerMeshObject[downDoorPositions[count].floor].Add(combineInstance);
                    }
                    else if (roomRand.nextValue < paintingChance)
                    {
                        combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, downDoorPositions[count].floor, downDoorPositions[count].x, downDoorPositions[count].y];
                        combineTransform.rotation = directionRotations[2];
                        combineInstance.transform = combineTransform.localToWorldMatrix;
                        combineInstance.mesh = paintingFrames[(int)Mathf.Repeat(currentPainting, paintingFrames.Length)];
                        RoomBeingGenerated.paintingMeshes[currentPaintingMesh].Add(combineInstance);

                        combineInstance.mesh = paintingTrim;
                        RoomBeingGenerated.trimMeshObject[downDoorPositions[count].floor].Add(combineInstance);
                        currentPainting++;
                        if (currentPainting == paintingFrames.Length)
                        {
                            currentPainting = 0;
                            currentPaintingMesh = (currentPaintingMesh + 1 < RoomBeingGenerated.numberOfPaintingMeshes) ? currentPaintingMesh + 1 : 0;
                        }
                    }
                }
            }
            yield return null;

            if (count < leftDoorPositions.Count)
            {
                if (!portalPlace[leftDoorPositions[count].floor, leftDoorPositions[count].x, leftDoorPositions[count].y])
                {
                    MapCoord m = leftDoorPositions[count];
                    m.x--;
                    if (roomRand.nextValue < windowChance && Walkway(m) >= -1)
                    {
                        doorPositions[leftDoorPositions[count].floor, leftDoorPositions[count].x, leftDoorPositions[count].y].Right = 0;
                        combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, leftDoorPositions[count].floor, leftDoorPositions[count].x, leftDoorPositions[count].y];
                        combineTransform.rotation = directionRotations[3];
                        combineInstance.transform = combineTransform.localToWorldMatrix;
                        combineInstance.mesh = windowTrim;
                        RoomBeingGenerated.trimMeshObject[leftDoorPositions[count].floor].Add(combineInstance);

                        combineInstance.mesh = innerWindowMesh[0];
                        RoomBeingGenerated.wallMeshObject[leftDoorPositions[count].floor].Add(combineInstance);

                        combineInstance.mesh = outerWindowMesh[0];
                        RoomBeingGenerated.outerMeshObject[leftDoorPositions[count].floor].Add(combineInstance);
                    }
                    else if (roomRand.nextValue < paintingChance)
                    {
                        combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, leftDoorPositions[count].floor, leftDoorPositions[count].x, leftDoorPositions[count].y];
                        combineTransform.rotation = directionRotations[3];
                        combineInstance.mesh = paintingFrames[(int)Mathf.Repeat(currentPainting, paintingFrames.Length)];
                        combineInstance.transform = combineTransform.localToWorldMatrix;
                        RoomBeingGenerated.paintingMeshes[currentPaintingMesh].Add(combineInstance);

                        combineInstance.mesh = paintingTrim;
                        RoomBeingGenerated.trimMeshObject[leftDoorPositions[count].floor].Add(combineInstance);
                        currentPainting++;
                        if (currentPainting == paintingFrames.Length)
                        {
                            currentPainting = 0;
                            currentPaintingMesh = (currentPaintingMesh + 1 < RoomBeingGenerated.numberOfPaintingMeshes) ? currentPaintingMesh + 1 : 0;
                        }
                    }
                }
            }
            yield return null;

            if (count < rightDoorPositions.Count)
            {
                if (!portalPlace[rightDoorPositions[count].floor, rightDoorPositions[count].x, rightDoorPositions[count].y])
                {
                    MapCoord m = rightDoorPositions[count];
                    m.x++;
                    if (roomRand.nextValue < windowChance && Walkway(m) >= -1)
                    {
                        doorPositions[rightDoorPositions[count].floor, rightDoorPositions[count].x, rightDoorPositions[count].y].Left = 0;
                        combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, rightDoorPositions[count].floor, rightDoorPositions[count].x, rightDoorPositions[count].y];
                        combineTransform.rotation = directionRotations[1];
                        combineInstance.transform = combineTransform.localToWorldMatrix;
                        combineInstance.mesh = windowTrim;
                        RoomBeingGenerated.trimMeshObject[rightDoorPositions[count].floor].Add(combineInstance);

                        combineInstance.mesh = innerWindowMesh[0];
                        RoomBeingGenerated.wallMeshObject[rightDoorPositions[count].floor].Add(combineInstance);

                        combineInstance.mesh = outerWindowMesh[0];
                        RoomBeingGenerated.outerMeshObject[rightDoorPositions[count].floor].Add(combineInstance);

                    }
                    else if (roomRand.nextValue < paintingChance)
                    {
                        combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, rightDoorPositions[count].floor, rightDoorPositions[count].x, rightDoorPositions[count].y];
                        combineTransform.rotation = directionRotations[1];
                        combineInstance.transform = combineTransform.localToWorldMatrix;
                        combineInstance.mesh = paintingFrames[(int)Mathf.Repeat(currentPainting, paintingFrames.Length)];
                        RoomBeingGenerated.paintingMeshes[currentPaintingMesh].Add(combineInstance);

                        combineInstance.mesh = paintingTrim;
                        RoomBeingGenerated.trimMeshObject[rightDoorPositions[count].floor].Add(combineInstance);
                        currentPainting++;
                        if (currentPainting == paintingFrames.Length)
                        {
                            currentPainting = 0;
                            currentPaintingMesh = (currentPaintingMesh + 1 < RoomBeingGenerated.numberOfPaintingMeshes) ? currentPaintingMesh + 1 : 0;
                        }
                    }
                }
            }
            yield return null;
        }

        // Combining happens once all paintings are added, one painting mesh object per step.
        int pCount = 0;
        while (pCount < RoomBeingGenerated.numberOfPaintingMeshes)
        {
            RoomBeingGenerated.paintingMeshes[pCount].CombineMeshes();
            yield return null;
            pCount++;
        }

    }

    /// <summary>
    /// Grows walkways and stairs out of rooms, making one attempt per room cell that passes a
    /// walkwayChance roll. An attempt walks from the cell until it leaves the room, then paths
    /// through open cells, sometimes dropping a floor by a stair. It stops at another room cell,
    /// below the ground, or at a limit. Each attempt is drawn in the Temp grids and merged into
    /// walkways and pillars only if it succeeds; the Temp grids are then cleared.
    /// </summary>
    IEnumerator GenerateWalkways()
    {
        
        System.Array.Clear(walkways, 0, walkways.Length);
        yield return null;

        System.Array.Clear(walkwaysTemp, 0, walkwaysTemp.Length);
        yield return null;

        // Starts one floor above the room's top floor, the same limit that FloorPlan clamps floors
        // to.
        for (int floor = numberOfFloors; floor >= 0; floor--)
        {
            for (int x = 0; x < walkways.GetLength(1); x++)
            {
                for (int y = 0; y < walkways.GetLength(2); y++)
                {
                    MapCoord m;
                    m.floor = floor;
                    m.x = x;
                    m.y = y;
                    int count = 0;
                    if (roomRand.nextValue < walkwayChance && FloorPlan(m))
                    {
                        bool fail = false;

                        walkwayStraightness = roomRand.Range(0.2f, 0.8f);
                        MapCoord direction = RandomCoordDirection();
                        MapCoord doorwayCell;
                        // First phase: up to walkwayTries steps, turning when a roll exceeds
                        // walkwayStraightness, until m reaches a cell that is neither a room nor
                        // already a walkway. doorwayCell is the cell just before it, and marking
                        // it -1 lets GenerateWalls put a doorway there. Reaching walkwayTries
                        // fails the attempt, even on the step that would have left the room.
                        do
                        {
                            count++;
                            if (roomRand.nextValue > walkwayStraightness)
                            {
                                direction = RandomTurn(direction);
                            }
                            doorwayCell = m;
                            m.Add(direction);
                            if (count == walkwayTries)
                            {
                                fail = true;
                            }
                            if (!FloorPlan(m) && Walkway(m) != -1) break;
                        } while (count < walkwayTries);
                        walkwaysTemp[doorwayCell.floor, doorwayCell.x, doorwayCell.y] = -1;
                        count = 0;

                        if (!fail)
                        {
                            do
                            {
                                count++;
                                // Stairs grow more likely with each step. With stairTries 10, the
                                // chance is (0.2 + 0.8 × 0.1)² ≈ 0.08 on the first step, 0.6² =
                                // 0.36 on the fifth and 1 on the tenth. The value DefineGeneration
                                // rolled is replaced here.
                                stairChance = Mathf.Pow(Mathf.Lerp(0.2f, 1, Mathf.InverseLerp(0, stairTries, count)), 2);
                                walkwayStraightness = roomRand.Range(0.2f, 0.6f);

                                // A stair needs this cell and the one below it empty in both
                                // walkway grids, and this cell outside any room. The top gets
                                // rotation index + 1 and, one floor down, the bottom gets -(index
                                // + 2): heading +x, index 3, the top is 4 and the bottom -5. A
                                // room cell below, or a cell within two cells of the grid edge,
                                // fails the attempt.
                                if (roomRand.nextValue < stairChance && walkways[m.floor, m.x, m.y] == 0 && walkwaysTemp[m.floor, m.x, m.y] == 0 && walkways[Mathf.Clamp(m.floor - 1, 0, numberOfFloors), m.x, m.y] == 0 && walkwaysTemp[Mathf.Clamp(m.floor - 1, 0, numberOfFloors), m.x, m.y] == 0 && !FloorPlan(m))
                                {
                                    if (walkwaysTemp[m.floor, m.x, m.y] != 0) fail = true;
                                    if (walkways[m.floor, m.x, m.y] != 0) fail = true;

                                    walkwaysTemp[m.floor, m.x, m.y] = (DirectionToRotationIndex(direction) + 1);

                                    m.floor--;
                                    if (m.floor > -1)
                                    {
                                        walkwaysTemp[m.floor, m.x, m.y] = (DirectionToRotationIndex(direction) + 2) * -1;
                                    }
                                    if (FloorPlan(m))
                                    {
                                        fail = true;
                                    }
                                    if (!CheckInRange(m, false))
                                    {
                                        fail = true;
                                    }
                                }
                                else
                                {
                                    if (walkwaysTemp[m.floor, m.x, m.y] != 0) fail = true;
                                    if (walkways[m.floor, m.x, m.y] != 0) fail = true;
                                    walkwaysTemp[m.floor, m.x, m.y] = -1;

                                    // On a plain walkway step, the roll against
                                    // walkwayStraightness, now 0.2 to 0.6, decides whether to
                                    // turn.
                                    if (roomRand.nextValue > walkwayStraightness)
                                    {
                                        direction = RandomTurn(direction);
                                    }
                                }
                                // Below floor 0 the path has reached the ground. It fails next to
                                // a ground-floor stair top. Otherwise the cell one step further
                                // must not be a room; that cell is marked -1 in pillarsTemp, so no
                                // pillar descends there and the terrain is flattened for it.
                                if (m.floor < 0)
                                {
                                    if (Walkway(0, m.x + 1, m.y) > 0
                                        || Walkway(0, m.x - 1, m.y) > 0
                                        || Walkway(0, m.x, m.y + 1) > 0
                                        || Walkway(0, m.x, m.y - 1) > 0)
                                    {
                                        fail = true;
                                    }

                                    MapCoord edge = m;
                                    edge.Add(direction);
                                    if (floorPlan[0, edge.x, edge.y])
                                    {
                                        fail = true;
                                    }
                                    else
                                    {
                                        pillarsTemp[0, edge.x, edge.y] = -1;
                                    }
                                }
                                m.Add(direction);
                            } while (m.floor >= 0 && CheckInRange(m, true) && !FloorPlan(m) && count < stairTries && (walkways[Mathf.Clamp(m.floor, 0, numberOfFloors), m.x, m.y] == 0 && walkwaysTemp[Mathf.Clamp(m.floor, 0, numberOfFloors), m.x, m.y] == 0));

                            yield return null;
                            if (count >= stairTries)
                            {
                                fail = true;
                            }
                            // A path that ended on a room cell marks it -1, so that room gets a
                            // doorway toward the walkway.
                            if (CheckInRange(m, true) && FloorPlan(m)) walkwaysTemp[m.floor, m.x, m.y] = -1;

                            // Commits only a path that did not fail, ends inside the walkway
                            // range, and ends on a room cell or on the ground. Existing walkway
                            // codes win over new ones, while pillars is overwritten by pillarsTemp
                            // on every floor.
                            if (!fail && CheckWalkwayInRange(m))
                            {
                                if (FloorPlan(m) || m.floor < 0)
                                {
                                    for (int fc = 0; fc < numberOfFloors; fc++)
                                    {
                                        for (int xc = 0; xc < walkways.GetLength(1); xc++)
                                        {
                                            for (int yc = 0; yc < walkways.GetLength(2); yc++)
                                            {
                                                if (walkways[fc, xc, yc] == 0)
                                                {
                                                    walkways[fc, xc, yc] = walkwaysTemp[fc, xc, yc];
                                                }
                                                pillars[fc, xc, yc] = pillarsTemp[fc, xc, yc];
                                            }
                                        }

                                    }
                                    yield return null;
                                }


                            }
                        }
                        // The Temp grids are cleared whether or not the attempt was kept.
                        yield return null;
                        System.Array.Clear(walkwaysTemp, 0, walkwaysTemp.Length);
                        yield return null;
                        System.Array.Clear(pillarsTemp, 0, pillarsTemp.Length);
                        yield return null;
                    }
                    yield return null;
                    
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Adds a post wherever the four cells of a 2 × 2 block on one floor are all plain walkway (-1)
    /// and none is a room. The post is offset 2.5 units in x and z from the block's first cell.
    /// </summary>
    IEnumerator GeneratePosts()
    {
        for (int floor = 0; floor < numberOfFloors; floor++)
        {
            for (int cx = 0; cx < floorPlanSize - 1; cx++)
            {
                for (int cy = 0; cy < floorPlanSize - 1; cy++)
                {
                    if (!floorPlan[floor, cx, cy] && !floorPlan[floor, cx + 1, cy] && !floorPlan[floor, cx, cy + 1] && !floorPlan[floor, cx + 1, cy + 1]
                            && walkways[floor, cx, cy] == -1 && walkways[floor, cx + 1, cy] == -1 && walkways[floor, cx, cy + 1] == -1 && walkways[floor, cx + 1, cy + 1] == -1)
                    {
                        Vector3 pos = worldMapMeshPositions[roomBeingGeneratedNum, floor, cx, cy];
                        pos.x += 2.5f;
                        pos.z += 2.5f;

                        combineTransform.position = pos;
                        combineTransform.rotation = Quaternion.identity;
                        combineInstance.mesh = postMesh;
                        combineInstance.transform = combineTransform.localToWorldMatrix;
                        RoomBeingGenerated.outerMeshObject[floor].Add(combineInstance);
                    }
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Scans each interior column and floor. A room cell whose roll is under the floor's chance,
    /// which is higher on the ground floor, tries to send a pillar down to floor 0. The attempt
    /// fails if any floor below holds a room or walkway, or if the ground cell carries the -1
    /// marker from a stair end; for floor 0 nothing is checked. On success, every floor from there
    /// down gets the pillar type + 1.
    /// </summary>
    IEnumerator GeneratePillars()
    {
        float pillarChance = roomRand.Range(0.2f, 0.8f);
        float pillarChanceGroundFloor = roomRand.Range(0.75f, 0.9f);
        float currentPillarChance = 0;

        for (int cx = 1; cx < floorPlanSize - 1; cx++)
        {
            for (int cy = 1; cy < floorPlanSize - 1; cy++)
            {
                for (int floor = 0; floor < numberOfFloors; floor++)
                {
                    currentPillarChance = (floor == 0) ? pillarChanceGroundFloor : pillarChance;
                    if (floorPlan[floor, cx, cy] && roomRand.nextValue < currentPillarChance)
                    {
                        bool success = true;

                        for (int pillarFloor = floor; pillarFloor > -1; pillarFloor--)
                        {
                            if (pillarFloor > 0)
                            {
                                if (floorPlan[pillarFloor - 1, cx, cy])
                                {
                                    success = false;
                                }
                                if (walkways[pillarFloor - 1, cx, cy] != 0)
                                {
                                    success = false;
                                }
                                if (pillars[0, cx, cy] == -1)
                                {
                                    success = false;
                                }
                            }
                        }


                        if (success)
                        {
                            int pillarType = roomRand.Range(0, pillarMesh.Length);
                            for (int pillarFloor = floor; pillarFloor > -1; pillarFloor--)
                            {
                                pillars[pillarFloor, cx, cy] = pillarType + 1;
                            }
                        }
                    }
                }

                yield return null;
            }
        }
        yield return null;
    }

    /// <summary>
    /// First pass: for each room cell and each side without a neighbouring room, records a doorway
    /// when this cell has a walkway code and the neighbour's code connects on that side; otherwise
    /// it records a wall. A wall whose neighbour, and the cell above that neighbour, are free of
    /// walkways allows a portal and reserves the neighbour as -10. Second pass: confirms portal
    /// cells with CheckDoorPosition and files each wall cell into one side list.
    /// </summary>
    IEnumerator GenerateWalls()
    {
        System.Array.Clear(doorPositions, 0, doorPositions.Length);
        upDoorPositions.Clear();
        downDoorPositions.Clear();
        leftDoorPositions.Clear();
        rightDoorPositions.Clear();
        yield return null;
        MapCoord wallPos;
        for (int floor = 0; floor < numberOfFloors; floor++)
        {
            for (int x = minUsableFloorplan - 1; x < maxUsableFloorplan + 1; x++)
            {
                for (int y = minUsableFloorplan - 1; y < maxUsableFloorplan + 1; y++)
                {
                    wallPos.floor = floor;
                    wallPos.x = x;
                    wallPos.y = y;
                    if (FloorPlan(floor, x, y))
                    {
                        if (!FloorPlan(floor, x, y + 1))
                        {
                            // The +y side connects to -1, 3 or -2; the -y side to -1, 1 or -4; the
                            // +x side to -1, 4 or -3; and the -x side to -1, 2 or -5. WalkwayMesh
                            // and SetWalkwayTransform use the same sets, so all three must change
                            // together.
                            if (Walkway(floor, x, y) != 0 && (Walkway(floor, x, y + 1) == -1 || Walkway(floor, x, y + 1) == 3 || Walkway(floor, x, y + 1) == -2))
                            {
                                // door and wall take a side number: 0 is the -y side (Up), 1 the
                                // -x side (Right), 2 the +y side (Down) and 3 the +x side (Left).
                                doorPositions[floor, x, y].door = 2;
                                doorPositions[floor, x, y].hasDoor = true;
                            }
                            else
                            {
                                doorPositions[floor, x, y].wall = 2;
                                if (Walkway(floor, x, y + 1) == 0 && Walkway(floor+1, x, y + 1) == 0)
                                {
                                    // canBePortal is one flag per cell, so the last wall side
                                    // checked, in the order +y, -y, +x, -x, decides it.
                                    doorPositions[floor, x, y].canBePortal = true;
                                    walkways[floor, x, y + 1] = -10;
                                }
                                else
                                {
                                    doorPositions[floor, x, y].canBePortal = false;
                                }
                            }
                        }
                        if (!FloorPlan(floor, x, y - 1))
                        {
                            if (Walkway(floor, x, y) != 0 && (Walkway(floor, x, y - 1) == -1 || Walkway(floor, x, y - 1) == 1 || Walkway(floor, x, y - 1) == -4))
                            {
                                doorPositions[floor, x, y].door = 0;
                                doorPositions[floor, x, y].hasDoor = true;
                            }
                            else
                            {
                                doorPositions[floor, x, y].wall = 0;
                                if (Walkway(floor, x, y - 1) == 0 && Walkway(floor + 1, x, y - 1) == 0)
                                {

                                    doorPositions[floor, x, y].canBePortal = true;
                                    walkways[floor, x, y - 1] = -10;
                                }
                                else
                                {
                                    doorPositions[floor, x, y].canBePortal = false;
                                }
                            }
                        }
                        if (!FloorPlan(floor, x + 1, y))
                        {
                            if (Walkway(floor, x, y) != 0 && (Walkway(floor, x + 1, y) == -1 || Walkway(floor, x + 1, y) == 4 || Walkway(floor, x + 1, y) == -3))
                            {
                                doorPositions[floor, x, y].door = 3;
                                doorPositions[floor, x, y].hasDoor = true;
                            }
                            else
                            {
                                doorPositions[floor, x, y].wall = 3;
                                if (Walkway(floor, x + 1, y) == 0 && Walkway(floor + 1, x + 1, y) == 0)
                                {
                                    doorPositions[floor, x, y].canBePortal = true;
                                    walkways[floor, x + 1, y] = -10;
                                }
                                else
                                {
                                    doorPositions[floor, x, y].canBePortal = false;
                                }
                            }
                        }
                        if (!FloorPlan(floor, x - 1, y))
                        {
                            if (Walkway(floor, x, y) != 0 && (Walkway(floor, x - 1, y) == -1 || Walkway(floor, x - 1, y) == 2 || Walkway(floor, x - 1, y) == -5))
                            {
                                doorPositions[floor, x, y].door = 1;
                                doorPositions[floor, x, y].hasDoor = true;
                            }
                            else
                            {
                                doorPositions[floor, x, y].wall = 1;
                                if (Walkway(floor, x - 1, y) == 0 && Walkway(floor + 1, x - 1, y) == 0)
                                {
                                    doorPositions[floor, x, y].canBePortal = true;
                                    walkways[floor, x - 1, y] = -10;
                                }
                                else
                                {
                                    doorPositions[floor, x, y].canBePortal = false;
                                }
                            }
                        }
                    }
                }
                yield return null;
            }
        }
        yield return null;

        for (int floor = 0; floor < numberOfFloors; floor++)
        {
            for (int x = minUsableFloorplan - 1; x < maxUsableFloorplan + 1; x++)
            {
                for (int y = minUsableFloorplan - 1; y < maxUsableFloorplan + 1; y++)
                {
                    wallPos.floor = floor;
                    wallPos.x = x;
                    wallPos.y = y;
                    // A portal cell also needs CheckDoorPosition to reach a doorway within a few
                    // straight walks through the room.
                    if (doorPositions[floor, x, y].canBePortal)
                    {
                        doorPositions[floor, x, y].canBePortal = CheckDoorPosition(wallPos);
                    }
                    // Each wall cell goes into one list only, checked in the order Right, Left,
                    // Up, Down, so a corner cell is filed under a single side. List names follow
                    // the wall's grid side (left -x, right +x, down -y, up +y), the reverse of the
                    // doorPosition property names.
                    if (doorPositions[floor, x, y].Right < 0)
                    {
                        leftDoorPositions.Add(wallPos);
                    }
                    else if (doorPositions[floor, x, y].Left < 0)
                    {
                        rightDoorPositions.Add(wallPos);
                    }
                    else if (doorPositions[floor, x, y].Up < 0)
                    {
                        downDoorPositions.Add(wallPos);
                    }
                    else if (doorPositions[floor, x, y].Down < 0)
                    {
                        upDoorPositions.Add(wallPos);
                    }
                    yield return null;
                }
            }
        }
        yield return null;

    }

    /// <summary>
    /// Walks up to 30 single steps from m, in straight runs of at most 6 cells in random
    /// directions. Leaving the room or the walkway range restarts from m in a new direction.
    /// Returns true on reaching a cell with a doorway, so a portal wall is allowed only when a
    /// doorway lies along a straight run of room cells.
    /// </summary>
    bool CheckDoorPosition(MapCoord m)
    {
        int count = 5;
        int distance = 6;

        MapCoord s = m;
        MapCoord d = RandomCoordDirection();

        for (int i = 0; i < count; i++)
        {
            for (int j = 0; j < distance; j++)
            {
                s.Add(d);
                if (!FloorPlan(s) || !CheckWalkwayInRange(s))
                {
                    s = m;
                    d = RandomCoordDirection();
                }
                else if (doorPositions[s.floor, s.x, s.y].hasDoor)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Turns the grids into geometry for every cell, combines each floor's mesh objects, then sets
    /// the room's colours and palettes. The clearing loop indexes floors up to 5, and mesh objects
    /// for floors above the room's own count are emptied first.
    /// </summary>
    IEnumerator CreateFloors()
    {
        for (int floor = 5; floor >= numberOfFloors; floor--)
        {
            RoomBeingGenerated.floorMeshObject[floor].Clear();
            yield return null;
            RoomBeingGenerated.wallMeshObject[floor].Clear();
            hardYield = 1;
            yield return null;
            RoomBeingGenerated.trimMeshObject[floor].Clear();
            yield return null;
            RoomBeingGenerated.ceilingMeshObject[floor].Clear();
            yield return null;
            RoomBeingGenerated.outerMeshObject[floor].Clear();
            yield return null;
        }

        for (int floor = 0; floor < numberOfFloors; floor++)
        {
            for (int x = 0; x < floorPlanSize; x++)
            {
                for (int y = 0; y < floorPlanSize; y++)
                {
                    // Pillar codes store mesh index + 1, and ground markers of -1 draw nothing.
                    if (pillars[floor, x, y] > 0)
                    {
                        combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, floor, x, y];
                        combineTransform.rotation = Quaternion.identity;
                        combineInstance.mesh = pillarMesh[pillars[floor, x, y] - 1];
                        combineInstance.transform = combineTransform.localToWorldMatrix;
                        RoomBeingGenerated.outerMeshObject[floor].Add(combineInstance);
                    }
                    if (floorPlan[floor, x, y])
                    {

                        combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, floor, x, y];
                        combineTransform.rotation = Quaternion.identity;
                        combineInstance.transform = combineTransform.localToWorldMatrix;

                        // The only atrium codes below -1 or above 1 are ±3, so only index 1 of the
                        // atrium mesh arrays is used.
                        if (atrium[floor, x, y] < -1)
                        {
                            combineInstance.mesh = atriumCeiling[Mathf.Abs(atrium[floor, x, y]) - 2];
                            RoomBeingGenerated.ceilingMeshObject[floor].Add(combineInstance);

                        }

                        if (atrium[floor, x, y] <= 0)
                        {
                            combineInstance.mesh = innerFloorMesh;
                            RoomBeingGenerated.floorMeshObject[floor].Add(combineInstance);

                            // The underside is drawn only where no room lies directly below.
                            if (floor == 0 || !floorPlan[floor - 1, x, y])
                            {
                                combineInstance.mesh = outerFloorMesh;
                                RoomBeingGenerated.outerMeshObject[floor].Add(combineInstance);
                            }
                        }

                        if (atrium[floor, x, y] > 1)
                        {
                            int atriumIndex = Mathf.Abs(atrium[floor, x, y]) - 2;
                            combineInstance.mesh = atriumFloor[atriumIndex];
                            RoomBeingGenerated.floorMeshObject[floor].Add(combineInstance);

                            combineInstance.mesh = atriumOuter[atriumIndex];
                            RoomBeingGenerated.outerMeshObject[floor].Add(combineInstance);
                        }

                        if (atrium[floor, x, y] >= 0)
                        {
                            // Inner and outer roof share one random index, so the two arrays must
                            // have the same length.
                            int roofMeshIndex = roomRand.Range(0, innerRoofMesh.Length);
                            combineInstance.mesh = innerRoofMesh[roofMeshIndex];
                            RoomBeingGenerated.ceilingMeshObject[floor].Add(combineInstance);

                            combineInstance.mesh = outerRoofMesh[roofMeshIndex];
                            RoomBeingGenerated.outerMeshObject[floor].Add(combineInstance);
                        }

                        // Negative side codes draw the wall, outer wall and wall trim; positive
                        // codes draw the doorway versions; 0, as left by windows and portals,
                        // draws nothing.
                        if (doorPositions[floor, x, y].Up != 0)
                        {
                            combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, floor, x, y];
                            combineTransform.rotation = directionRotations[2];
                            combineInstance.mesh = doorPositions[floor, x, y].Up < 0 ? innerWallMesh : innerDoorwayMesh;
                            combineInstance.transform = combineTransform.localToWorldMatrix;
                            RoomBeingGenerated.wallMeshObject[floor].Add(combineInstance);

                            combineInstance.mesh = doorPositions[floor, x, y].Up < 0 ? outerWallMesh : outerDoorwayMesh;
                            RoomBeingGenerated.outerMeshObject[floor].Add(combineInstance);

                            combineInstance.mesh = doorPositions[floor, x, y].Up < 0 ? wallTrim : doorTrim;
                            RoomBeingGenerated.trimMeshObject[floor].Add(combineInstance);
                        }
                        if (doorPositions[floor, x, y].Right != 0)
                        {
                            combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, floor, x, y];
                            combineTransform.rotation = directionRotations[3];
                            combineInstance.mesh = doorPositions[floor, x, y].Right < 0 ? innerWallMesh : innerDoorwayMesh;
                            combineInstance.transform = combineTransform.localToWorldMatrix;
                            RoomBeingGenerated.wallMeshObject[floor].Add(combineInstance);

                            combineInstance.mesh = doorPositions[floor, x, y].Right < 0 ? outerWallMesh : outerDoorwayMesh;
                            RoomBeingGenerated.outerMeshObject[floor].Add(combineInstance);

                            combineInstance.mesh = doorPositions[floor, x, y].Right < 0 ? wallTrim : doorTrim;
                            RoomBeingGenerated.trimMeshObject[floor].Add(combineInstance);
                        }
                        if (doorPositions[floor, x, y].Down != 0)
                        {
                            combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, floor, x, y];
                            combineTransform.rotation = directionRotations[0];
                            combineInstance.mesh = doorPositions[floor, x, y].Down < 0 ? innerWallMesh : innerDoorwayMesh;
                            combineInstance.transform = combineTransform.localToWorldMatrix;
                            RoomBeingGenerated.wallMeshObject[floor].Add(combineInstance);

                            combineInstance.mesh = doorPositions[floor, x, y].Down < 0 ? outerWallMesh : outerDoorwayMesh;
                            RoomBeingGenerated.outerMeshObject[floor].Add(combineInstance);

                            combineInstance.mesh = doorPositions[floor, x, y].Down < 0 ? wallTrim : doorTrim;
                            RoomBeingGenerated.trimMeshObject[floor].Add(combineInstance);
                        }
                        if (doorPositions[floor, x, y].Left != 0)
                        {
                            combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, floor, x, y];
                            combineTransform.rotation = directionRotations[1];
                            combineInstance.mesh = doorPositions[floor, x, y].Left < 0 ? innerWallMesh : innerDoorwayMesh;
                            combineInstance.transform = combineTransform.localToWorldMatrix;
                            RoomBeingGenerated.wallMeshObject[floor].Add(combineInstance);

                            combineInstance.mesh = doorPositions[floor, x, y].Left < 0 ? outerWallMesh : outerDoorwayMesh;
                            RoomBeingGenerated.outerMeshObject[floor].Add(combineInstance);

                            combineInstance.mesh = doorPositions[floor, x, y].Left < 0 ? wallTrim : doorTrim;
                            RoomBeingGenerated.trimMeshObject[floor].Add(combineInstance);
                        }
                        
                    }
                    else if (walkways[floor, x, y] > 0)
                    {
                        combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, floor, x, y];
                        combineTransform.rotation = directionRotations[walkways[floor, x, y] - 1];
                        combineInstance.transform = combineTransform.localToWorldMatrix;
                        int stairMeshIndex = roomRand.Range(0, stairMesh.Length);
                        combineInstance.mesh = stairMesh[stairMeshIndex];
                        RoomBeingGenerated.stairMeshObject.Add(combineInstance);
                        combineInstance.mesh = stairMeshCollider[stairMeshIndex];
                        RoomBeingGenerated.stairMeshObject.AddCollider(combineInstance);
                    }
                    else if (walkways[floor, x, y] == -1)
                    {
                        combineTransform.position = worldMapMeshPositions[roomBeingGeneratedNum, floor, x, y];
                        SetWalkwayTransform(floor, x, y);
                        combineInstance.transform = combineTransform.localToWorldMatrix; 
                        RoomBeingGenerated.outerMeshObject[floor].Add(combineInstance);

                    }
                    yield return null;
                }
            }

            // Each heavy combine or collider update is followed by hardYield = 2, so the next two
            // Update calls return early, though the current call may continue.
            hardYield = 2;
            yield return null;
            RoomBeingGenerated.trimMeshObject[floor].CombineMeshes();
            hardYield = 2;
            yield return null;
            RoomBeingGenerated.floorMeshObject[floor].CombineMeshes();
            hardYield = 2;
            yield return null;
            RoomBeingGenerated.floorMeshObject[floor].UpdateCollider();
            hardYield = 2;
            yield return null;
            RoomBeingGenerated.wallMeshObject[floor].CombineMeshes();
            hardYield = 2;
            yield return null;
            RoomBeingGenerated.wallMeshObject[floor].UpdateCollider();
            hardYield = 2;
            yield return null;
            RoomBeingGenerated.ceilingMeshObject[floor].CombineMeshes();
            hardYield = 2;
            yield return null;
            RoomBeingGenerated.ceilingMeshObject[floor].UpdateCollider();
            hardYield = 2;
            yield return null;
            RoomBeingGenerated.outerMeshObject[floor].CombineMeshes();
            hardYield = 2;
            yield return null;
            RoomBeingGenerated.outerMeshObject[floor].UpdateCollider();
            hardYield = 2;
            yield return null;
        }
        RoomBeingGenerated.stairMeshObject.CombineMeshes();
        hardYield = 1;
        yield return null;
        RoomBeingGenerated.stairMeshObject.CombineCollider();
        hardYield = 1;
        yield return null;
        RoomBeingGenerated.stairMeshObject.RefreshCollider();
        yield return null;


        // Colours start from a random fog colour and follow a chain of shiftCol steps, each
        // starting from the last. Sky, water and every floor's trim, floor, ceiling and walls
        // therefore drift through related colours.
        Color fog = RandomColor();
        Color col = fog;

        RoomBeingGenerated.SetRandomSky();

        RoomBeingGenerated.terrainMaterial.SetColor("_Fog", fog);
        RoomBeingGenerated.terrainMaterial.SetFloat("_Palette1", roomRand.nextValue);
        RoomBeingGenerated.terrainMaterial.SetFloat("_Palette2", roomRand.nextValue);
        RoomBeingGenerated.terrainMaterial.SetFloat("_Palette3", roomRand.nextValue);
        RoomBeingGenerated.terrainMaterial.SetFloat("_Palette4", roomRand.nextValue);

        RoomBeingGenerated.skyMaterial.SetFloat("_Palette", roomRand.nextValue);
        RoomBeingGenerated.skyMaterial.SetFloat("_Palette2", roomRand.nextValue);

        col = shiftCol(col);
        RoomBeingGenerated.waterMaterial.SetColor("_SkyColor", col);
        RoomBeingGenerated.skyMaterial.SetColor("_SkyColor", col);
        RoomBeingGenerated.terrainMaterial.SetColor("_SkyColor", col);
        RoomBeingGenerated.fog = col;

        RoomBeingGenerated.waterMaterial.SetFloat("_Palette1", roomRand.nextValue);
        RoomBeingGenerated.waterMaterial.SetFloat("_Palette2", roomRand.nextValue);

        // _PaletteScale shrinks as the floor count grows: 3 floors give 0.03 - 0.0075 / 3 =
        // 0.0275, and 5 floors give 0.0225.
        RoomBeingGenerated.outerMaterial.SetFloat("_PaletteScale", Mathf.Lerp(0.03f, 0.0225f, Mathf.InverseLerp(2, 5, numberOfFloors)));
        RoomBeingGenerated.outerMaterial.SetFloat("_Palette1", roomRand.nextValue);
        RoomBeingGenerated.outerMaterial.SetFloat("_Palette2", roomRand.nextValue);
        RoomBeingGenerated.outerMaterial.SetFloat("_MapScale", roomRand.Range(0.0005f, 0.001f));
        RoomBeingGenerated.outerMaterial.SetColor("_Fog", fog);
        // These values are never near zero: a coin flip picks -0.9 to -0.1 or 0.1 to 0.9.
        RoomBeingGenerated.outerMaterial.SetFloat("_MapEffect", roomRand.nextBool ? roomRand.Range(-0.9f, -0.1f) : roomRand.Range(0.1f, 0.9f));
        RoomBeingGenerated.outerMaterial.SetFloat("_MapEffect2", roomRand.nextBool ? roomRand.Range(-0.9f, -0.1f) : roomRand.Range(0.1f, 0.9f));
        Vector2 noiseOffset;
        noiseOffset.x = roomRand.nextValue;
        noiseOffset.y = roomRand.nextValue;

        RoomBeingGenerated.outerMaterial.SetVector("_MapOffset", noiseOffset);
        yield return null;

        // Each floor continues the chain from the previous floor's last colour.
        for (int floor = 0; floor < numberOfFloors; floor++)
        {
            col = shiftCol(col);
            RoomBeingGenerated.trimMaterials[floor].SetColor("_Color1", col);
            col = shiftCol(col);
            RoomBeingGenerated.trimMaterials[floor].SetColor("_Color2", col);

            col = shiftCol(col);
            RoomBeingGenerated.floorMaterials[floor].SetColor("_Color1", col);
            // shiftColSmall keeps Color2 close to Color1.
            col = shiftColSmall(col);
            RoomBeingGenerated.floorMaterials[floor].SetColor("_Color2", col);
            col = shiftCol(col);
            RoomBeingGenerated.floorMaterials[floor].SetColor("_Fog", col);

            col = shiftCol(col);
            RoomBeingGenerated.ceilingMaterials[floor].SetColor("_Color1", col);
            col = shiftColSmall(col);
            RoomBeingGenerated.ceilingMaterials[floor].SetColor("_Color2", col);
            col = shiftCol(col);
            RoomBeingGenerated.ceilingMaterials[floor].SetColor("_Fog", col);

            RoomBeingGenerated.wallMaterials[floor].SetFloat("_Palette1", roomRand.nextValue);
            RoomBeingGenerated.wallMaterials[floor].SetFloat("_Palette2", roomRand.nextValue);
            RoomBeingGenerated.wallMaterials[floor].SetFloat("_Palette3", roomRand.nextValue);
            col = shiftCol(col);
            RoomBeingGenerated.wallMaterials[floor].SetColor("_Fog", col);
            RoomBeingGenerated.wallMaterials[floor].SetFloat("_Tiling", roomRand.Range(5, 8));
            
            yield return null;
        }
        float p1 = roomRand.nextValue;
        float p2 = roomRand.nextValue;
        // p3 is p2 plus 0.15 to 0.85, so it can exceed 1.
        float p3 = p2 + roomRand.Range(0.15f, 0.85f);
        int pCount = 0;

        while (pCount < RoomBeingGenerated.numberOfPaintingMeshes)
        {
            RoomBeingGenerated.paintingMaterials[pCount].SetFloat("_Palette1", p1);
            RoomBeingGenerated.paintingMaterials[pCount].SetFloat("_Palette2", p2);
            RoomBeingGenerated.paintingMaterials[pCount].SetFloat("_Palette3", p3);
            pCount++;
        }
        yield return null;
    }
    /// <summary>
    /// Limits for random colours in HSL; the Change pairs bound each shiftCol step.
    /// </summary>
    public float minSat;
    public float maxSat;
    public float minLight;
    public float maxLight;
    public float minHueChange;
    public float maxHueChange;
    public float minLightChange;
    public float maxLightChange;
    public float minSatChange;
    public float maxSatChange;
    public float monochromeChance;

    /// <summary>
    /// Random hue and lightness; saturation is zero after a monochrome roll and random within range
    /// otherwise.
    /// </summary>
    public Color RandomColor()
    {
        ColorHSL c = Color.black;
        if (roomRand.nextValue < monochromeChance)
        {
            c.h = roomRand.nextValue;
            c.s = 0;
            c.l = roomRand.Range(minLight, maxLight);
        }
        else
        {
            c.h = roomRand.nextValue;
            c.s = roomRand.Range(minSat, maxSat);
            c.l = roomRand.Range(minLight, maxLight);
        }
        

        return c;
    }

    /// <summary>
    /// Hue moves by the hue step and wraps into 0-1, and lightness moves and wraps into [minLight,
    /// maxLight] through Repeat. A monochrome roll greys the colour. Otherwise a grey colour gets a
    /// fresh saturation, and a coloured one has its saturation shifted and wrapped. Each call rolls
    /// anew, so a chain can switch between grey and colour.
    /// </summary>
    public Color shiftCol(ColorHSL c)
    {
        if (roomRand.nextValue < monochromeChance)
        {
            c.h = Mathf.Repeat(c.h + roomRand.Range(minHueChange, maxHueChange), 1);
            c.l = Repeat(minLight, maxLight, c.l + roomRand.Range(minLightChange, maxLightChange));
            c.s = 0;
        }
        else
        {
            c.h = Mathf.Repeat(c.h + roomRand.Range(minHueChange, maxHueChange), 1);
            c.l = Repeat(minLight, maxLight, c.l + roomRand.Range(minLightChange, maxLightChange));
            if (c.s == 0)
            {
                c.s = roomRand.Range(minSat, maxSat);
            }
            else
            {
                c.s = Repeat(minSat, maxSat, c.s + roomRand.Range(minSatChange, maxSatChange));
            }
        }
        
        return c;
    }

    public Color shiftColSmall(ColorHSL c)
    {
        // Values are not wrapped or clamped here.
        c.h = roomRand.nextBool ? c.h + roomRand.Range(0.05f, 0.1f) : c.h - roomRand.Range(0.05f, 0.1f);
        c.s = roomRand.nextBool ? c.s + roomRand.Range(0.05f, 0.1f) : c.s - roomRand.Range(0.05f, 0.1f);
        c.l = roomRand.nextBool ? c.l + roomRand.Range(0.05f, 0.1f) : c.l - roomRand.Range(0.05f, 0.1f);
        return c;
    }

    /// <summary>
    /// Wraps value into [min, max] by stepping one span at a time: with 0.2 and 0.8, 0.95 becomes
    /// 0.35 and 0.1 becomes 0.7. min must be below max, or a value above max never leaves the loop.
    /// </summary>
    float Repeat(float min, float max, float value)
    {
        if (value > max)
        {
            while (value > max)
            {
                value = value - max + min;
            }
        }
        else if (value < min)
        {
            while (value < min)
            {
                value = max - (min - value);
            }
        }
        return value;
    }

    /// <summary>
    /// True when pos is at least distance from every portal placed so far in this room. Height
    /// differences count four times, so portals on different floors count as farther apart: with a
    /// floor height of 5, two portals stacked one floor apart are 20 apart.
    /// </summary>
    private bool TestPortalDistances(Vector3 pos, float distance)
    {
        for (int i = 0; i < portalPositions.Count; i++)
        {
            Vector3 d = pos - WorldPositionFromMapCoord(portalPositions[i]);
            d.y *= 4f;
            if (d.magnitude < distance)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Generates the floor tile icons, then places a portal in a wall for each connected slot of
    /// the eight and parks unconnected portals at the pool position.
    /// </summary>
    IEnumerator PlacePortals()
    {
        System.Array.Clear(portalPlace, 0, portalPlace.Length);
        portalPositions.Clear();
        IconGenerator.InitializeFloorTiles(RoomBeingGenerated);
        for (int i = 0; i < numberOfFloors; i++)
        {
            IconGenerator.GenerateFloorTiles(i);
            hardYield = 1;
            yield return null;
        }

        // Slot i uses portalPool[i] and is recorded in roomPortals[i].
        for (int count = 0; count < 8; count++)
        {
            float distance = 75;
            int tries = 0;
            int portalRandomSide = 0;
            if (RoomBeingGenerated.connections[count])
            {
                MapCoord portalPos;
                portalPos.x = 0;
                portalPos.y = 0;
                portalPos.floor = 0;

                int randomIndex = 0;
                bool selected = false;
                bool strict = true;
                // Each try picks a random side, then a random wall cell on it. A cell is accepted
                // when canBePortal equals strict, no portal is there yet, and TestPortalDistances
                // passes. After every 11 tries, distance drops by 5; after 176 tries it reaches -5
                // and strict turns false, and from then on only cells whose canBePortal is false
                // match. A side whose list is empty just counts as a try.
                do
                {
                    currentPortal = RoomBeingGenerated.portalPool[count];
                    RoomBeingGenerated.roomPortals[count] = currentPortal;

                    portalRandomSide = roomRand.Range(0, 4);

                    switch (portalRandomSide)
                    {
                        case 0:
                            if (upDoorPositions.Count > 0)
                            {
                                randomIndex = roomRand.Range(0, upDoorPositions.Count);
                                portalPos = upDoorPositions[randomIndex];
                                if (doorPositions[portalPos.floor, portalPos.x, portalPos.y].canBePortal == strict && !portalPlace[portalPos.floor, portalPos.x, portalPos.y] && TestPortalDistances(WorldPositionFromMapCoord(portalPos), distance))
                                {
                                    // Zeroing that side removes its wall from CreateFloors, and
                                    // removing the list entry keeps PlacePaintings from using the
                                    // cell.
                                    portalPlace[portalPos.floor, portalPos.x, portalPos.y] = true;
                                    doorPositions[portalPos.floor, portalPos.x, portalPos.y].Down = 0;
                                    portalPositions.Add(portalPos);
                                    upDoorPositions.RemoveAt(randomIndex);
                                    selected = true;
                                }
                                else
                                {
                                    selected = false;
                                }

                            }
                            break;
                        case 1:
                            if (rightDoorPositions.Count > 0)
                            {
                                randomIndex = roomRand.Range(0, rightDoorPositions.Count);
                                portalPos = rightDoorPositions[randomIndex];
                                if (doorPositions[portalPos.floor, portalPos.x, portalPos.y].canBePortal == strict && !portalPlace[portalPos.floor, portalPos.x, portalPos.y] && TestPortalDistances(WorldPositionFromMapCoord(portalPos), distance))
                                {
                                    portalPlace[portalPos.floor, portalPos.x, portalPos.y] = true;
                                    doorPositions[portalPos.floor, portalPos.x, portalPos.y].Left = 0;
                                    portalPositions.Add(portalPos);
                                    rightDoorPositions.RemoveAt(randomIndex);
                                    selected = true;
                                }
                                else
                                {
                                    selected = false;
                                }
                            }
                            break;
                        case 2:
                            if (downDoorPositions.Count > 0)
                            {
                                randomIndex = roomRand.Range(0, downDoorPositions.Count);
                                portalPos = downDoorPositions[randomIndex];
                                if (doorPositions[portalPos.floor, portalPos.x, portalPos.y].canBePortal == strict && !portalPlace[portalPos.floor, portalPos.x, portalPos.y] && TestPortalDistances(WorldPositionFromMapCoord(portalPos), distance))
                                {
                                    portalPlace[portalPos.floor, portalPos.x, portalPos.y] = true;
                                    doorPositions[portalPos.floor, portalPos.x, portalPos.y].Up = 0;
                                    portalPositions.Add(portalPos);
                                    downDoorPositions.RemoveAt(randomIndex);
                                    selected = true;
                                }
                                else
                                {
                                    selected = false;
                                }
                            }
                            break;
                        case 3:
                            if (leftDoorPositions.Count > 0)
                            {
                                randomIndex = roomRand.Range(0, leftDoorPositions.Count);
                                portalPos = leftDoorPositions[randomIndex];
                                if (doorPositions[portalPos.floor, portalPos.x, portalPos.y].canBePortal == strict && !portalPlace[portalPos.floor, portalPos.x, portalPos.y] && TestPortalDistances(WorldPositionFromMapCoord(portalPos), distance))
                                {
                                    portalPlace[portalPos.floor, portalPos.x, portalPos.y] = true;
                                    doorPositions[portalPos.floor, portalPos.x, portalPos.y].Right = 0;
                                    portalPositions.Add(portalPos);
                                    leftDoorPositions.RemoveAt(randomIndex);
                                    selected = true;
                                }
                                else
                                {
                                    selected = false;
                                }
                            }
                            break;
                    }

                    tries++;
                    if (tries > 10)
                    {
                        tries = 0;
                        distance -= 5;
                        if(distance < 0)
                        {
                            strict = false;
                        }
                    }
                    yield return null;
                } while (!selected);

                // Meshes use the position relative to the room, while the portal object sits in
                // world space 3 units out from the wall on the chosen side.
                Vector3 pos = worldMapPositions[roomBeingGeneratedNum, portalPos.floor, portalPos.x, portalPos.y];

                combineTransform.position = pos - RoomBeingGenerated.transform.position;
                combineTransform.rotation = directionRotations[portalRandomSide];
                combineInstance.mesh = portalOuterMesh;
                combineInstance.transform = combineTransform.localToWorldMatrix;
                RoomBeingGenerated.outerMeshObject[portalPos.floor].Add(combineInstance);
                combineInstance.mesh = innerDoorwayMesh;
                RoomBeingGenerated.wallMeshObject[portalPos.floor].Add(combineInstance);
                combineInstance.mesh = portalTrim;
                RoomBeingGenerated.trimMeshObject[portalPos.floor].Add(combineInstance);

                currentPortal.transform.position = pos + directionOffsets[portalRandomSide];
                currentPortal.transform.rotation = directionRotations[portalRandomSide];

                currentPortal.portalNum = count;
                yield return null;
                currentPortal.Initialize(RoomBeingGenerated);
                yield return null;
                IconGenerator.GenerateIcon(currentPortal);
                yield return null;

            }
            else
            {
                RoomBeingGenerated.portalPool[count].inUse = false;
                RoomBeingGenerated.portalPool[count].transform.position = RoomBeingGenerated.poolPosition;
            }
        }
        yield return null;
    }

    static Queue<float[,]> heightmapQueue = new Queue<float[,]>();
    static List<float[,]> heightmapData = new List<float[,]>();
    /// <summary>
    /// Samples one of the channel maps with a random scale, offset, flip on each axis and optional
    /// transpose, wrapping coordinates into the map with Mathf.Repeat. Example: with scale 1.5, x
    /// flipped and offset 200, sample 100 reads 200 - 150 = 50, and sample 300 reads 200 - 450 =
    /// -250, which wraps to 261. Yields once per row.
    /// </summary>
    IEnumerator GenerateTextureTerrain()
    {
        generateHeightmap = heightmapQueue.Dequeue();

        int mapIndex = roomRand.Range(0, heightmapData.Count);
        float scale = roomRand.Range(0.25f, 1.75f);

        float xOffset = roomRand.Range(0f, 512f);
        float yOffset = roomRand.Range(0f, 512f);
        int xDirection = roomRand.nextBool ? 1 : -1;
        int yDirection = roomRand.nextBool ? 1 : -1;
        bool xFirst = roomRand.nextBool;
        for (int xcount = 0; xcount < terrainHeightmapResolution; xcount++)
        {
            for (int ycount = 0; ycount < terrainHeightmapResolution; ycount++)
            {
                int xPos = Mathf.RoundToInt(Mathf.Repeat(xcount * xDirection * scale + xOffset, 511));
                int yPos = Mathf.RoundToInt(Mathf.Repeat(ycount * yDirection * scale + yOffset, 511));
                generateHeightmap[xcount, ycount] = xFirst ? heightmapData[mapIndex][xPos, yPos] : heightmapData[mapIndex][yPos, xPos];
            }
            yield return null;
        }
    }

    /// <summary>
    /// Fills the map from Voronoi noise at a random offset and scale. A coin flip decides whether
    /// to store one of the three sample components or the first minus the second. Yields after
    /// every sample.
    /// </summary>
    IEnumerator GenerateVoronoiNoiseTerrain()
    {
        generateHeightmap = heightmapQueue.Dequeue();
        Vector2 noiseStart;
        noiseStart.x = roomRand.Range(-9999, 9999);
        noiseStart.y = roomRand.Range(-9999, 9999);
        float noiseScale = roomRand.Range(0.025f, 0.1f);

        int noiseColour = roomRand.Range(0, 3);
        bool noiseSwitch = roomRand.nextBool;
        for (int xcount = 0; xcount < terrainHeightmapResolution; xcount++)
        {
            for (int ycount = 0; ycount < terrainHeightmapResolution; ycount++)
            {
                Vector2 noisePos;
                noisePos.x = noiseStart.x + xcount;
                noisePos.y = noiseStart.y + ycount;
                
                Vector3 noise = VoronoiNoise.SampleSquared2D(noisePos, noiseScale);
                generateHeightmap[xcount, ycount] = noiseSwitch ? noise[noiseColour] : noise.x - noise.y;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Same as the Voronoi step, but using Chebyshev distance sampling.
    /// </summary>
    IEnumerator GenerateChebychevNoiseTerrain()
    {
        generateHeightmap = heightmapQueue.Dequeue();
        Vector2 noiseStart;
        noiseStart.x = roomRand.Range(-9999, 9999);
        noiseStart.y = roomRand.Range(-9999, 9999);
        float noiseScale = roomRand.Range(0.025f, 0.1f);

        int noiseColour = roomRand.Range(0, 3);
        bool noiseSwitch = roomRand.nextBool;
        for (int xcount = 0; xcount < terrainHeightmapResolution; xcount++)
        {
            for (int ycount = 0; ycount < terrainHeightmapResolution; ycount++)
            {
                Vector2 noisePos;
                noisePos.x = noiseStart.x + xcount;
                noisePos.y = noiseStart.y + ycount;
                Vector3 noise = VoronoiNoise.SampleChebyshev2D(noisePos, noiseScale);

                generateHeightmap[xcount, ycount] = noiseSwitch ? noise[noiseColour] : noise.x - noise.y;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Stores the absolute Perlin value at a random offset and scale, so the map holds no negative
    /// values. Yields after every sample.
    /// </summary>
    IEnumerator GeneratePerlinNoiseTerrain()
    {
        generateHeightmap = heightmapQueue.Dequeue();
        Vector2 noiseStart;
        noiseStart.x = roomRand.Range(-9999, 9999);
        noiseStart.y = roomRand.Range(-9999, 9999);
        float noiseScale = roomRand.Range(0.025f, 0.1f);
        
        for (int xcount = 0; xcount < terrainHeightmapResolution; xcount++)
        {
            for (int ycount = 0; ycount < terrainHeightmapResolution; ycount++)
            {
                Vector2 noisePos;
                noisePos.x = noiseStart.x + xcount;
                noisePos.y = noiseStart.y + ycount;
                generateHeightmap[xcount, ycount] = Mathf.Abs(PerlinNoise.Sample2D(noisePos, noiseScale));
                yield return null;
            }
        }
    }

    /// <summary>
    /// Same pattern with Manhattan distance sampling; like the other generators, it takes the next
    /// map from heightmapQueue when it starts.
    /// </summary>
    IEnumerator GenerateManhattanNoiseTerrain()
    {
        generateHeightmap = heightmapQueue.Dequeue();
        Vector2 noiseStart;
        noiseStart.x = roomRand.Range(-9999, 9999);
        noiseStart.y = roomRand.Range(-9999, 9999);
        float noiseScale = roomRand.Range(0.025f, 0.1f);

        int noiseColour = roomRand.Range(0, 3);
        bool noiseSwitch = roomRand.nextBool;
        for (int xcount = 0; xcount < terrainHeightmapResolution; xcount++)
        {
            for (int ycount = 0; ycount < terrainHeightmapResolution; ycount++)
            {
                Vector2 noisePos;
                noisePos.x = noiseStart.x + xcount;
                noisePos.y = noiseStart.y + ycount;
                Vector3 noise = VoronoiNoise.SampleManhattan2D(noisePos, noiseScale);

                generateHeightmap[xcount, ycount] = noiseSwitch ? noise[noiseColour] : noise.x - noise.y;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Stretches each of the three maps to 0-1, then blends the first two by the third. Example:
    /// with 0.2, 0.8 and a mix of 0.25, heightmap1 becomes 0.35.
    /// </summary>
    IEnumerator MixTerrain()
    {
        float min = 1;
        float max = 0;
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                min = Mathf.Min(min, heightmap1[x, y]);
                max = Mathf.Max(max, heightmap1[x, y]);
            }
            yield return null;
        }
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                heightmap1[x, y] = Mathf.InverseLerp(min, max, heightmap1[x, y]);
            }
            yield return null;
        }

        min = 1;
        max = 0;
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                min = Mathf.Min(min, heightmap2[x, y]);
                max = Mathf.Max(max, heightmap2[x, y]);
            }
            yield return null;
        }
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                heightmap2[x, y] = Mathf.InverseLerp(min, max, heightmap2[x, y]);
            }
            yield return null;
        }

        min = 1;
        max = 0;
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                min = Mathf.Min(min, heightmapMix[x, y]);
                max = Mathf.Max(max, heightmapMix[x, y]);
            }
            yield return null;
        }
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                heightmapMix[x, y] = Mathf.InverseLerp(min, max, heightmapMix[x, y]);
            }
            yield return null;
        }
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                heightmap1[x, y] = Mathf.Lerp(heightmap1[x, y], heightmap2[x, y], heightmapMix[x, y]);
            }
            yield return null;
        }
    }

    /// <summary>
    /// For each of the three maps, with a 15% chance, replaces the map by the average of three
    /// nearest-neighbour enlargements of itself. The factors are random, between 4 and 5, 9 and 13,
    /// and 18 and 23. Sample x reads index x / factor, so x = 90 with factor 4.5 reads 20; only the
    /// low-index corner of the source is read.
    /// </summary>
    IEnumerator DegradeTerrain()
    {
        for (int i = 0; i < 3; i++)
        {
            if (roomRand.nextValue < 0.15f)
            {
                switch (i)
                {
                    case 0:
                        heightmapTemp = heightmap1;
                        break;
                    case 1:
                        heightmapTemp = heightmap2;
                        break;
                    case 2:
                        heightmapTemp = heightmapMix;
                        break;
                }

                float factor1 = roomRand.Range(4f, 5f);
                float factor2 = roomRand.Range(9f, 13f);
                float factor3 = roomRand.Range(18f, 23f);

                for (int x = 0; x < terrainHeightmapResolution; x++)
                {
                    for (int y = 0; y < terrainHeightmapResolution; y++)
                    {
                        heightmapDegrade[x, y] = heightmapTemp[(int)(x / factor1), (int)(y / factor1)] + heightmapTemp[(int)(x / factor2), (int)(y / factor2)] + heightmapTemp[(int)(x / factor3), (int)(y / factor3)];
                    }
                    yield return null;
                }
                for (int x = 0; x < terrainHeightmapResolution; x++)
                {
                    for (int y = 0; y < terrainHeightmapResolution; y++)
                    {
                        heightmapTemp[x, y] = heightmapDegrade[x, y] / 3;
                    }
                    yield return null;
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Resets the bounds to 0 and 1, then adds a flat spot around each ground-floor cell, in world
    /// heights. Stair-end ground cells get 3.25 to 10; room cells 3.25 to 9, or a random 0 to 4 up
    /// to 9 under pillars of mesh index 0; walkway cells 7.75 to 10; cells under a floor 1 room or
    /// walkway a filler height up to 12; and open cells a filler height up to 20.
    /// </summary>
    IEnumerator TerrainMinMax()
    {
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                flattenMinHeightmap[x, y] = 0;
                flattenMaxHeightmap[x, y] = 1;
                yield return null;
            }
        }

        // One filler height per kind for the whole room, drawn from UnityEngine.Random rather than
        // roomRand, as is the pillar height.
        float coveredFillerHeight = Random.Range(2f, 4f);
        float openFillerHeight = Random.Range(2f, 4f);
        for (int x = 0; x < floorPlanSize; x++)
        {
            for (int y = 0; y < floorPlanSize; y++)
            {
                if (pillars[0, x, y] == -1)
                {
                    AddFlatSpot(3.25f, 10, x, y);
                }
                else if (floorPlan[0, x, y])
                {
                    if (pillars[0, x, y] == 1)
                    {
                        AddFlatSpot(Random.Range(0f, 4f), 9, x, y);
                    }
                    else
                    {
                        AddFlatSpot(3.25f, 9, x, y);
                    }
                }
                else if (walkways[0, x, y] != 0)
                {
                    AddFlatSpot(7.75f, 10, x, y);
                }
                else if (floorPlan[1, x, y] || walkways[1, x, y] != 0)
                {
                    AddFlatSpot(coveredFillerHeight, 12, x, y);
                }
                else
                {
                    AddFlatSpot(openFillerHeight, 20, x, y);
                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Shapes the noise into the building's bounds. It smooths both bound maps with a 3 × 3
    /// average, using heightmap2 for the sums, and maps heightmap1 from 0-1 into each sample's
    /// band. It then renormalises, applies the island falloff and clamps back into the bands. A
    /// last smoothing pass sets a floor of 5.75 units. Edge samples are skipped by the 3 × 3
    /// passes.
    /// </summary>
    IEnumerator IslandTerrainFast()
    {
        for (int count = 0; count < 2; count++)
        {
            for (int x = 1; x < terrainHeightmapResolution - 1; x++)
            {
                for (int y = 1; y < terrainHeightmapResolution - 1; y++)
                {
                    heightmap2[x, y] = (flattenMinHeightmap[x - 1, y - 1] + flattenMinHeightmap[x, y - 1] + flattenMinHeightmap[x + 1, y - 1]
                        + flattenMinHeightmap[x - 1, y] + flattenMinHeightmap[x, y] + flattenMinHeightmap[x + 1, y]
                        + flattenMinHeightmap[x - 1, y + 1] + flattenMinHeightmap[x, y + 1] + flattenMinHeightmap[x + 1, y + 1]);
                }
                yield return null;
            }
        }
        for (int count = 0; count < 2; count++)
        {
            for (int x = 1; x < terrainHeightmapResolution - 1; x++)
            {
                for (int y = 1; y < terrainHeightmapResolution - 1; y++)
                {
                    flattenMinHeightmap[x, y] = heightmap2[x, y] / 9f;
                }
                yield return null;
            }
        }
        for (int count = 0; count < 2; count++)
        {
            for (int x = 1; x < terrainHeightmapResolution - 1; x++)
            {
                for (int y = 1; y < terrainHeightmapResolution - 1; y++)
                {
                    heightmap2[x, y] = (flattenMaxHeightmap[x - 1, y - 1] + flattenMaxHeightmap[x, y - 1] + flattenMaxHeightmap[x + 1, y - 1]
                        + flattenMaxHeightmap[x - 1, y] + flattenMaxHeightmap[x, y] + flattenMaxHeightmap[x + 1, y]
                        + flattenMaxHeightmap[x - 1, y + 1] + flattenMaxHeightmap[x, y + 1] + flattenMaxHeightmap[x + 1, y + 1]);
                }
                yield return null;
            }
        }
        for (int count = 0; count < 2; count++)
        {
            for (int x = 1; x < terrainHeightmapResolution - 1; x++)
            {
                for (int y = 1; y < terrainHeightmapResolution - 1; y++)
                {
                    flattenMaxHeightmap[x, y] = heightmap2[x, y] / 9f;
                }
                yield return null;
            }
        }
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                // The noise sets the position within the band: bounds 0.1 and 0.5 with a noise
                // value of 0.5 give 0.3.
                heightmap1[x, y] = Mathf.Lerp(flattenMinHeightmap[x, y], flattenMaxHeightmap[x, y], heightmap1[x, y]);
            }
            yield return null;
        }

        float min = 1;
        float max = 0;
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                min = Mathf.Min(min, heightmap1[x, y]);
                max = Mathf.Max(max, heightmap1[x, y]);
            }
            yield return null;
        }
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                heightmap1[x, y] = Mathf.InverseLerp(min, max, heightmap1[x, y]);
            }
            yield return null;
        }

        min = HeightToTerrainHeight(0f);
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                // The falloff is remapped so samples with an island value of 0.1 or less drop to 0
                // and those at 0.6 or more keep full height; 0.35 halves it. The clamp comes after
                // the falloff, so samples under flat spots keep at least their lower bound even
                // near the edge.
                heightmap1[x, y] = Mathf.Max(min, Mathf.Clamp(heightmap1[x, y] * Mathf.InverseLerp(0.1f, 0.6f, islandHeightmap[x, y]), flattenMinHeightmap[x, y], flattenMaxHeightmap[x, y]));
            }
            yield return null;
        }
        for (int count = 0; count < 1; count++)
        {
            for (int x = 1; x < terrainHeightmapResolution - 1; x++)
            {
                for (int y = 1; y < terrainHeightmapResolution - 1; y++)
                {
                    heightmap2[x, y] = (heightmap1[x - 1, y - 1] + heightmap1[x, y - 1] + heightmap1[x + 1, y - 1]
                        + heightmap1[x - 1, y] + heightmap1[x, y] + heightmap1[x + 1, y]
                        + heightmap1[x - 1, y + 1] + heightmap1[x, y + 1] + heightmap1[x + 1, y + 1]);
                }
                yield return null;
            }
        }
        // The final smoothing divides the 3 × 3 sums by 9 and lifts every sample to at least 5.75
        // world units.
        float m = HeightToTerrainHeight(5.75f);
        for (int x = 0; x < terrainHeightmapResolution; x++)
        {
            for (int y = 0; y < terrainHeightmapResolution; y++)
            {
                heightmap1[x, y] = Mathf.Max(m, heightmap2[x, y] / 9f);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Converts a world height to the terrain's 0-1 range: with terrainSize.y 100, 5.75 becomes
    /// 0.0575, and heights above terrainSize.y clamp to 1.
    /// </summary>
    float HeightToTerrainHeight(float height)
    {
        return Mathf.Clamp01(height / terrainSize.y);
    }

    /// <summary>
    /// Tightens the bounds in a square of 6 to 10 samples around a floor cell; lower bounds only
    /// rise and upper bounds only fall, so overlapping spots keep the tightest pair. Floor plan y
    /// gives the first heightmap index, because Unity terrain heights are indexed by row along z
    /// first and floor plan y runs along world z. Example: with 5 samples per cell, cell x 10 maps
    /// to ceil(50 + 2.5) + 1 = 54, and range 4 covers 50 to 57.
    /// </summary>
    void AddFlatSpot(float min, float max, int x, int y)
    {
        min = HeightToTerrainHeight(min);
        max = HeightToTerrainHeight(max);

        int tx = FloorplanToTerrain(y) + 1;
        int ty = FloorplanToTerrain(x) + 1;

        int range = roomRand.Range(3, 6);

        for (int count1 = tx - range; count1 < tx + range; count1++)
        {
            for (int count2 = ty - range; count2 < ty + range; count2++)
            {

                int cx = Mathf.Clamp(count1, 0, terrainHeightmapResolution - 1);
                int cy = Mathf.Clamp(count2, 0, terrainHeightmapResolution - 1);

                // Every caller's lower height is at most 7.75 and every upper height at least 9,
                // so a sample's lower bound never passes its upper bound.
                flattenMinHeightmap[cx, cy] = Mathf.Max(min, flattenMinHeightmap[cx, cy]);
                flattenMaxHeightmap[cx, cy] = Mathf.Min(max, flattenMaxHeightmap[cx, cy]);
            }
        }
    }

    /// <summary>
    /// Resamples heightmap1 to the final resolution by truncating the scaled index, writes one
    /// terrain row per pass through the one-row buffer, and delays LOD updates until
    /// ApplyDelayedHeightmapModification. Example: with 513 samples and a final resolution of 1025,
    /// row 512 reads 513 × 512 / 1025 ≈ 256.25, so sample 256.
    /// </summary>
    IEnumerator SetTerrain()
    {
        hardYield = 1;
        yield return null;

        for (int x = 0; x < finalTerrainHeightmapResolution; x++)
        {
            for (int y = 0; y < finalTerrainHeightmapResolution; y++)
            {
                int mx = (int)(terrainHeightmapResolution * Mathf.InverseLerp(0, finalTerrainHeightmapResolution, x));
                int my = (int)(terrainHeightmapResolution * Mathf.InverseLerp(0, finalTerrainHeightmapResolution, y));
                terrainHeightmap[0, y] = heightmap1[mx, my];
            }
            RoomBeingGenerated.terrainData.SetHeightsDelayLOD(0, x, terrainHeightmap);
            yield return null;
        }

        hardYield = 1;
        yield return null;

        RoomBeingGenerated.roomTerrain.ApplyDelayedHeightmapModification();
        hardYield = 1;
        yield return null;
    }

    /// <summary>
    /// True only when no room is being generated or waiting.
    /// </summary>
    public static bool isCompleted
    {
        get
        {
            return !isGenerating && roomsToGenerate.Count == 0;
        }
    }

    #region generator functionality
    delegate bool floorplanDrawDelegate(int i);
    static List<floorplanDrawDelegate> floorplanDrawDelegates = new List<floorplanDrawDelegate>();

    /// <summary>
    /// Wall cells, listed by the grid side of their wall (up +y, right +x, down -y, left -x).
    /// GenerateWalls fills them, and PlacePortals and PlacePaintings consume them.
    /// </summary>
    static List<MapCoord> upDoorPositions = new List<MapCoord>();
    static List<MapCoord> rightDoorPositions = new List<MapCoord>();
    static List<MapCoord> downDoorPositions = new List<MapCoord>();
    static List<MapCoord> leftDoorPositions = new List<MapCoord>();

    /// <summary>
    /// Clamps only the floor, to the range 0 through the room's top floor + 1, so floors below 0
    /// read floor 0. x and y must already be in the grid.
    /// </summary>
    bool FloorPlan(MapCoord m)
    {
        m.floor = Mathf.Clamp(m.floor, 0, numberOfFloors);
        return floorPlan[m.floor, m.x, m.y];
    }

    /// <summary>
    /// No clamping; callers keep the indices in range.
    /// </summary>
    bool FloorPlan(int floor, int x, int y)
    {
        return floorPlan[floor, x, y];
    }

    /// <summary>
    /// No clamping; the coordinate must already be inside the grid.
    /// </summary>
    int Walkway(MapCoord m)
    {
        return walkways[m.floor, m.x, m.y];
    }

    /// <summary>
    /// Clamps all three indices, the floor to 0 through numberOfFloors, so neighbour reads at the
    /// usable range's edges and one floor up stay inside the grid.
    /// </summary>
    int Walkway(int floor, int x, int y)
    {
        x = Mathf.Clamp(x, 0, floorPlanSize);
        y = Mathf.Clamp(y, 0, floorPlanSize);
        return walkways[Mathf.Clamp(floor, 0, numberOfFloors), x, y];
    }

    /// <summary>
    /// On a roll under 0.9, fills a 2-3 by 2-3 block from the cursor toward +x and +y. Each cell is
    /// clamped into the usable range, so blocks near the upper edge pile onto its last row or
    /// column. The cursor does not move.
    /// </summary>
    bool DrawFloorplanSquare(int floor)
    {
        if (roomRand.nextValue < 0.9f)
        {
            int xSize = roomRand.Range(2, 4);
            int ySize = roomRand.Range(2, 4);

            for (int x = 0; x < xSize; x++)
            {
                for (int y = 0; y < ySize; y++)
                {
                    floorPlan[floor, mapClamp(mapCoord.x + x), mapClamp(mapCoord.y + y)] = true;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// On a roll under 0.5, fills a straight run along one axis from the cursor, 2 to floorPlanSize
    /// / 4 - 1 cells long (up to 24 with 100 cells), and leaves the cursor one step past the end.
    /// Only the written cells are clamped, not the cursor, so the cursor can leave the usable range
    /// and later draws clamp against the edge.
    /// </summary>
    bool DrawFloorPlanLine(int floor)
    {
        if (roomRand.nextValue < 0.5f)
        {
            int count = roomRand.Range(2, floorPlanSize / 4);

            int xDirection = 0;
            int yDirection = 0;
            if (roomRand.nextBool)
            {
                xDirection = RandomDirection();
            }
            else
            {
                yDirection = RandomDirection();
            }
            for (int i = 0; i < count; i++)
            {
                floorPlan[floor, mapClamp(mapCoord.x), mapClamp(mapCoord.y)] = true;
                mapCoord.x += xDirection;
                mapCoord.y += yDirection;
            }
            return true;
        }
        return false;
    }

    static MapCoord[] loopDirections = new MapCoord[4]
    {
        new MapCoord(1, 0),
        new MapCoord(0, 1),
        new MapCoord(-1, 0),
        new MapCoord(0, -1),
    };
    /// <summary>
    /// On a roll under 0.125, draws the outline of a sideA by sideB rectangle at a random spot in
    /// the usable range, ignoring the cursor. Each edge steps before writing, so the walk goes +x,
    /// +y, -x, -y and ends on its starting corner, closing the ring; with sideA 3, the first edge
    /// fills x + 1 to x + 3.
    /// </summary>
    bool DrawFloorPlanLoop(int floor)
    {
        if (roomRand.nextValue < 0.125f)
        {
            int sideA = roomRand.Range(3, 8);
            int sideB = roomRand.Range(3, 8);
            int x = roomRand.Range(minUsableFloorplan, maxUsableFloorplan - sideA);
            int y = roomRand.Range(minUsableFloorplan, maxUsableFloorplan - sideB);

            int currentDirection = 0;
            int currentSide = sideA;
            for (int count = 0; count < 4; count++)
            {
                for (int i = 0; i < currentSide; i++)
                {
                    x += loopDirections[currentDirection].x;
                    y += loopDirections[currentDirection].y;
                    floorPlan[floor, mapClamp(x), mapClamp(y)] = true;
                }
                currentDirection++;
                currentSide = (currentSide == sideA) ? sideB : sideA;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns a random cell on any floor whose walkway code is negative: a walkway, a stair bottom
    /// or a reserved cell. It reads the grids and slot of the last room generated, uses
    /// UnityEngine.Random, and loops until it finds a cell.
    /// </summary>
    public Vector3 GetStartPos()
    {
        while (true)
        {
            int x = Random.Range(0, floorPlanSize);
            int y = Random.Range(0, floorPlanSize);
            int f = Random.Range(0, numberOfFloors);
            if (walkways[f, x, y] < 0) return WorldPositionFromMapCoord(f, x, y);
        }
    }

    /// <summary>
    /// Clamps floor, x and y alike to 0 through floorPlanSize - 1, so a negative floor reads floor
    /// 0.
    /// </summary>
    Vector3 WorldPositionFromMapCoord(MapCoord m)
    {
        return worldMapPositions[roomBeingGeneratedNum, bigMapClamp(m.floor), bigMapClamp(m.x), bigMapClamp(m.y)];
    }

    Vector3 WorldPositionFromMapCoord(int floor, int x, int y)
    {
        return worldMapPositions[roomBeingGeneratedNum, bigMapClamp(floor), bigMapClamp(x), bigMapClamp(y)];
    }

    /// <summary>
    /// Each cell's centre is the room's terrainPosition plus half a cell plus the cell index times
    /// the cell size, with floor plan y along world z. Height replaces the terrain's y with floor ×
    /// floorHeight + distanceFromGround. Example: 5 samples per cell and spacing 1 give a 2.5
    /// offset and 5-unit cells, so cell x 10 sits 52.5 units along x. Called from Initialize while
    /// numberOfFloors is still the inspector value, so every grid floor is filled.
    /// </summary>
    void CalculateWorldPositions()
    {
        float rasterOffset = mapToRoomRatioHalf * worldSpacing;
        float floorplanRasterOffset = mapToRoomRatio * worldSpacing;
        for (int roomNum = 0; roomNum < Pooler.rooms.Count; roomNum++)
        {
            for (int floor = 0; floor < numberOfFloors; floor++)
            {
                for (int x = 0; x < floorPlanSize; x++)
                {
                    for (int y = 0; y < floorPlanSize; y++)
                    {
                        Vector3 pos = Pooler.rooms[roomNum].terrainPosition;
                        pos.y = floor * floorHeight + distanceFromGround;
                        pos.x += rasterOffset;
                        pos.z += rasterOffset;
                        pos.x += floorplanRasterOffset * x;
                        pos.z += floorplanRasterOffset * y;
                        worldMapPositions[roomNum, floor, x, y] = pos;
                        worldMapMeshPositions[roomNum, floor, x, y] = pos - Pooler.rooms[roomNum].transform.position;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets ten ground-floor cells, each 2 to 4 cells inside either the low or the high edge of the
    /// usable range on each axis.
    /// </summary>
    void AddRandoms()
    {
        for (int i = 0; i < 10; i++)
        {
            int x = roomRand.nextBool ? (minUsableFloorplan + roomRand.Range(2, 5)) : (maxUsableFloorplan - roomRand.Range(2, 5));
            int y = roomRand.nextBool ? (minUsableFloorplan + roomRand.Range(2, 5)) : (maxUsableFloorplan - roomRand.Range(2, 5));
            floorPlan[0, x, y] = true;
        }
    }

    /// <summary>
    /// First, on floors above the ground, it finds 2 × 2 blocks whose only room cells are a
    /// diagonal pair and fills one of the other two cells at random, so the pair shares an edge.
    /// Then, on every floor, it removes room cells with no side neighbour on their floor unless a
    /// room cell lies directly above or below. Both scans read one cell outside the usable range.
    /// </summary>
    void RepairFloorplan()
    {
        for (int floor = 1; floor < numberOfFloors; floor++)
        {
            for (int cx = minUsableFloorplan; cx < maxUsableFloorplan; cx++)
            {
                for (int cy = minUsableFloorplan; cy < maxUsableFloorplan; cy++)
                {
                    if (!floorPlan[floor, cx - 1, cy] && floorPlan[floor, cx, cy] && floorPlan[floor, cx - 1, cy - 1] && !floorPlan[floor, cx, cy - 1])
                    {
                        if (roomRand.nextBool)
                        {
                            floorPlan[floor, cx - 1, cy] = true;
                        }
                        else
                        {
                            floorPlan[floor, cx, cy - 1] = true;
                        }

                    }
                    else if (floorPlan[floor, cx - 1, cy] && !floorPlan[floor, cx, cy] && !floorPlan[floor, cx - 1, cy - 1] && floorPlan[floor, cx, cy - 1])
                    {
                        if (roomRand.nextBool)
                        {
                            floorPlan[floor, cx, cy] = true;
                        }
                        else
                        {
                            floorPlan[floor, cx - 1, cy - 1] = true;
                        }
                    }
                }
            }
        }

        for (int floor = 0; floor < numberOfFloors; floor++)
        {
            for (int cx = minUsableFloorplan; cx < maxUsableFloorplan; cx++)
            {
                for (int cy = minUsableFloorplan; cy < maxUsableFloorplan; cy++)
                {
                    if (floorPlan[floor, cx, cy] && !floorPlan[floor, cx - 1, cy] && !floorPlan[floor, cx + 1, cy] && !floorPlan[floor, cx, cy - 1] && !floorPlan[floor, cx, cy + 1])
                    {
                        if (floor == 0 || !floorPlan[floor - 1, cx, cy])
                        {
                            if (floor == numberOfFloors - 1 || !floorPlan[floor + 1, cx, cy])
                            {
                                floorPlan[floor, cx, cy] = false;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears a 3-6 by 3-6 block on floors from floorStart toward floorEnd, up or down, not including
    /// floorEnd. When floorStart == floorEnd, nothing is cleared.
    /// </summary>
    void SquareDelete()
    {
        int xSize = roomRand.Range(3, 7);
        int ySize = roomRand.Range(3, 7);
        // Starting below maxUsableFloorplan - size keeps the whole block inside the usable range.
        int x = roomRand.Range(minUsableFloorplan, maxUsableFloorplan - xSize);
        int y = roomRand.Range(minUsableFloorplan, maxUsableFloorplan - ySize);

        int floorStart = roomRand.Range(0, numberOfFloors);
        int floorEnd = roomRand.Range(0, numberOfFloors);

        for (int floor = floorStart; floor != floorEnd; floor += (floorStart < floorEnd) ? 1 : -1)
        {
            for (int cx = x; cx < x + xSize; cx++)
            {
                for (int cy = y; cy < y + ySize; cy++)
                {
                    floorPlan[floor, cx, cy] = false;
                }
            }
        }
    }

    /// <summary>
    /// Cuts an L-shaped gap through every floor. One strip, xSize wide, runs in y from the low edge
    /// of the usable range to the far side of a random block; the other, ySize tall, runs in x from
    /// that block to the high edge.
    /// </summary>
    void Separate()
    {
        int xSize = roomRand.Range(3, 7);
        int ySize = roomRand.Range(3, 7);
        int x = roomRand.Range(minUsableFloorplan, maxUsableFloorplan - xSize);
        int y = roomRand.Range(minUsableFloorplan, maxUsableFloorplan - ySize);

        for (int floor = 0; floor < numberOfFloors; floor++)
        {
            for (int cx = x; cx < x + xSize; cx++)
            {
                for (int cy = minUsableFloorplan; cy < y + ySize; cy++)
                {
                    floorPlan[floor, cx, cy] = false;
                }
            }
        }

        for (int floor = 0; floor < numberOfFloors; floor++)
        {
            for (int cx = x; cx < maxUsableFloorplan; cx++)
            {
                for (int cy = y; cy < y + ySize; cy++)
                {
                    floorPlan[floor, cx, cy] = false;
                }
            }
        }
    }

    /// <summary>
    /// One to nine times, copies a random 2-5 by 2-5 block from a random floor onto each other
    /// floor that passes a placeChance roll. The copy is an OR, so it only adds cells, stacking
    /// rooms between floors.
    /// </summary>
    void FloorCopy()
    {
        int count = roomRand.Range(1, 10);
        for (int i = 0; i < count; i++)
        {
            int copyFloor = roomRand.Range(0, numberOfFloors);
            float placeChance = roomRand.Range(0.2f, 1f);

            int xSize = roomRand.Range(2, 6);
            int ySize = roomRand.Range(2, 6);
            int x = roomRand.Range(minUsableFloorplan, maxUsableFloorplan - xSize);
            int y = roomRand.Range(minUsableFloorplan, maxUsableFloorplan - ySize);

            for (int floor = 0; floor < numberOfFloors; floor++)
            {
                if (roomRand.nextValue < placeChance && floor != copyFloor)
                {
                    for (int xtemp = 0; xtemp < xSize; xtemp++)
                    {
                        for (int ytemp = 0; ytemp < ySize; ytemp++)
                        {
                            floorPlan[floor, x + xtemp, y + ytemp] = floorPlan[copyFloor, x + xtemp, y + ytemp] || floorPlan[floor, x + xtemp, y + ytemp];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Inclusive at both ends, so it can return maxUsableFloorplan, which the Range draws in
    /// SetMapCoordRandom exclude.
    /// </summary>
    int mapClamp(int num)
    {
        return Mathf.Clamp(num, minUsableFloorplan, maxUsableFloorplan);
    }

    int bigMapClamp(int num)
    {
        return Mathf.Clamp(num, 0, floorPlanSize - 1);
    }

    int RandomDirection()
    {
        return roomRand.nextBool ? -1 : 1;
    }

    /// <summary>
    /// A unit step along x or y with even odds for axis and sign. floor stays 0, so Add leaves the
    /// floor unchanged.
    /// </summary>
    MapCoord RandomCoordDirection()
    {
        MapCoord m;
        m.x = 0;
        m.y = 0;
        m.floor = 0;
        if (roomRand.nextValue < 0.5)
        {
            m.x = RandomDirection();
        }
        else
        {
            m.y = RandomDirection();
        }
        return m;
    }

    /// <summary>
    /// Always turns 90 degrees to the other axis with a random sign; it never reverses.
    /// </summary>
    MapCoord RandomTurn(MapCoord m)
    {
        if (m.x == 0)
        {
            m.x = RandomDirection();
            m.y = 0;
        }
        else
        {
            m.y = RandomDirection();
            m.x = 0;
        }
        return m;
    }

    /// <summary>
    /// Moves the cursor within the usable range; the cursor's floor is left as GenerateFloorplans
    /// set it.
    /// </summary>
    void SetMapCoordRandom()
    {
        mapCoord.x = roomRand.Range(minUsableFloorplan, maxUsableFloorplan);
        mapCoord.y = roomRand.Range(minUsableFloorplan, maxUsableFloorplan);
    }
    #endregion

    /// <summary>
    /// Maps a step to its index in directionRotations: +y gives 2, -y 0, +x 3, -x 1, and anything
    /// else 4. Stair codes are built from it, so a +x step gives a top of 4 and a bottom of -5.
    /// </summary>
    int DirectionToRotationIndex(MapCoord m)
    {
        if (m.x == 0 && m.y == 1)
        {
            return 2;
        }
        if (m.x == 0 && m.y == -1)
        {
            return 0;
        }
        if (m.x == 1 && m.y == 0)
        {
            return 3;
        }
        if (m.x == -1 && m.y == 0)
        {
            return 1;
        }
        return 4;
    }

    /// <summary>
    /// Inverse of DirectionToRotationIndex for 0 to 3; any other index gives a zero step.
    /// </summary>
    MapCoord RotationIndexToDirection(int i)
    {
        MapCoord m;
        m.x = 0;
        m.y = 0;
        m.floor = 0;
        if (i == 2)
        {
            m.x = 0;
            m.y = 1;
        }
        if (i == 0)
        {
            m.x = 0;
            m.y = -1;
        }
        if (i == 3)
        {
            m.x = 1;
            m.y = 0;
        }
        if (i == 1)
        {
            m.x = -1;
            m.y = 0;
        }
        return m;
    }

    /// <summary>
    /// True for cells from 2 to floorPlanSize - 2 on both axes and, when checkFloor is set, on a
    /// floor from 0 to the room's top floor.
    /// </summary>
    bool CheckInRange(MapCoord m, bool checkFloor)
    {
        if (checkFloor)
        {
            return m.floor < numberOfFloors && m.floor > -1 && m.x < floorPlanSize - 1 && m.x > 1 && m.y < floorPlanSize - 1 && m.y > 1;
        }
        return m.x < floorPlanSize - 1 && m.x > 1 && m.y < floorPlanSize - 1 && m.y > 1;
    }

    /// <summary>
    /// Strictly inside the usable range, with both ends excluded.
    /// </summary>
    bool CheckInUseableRange(MapCoord m)
    {
        return m.x < maxUsableFloorplan && m.x > minUsableFloorplan && m.y < maxUsableFloorplan && m.y > minUsableFloorplan;
    }

    /// <summary>
    /// Strictly inside the walkway range, with both ends excluded.
    /// </summary>
    bool CheckWalkwayInRange(MapCoord m)
    {
        return m.x < maxUsableWalkwayFloorplan && m.x > minUsableWalkwayFloorplan && m.y < maxUsableWalkwayFloorplan && m.y > minUsableWalkwayFloorplan;
    }

    /// <summary>
    /// The low edge gets 1.2 margins and the high edge 0.8, so the range sits off-centre toward
    /// high indices. Example with 100 cells: roomMargin 0.35 gives a margin of 35 and the range 42
    /// to 72, while walkwayMargin 0.28 gives 28 and the wider range 34 to 77.
    /// </summary>
    void CalculateMargins()
    {
        int margin = (int)(floorPlanSize * roomMargin);
        minUsableFloorplan = Mathf.CeilToInt(margin * 1.2f);
        maxUsableFloorplan = Mathf.FloorToInt(floorPlanSize - (margin * 0.8f));

        int walkmargin = (int)(floorPlanSize * walkwayMargin);
        minUsableWalkwayFloorplan = Mathf.CeilToInt(walkmargin * 1.2f);
        maxUsableWalkwayFloorplan = Mathf.FloorToInt(floorPlanSize - (walkmargin * 0.8f));
    }

    /// <summary>
    /// Classifies a cell by which neighbours connect, using the same code sets as GenerateWalls: 0
    /// and 1 are straights along y and x, 2 to 5 corners, 6 to 9 tees, and 10 a cross, a dead end
    /// or an isolated cell.
    /// </summary>
    int WalkwayMesh(int floor, int x, int y)
    {
        bool up = Walkway(floor, x, y + 1) == -1 || Walkway(floor, x, y + 1) == 3 || Walkway(floor, x, y + 1) == -2;
        bool down = Walkway(floor, x, y - 1) == -1 || Walkway(floor, x, y - 1) == 1 || Walkway(floor, x, y - 1) == -4;
        bool left = Walkway(floor, x - 1, y) == -1 || Walkway(floor, x - 1, y) == 2 || Walkway(floor, x - 1, y) == -5;
        bool right = Walkway(floor, x + 1, y) == -1 || Walkway(floor, x + 1, y) == 4 || Walkway(floor, x + 1, y) == -3;

        if (!left && !right && up && down)
        {
            return 0;
        }
        if (left && right && !up && !down)
        {
            return 1;
        }
        if (!left && right && up && !down)
        {
            return 2;
        }
        if (left && !right && up && !down)
        {
            return 3;
        }
        if (left && !right && !up && down)
        {
            return 4;
        }
        if (!left && right && !up && down)
        {
            return 5;
        }
        if (left && right && up && !down)
        {
            return 6;
        }
        if (left && !right && up && down)
        {
            return 7;
        }
        if (left && right && !up && down)
        {
            return 8;
        }
        if (!left && right && up && down)
        {
            return 9;
        }
        return 10;
    }

    /// <summary>
    /// Chooses the walkway piece family from the connected neighbours (cross, tee, straight or
    /// corner), a random variant within that family, and a rotation from directionRotations.
    /// </summary>
    void SetWalkwayTransform(int floor, int x, int y)
    {
        bool up = Walkway(floor, x, y + 1) == -1 || Walkway(floor, x, y + 1) == 3 || Walkway(floor, x, y + 1) == -2;
        bool down = Walkway(floor, x, y - 1) == -1 || Walkway(floor, x, y - 1) == 1 || Walkway(floor, x, y - 1) == -4;
        bool left = Walkway(floor, x - 1, y) == -1 || Walkway(floor, x - 1, y) == 2 || Walkway(floor, x - 1, y) == -5;
        bool right = Walkway(floor, x + 1, y) == -1 || Walkway(floor, x + 1, y) == 4 || Walkway(floor, x + 1, y) == -3;

        if (left && right && up && down)
        {
            combineTransform.rotation = directionRotations[0];
            combineInstance.mesh = crossWalkwayMesh[roomRand.Range(0, crossWalkwayMesh.Length)];
            return;
        }

        if (left && right && up && !down)
        {
            combineTransform.rotation = directionRotations[2];
            combineInstance.mesh = teeWalkwayMesh[roomRand.Range(0, teeWalkwayMesh.Length)];
            return;
        }

        if (left && !right && up && down)
        {
            combineTransform.rotation = directionRotations[1];
            combineInstance.mesh = teeWalkwayMesh[roomRand.Range(0, teeWalkwayMesh.Length)];
            return;
        }

        if (left && right && !up && down)
        {
            combineTransform.rotation = directionRotations[0];
            combineInstance.mesh = teeWalkwayMesh[roomRand.Range(0, teeWalkwayMesh.Length)];
            return;
        }

        if (!left && right && up && down)
        {
            combineTransform.rotation = directionRotations[3];
            combineInstance.mesh = teeWalkwayMesh[roomRand.Range(0, teeWalkwayMesh.Length)];
            return;
        }

        if (!left && !right && up && down)
        {
            combineTransform.rotation = directionRotations[3];
            combineInstance.mesh = straightWalkwayMesh[roomRand.Range(0, straightWalkwayMesh.Length)];
            return;
        }
        if (left && right && !up && !down)
        {
            combineTransform.rotation = directionRotations[0];
            combineInstance.mesh = straightWalkwayMesh[roomRand.Range(0, straightWalkwayMesh.Length)];
            return;
        }

        if (!left && right && up && !down)
        {
            combineTransform.rotation = directionRotations[2];
            combineInstance.mesh = cornerWalkwayMesh[roomRand.Range(0, cornerWalkwayMesh.Length)];
            return;
        }

        if (left && !right && up && !down)
        {
            combineTransform.rotation = directionRotations[1];
            combineInstance.mesh = cornerWalkwayMesh[roomRand.Range(0, cornerWalkwayMesh.Length)];
            return;
        }

        if (left && !right && !up && down)
        {
            combineTransform.rotation = directionRotations[0];
            combineInstance.mesh = cornerWalkwayMesh[roomRand.Range(0, cornerWalkwayMesh.Length)];
            return;
        }

        if (!left && right && !up && down)
        {
            combineTransform.rotation = directionRotations[3];
            combineInstance.mesh = cornerWalkwayMesh[roomRand.Range(0, cornerWalkwayMesh.Length)];
            return;
        }
    }

    /// <summary>
    /// Heightmap index of a cell's centre: with 5 samples per cell, cell 10 maps to ceil(50 + 2.5)
    /// = 53.
    /// </summary>
    int FloorplanToTerrain(int i)
    {
        return Mathf.CeilToInt(i * mapToRoomRatio + mapToRoomRatioHalf);
    }

    /// <summary>
    /// Runs each television's own Check for the given room slot.
    /// </summary>
    public void HideMovingTelevisions(int roomNumber)
    {
        for (int i = 0; i < televisions[roomNumber].Count; i++)
        {
            televisions[roomNumber][i].Check();
        }
    }

    /// <summary>
    /// Inverts the floor height formula and truncates toward zero. With floorHeight 5 and
    /// distanceFromGround 1, y 12 is on floor 2; y 0 gives -0.2, which also truncates to floor 0.
    /// </summary>
    public int PositionToFloor(float yPos)
    {
        return (int)((yPos - distanceFromGround) / floorHeight);
    }

    /// <summary>
    /// Cell index plus floor. It is a struct, so assigning or passing it copies, and Add changes
    /// only the local copy.
    /// </summary>
    struct MapCoord
    {
        public int x;
        public int y;
        public int floor;

        public MapCoord(int x, int y)
        {
            this.x = x;
            this.y = y;
            floor = 0;
        }

        public MapCoord(int x, int y, int floor)
        {
            this.x = x;
            this.y = y;
            this.floor = floor;
        }

        public void Add(MapCoord m)
        {
            x += m.x;
            y += m.y;
            floor += m.floor;
        }
    }

    /// <summary>
    /// Per-cell side state: Up holds the -y side, Down +y, Right -x and Left +x. door and wall take
    /// 0 to 3 in the order Up, Right, Down, Left and set that side to 1 or -1; other values are
    /// ignored.
    /// </summary>
    struct doorPosition
    {
        private int _up;
        public int Up
        {
            set { _up = value; }
            get { return _up; }
        }
        private int _right;
        public int Right
        {
            set { _right = value; }
            get { return _right; }
        }
        private int _down;
        public int Down
        {
            set { _down = value; }
            get { return _down; }
        }
        private int _left;
        public int Left
        {
            set { _left = value; }
            get { return _left; }
        }
        public int door
        {
            set
            {
                if (value == 0) Up = 1;
                if (value == 1) Right = 1;
                if (value == 2) Down = 1;
                if (value == 3) Left = 1;
            }
        }
        public int wall
        {
            set
            {
                if (value == 0) Up = -1;
                if (value == 1) Right = -1;
                if (value == 2) Down = -1;
                if (value == 3) Left = -1;

            }
        }
        public bool canBePortal;
        public bool hasDoor;

    }
}
