/*
 * Renders procedural images with a single camera: a room's floor and roof tiles, and the icon of
 * each portal in use. Two FastRandom streams are seeded from either a portal's two icon seeds or a
 * room's art and floor-tile seeds. NextFloat and IconRandomRange switch to the other stream on
 * every draw, so the same seeds and the same call order give the same material values.
 * GenerateAllIcons first calls InitializeFloorTiles, which stores the room and shows only the
 * floor renderer, then renders each floor. It then calls GenerateIcon for each in-use portal,
 * which shows the icon renderer and reseeds for that portal.
 */
using SharpNeatLib.Maths;
using UnityEngine;

public class IconGenerator : MonoBehaviour
{
    public static IconGenerator instance;
    static Camera iconCamera;

    static FastRandom iconRandom1 = new FastRandom();
    static FastRandom iconRandom2 = new FastRandom();
    /// <summary>
    /// Slot 0 and slot 1 hold the two streams; currentRandom chooses between them.
    /// </summary>
    static FastRandom[] iconRandoms = new FastRandom[2];
    static int currentRandom;
    static Material iconMaterial;
    public Material iconSharedMaterial;

    public MeshRenderer floorTileRenderer;
    static MeshRenderer sFloorTileRenderer;

    public MeshRenderer iconRenderer;
    static MeshRenderer sIconRenderer;

    static Material tileMaterial;
    static Room room;

    private void Awake()
    {
        instance = this;
        // This is a reference to the shared material, so GenerateIcon edits the shared asset
        // directly. The floor tile material, by contrast, is a copy.
        iconMaterial = iconSharedMaterial;
        iconCamera = GetComponent<Camera>();
        iconRandoms[0] = iconRandom1;
        iconRandoms[1] = iconRandom2;
    }

    void Start()
    {
        enabled = false;
        sIconRenderer = iconRenderer;
        sFloorTileRenderer = floorTileRenderer;
        // Copied so that per-tile SetFloat calls change only this instance, not
        // floorTileRenderer's shared material.
        tileMaterial = new Material(floorTileRenderer.sharedMaterial);
        sFloorTileRenderer.material = tileMaterial;
    }

    public static void GenerateAllIcons(Room r)
    {
        InitializeFloorTiles(r);

        for (int i = 0; i < r.numberOfFloors; i++)
        {
            GenerateFloorTiles(i);
        }

        // Checks exactly 8 portal slots, so portalPool must have at least 8 entries.
        for (int i = 0; i < 8; i++)
        {
            if (r.portalPool[i].inUse)
            {
                GenerateIcon(r.portalPool[i]);
            }
        }
    }

    private static void SetIconRenderer( bool b)
    {
        sIconRenderer.enabled = b;        
    }
    private static void SetFloorRenderer(bool b)
    {
        sFloorTileRenderer.enabled = b;
    }

    public static void GenerateIcon(Portal portal)
    {
        SetFloorRenderer(false);
        SetIconRenderer(true);

        // The switch happens before each draw, so resetting to 0 makes the first draw come from
        // iconRandoms[1], the stream seeded with iconSeed2.
        currentRandom = 0;

        iconRandoms[0].Reinitialise(portal.iconSeed1);
        iconRandoms[1].Reinitialise(portal.iconSeed2);

        // NextDirection returns -1 or 1, so each scale is either -0.075 or 0.075.
        iconMaterial.SetFloat("_Scale", 0.075f * NextDirection());
        iconMaterial.SetFloat("_Scale2", 0.075f * NextDirection());

        iconMaterial.SetFloat("_OffsetX", NextFloat());
        iconMaterial.SetFloat("_OffsetY", NextFloat());
        // NextFloat is in [0, 1), giving a rotation from 0 up to 2π radians.
        iconMaterial.SetFloat("_Rotate1", NextFloat() * 360f * Mathf.Deg2Rad);

        iconMaterial.SetFloat("_Rotate2", NextFloat() * 360f * Mathf.Deg2Rad);
        iconMaterial.SetFloat("_OffsetX2", NextFloat());
        iconMaterial.SetFloat("_OffsetY2", NextFloat());

        iconCamera.targetTexture = portal.portalIconTexture;
        iconCamera.Render();
    }

    public static void InitializeFloorTiles(Room r)
    {
        // currentRandom is not reset here. However, each GenerateIcon and GenerateFloorTiles call
        // makes eight draws, an even count, so it is back to 0 after each of them.
        iconRandoms[0].Reinitialise(r.artSeed);
        iconRandoms[1].Reinitialise(r.floorTileSeed);
        room = r;
        SetFloorRenderer(true);
        SetIconRenderer(false);
    }

    public static void GenerateFloorTiles(int floorTileNum)
    {
        tileMaterial.SetFloat("_OffsetX", NextFloat());
        tileMaterial.SetFloat("_OffsetY", NextFloat());
        // Floor tiles draw a scale in [0.025, 0.05), and the roof tile below draws one in [0.02,
        // 0.03).
        tileMaterial.SetFloat("_Scale", IconRandomRange(0.025f, 0.05f));
        tileMaterial.SetFloat("_Rotate", NextFloat() * 360f * Mathf.Deg2Rad);

        iconCamera.targetTexture = room.floorTiles[floorTileNum];
        iconCamera.Render();

        tileMaterial.SetFloat("_OffsetX", NextFloat());
        tileMaterial.SetFloat("_OffsetY", NextFloat());
        tileMaterial.SetFloat("_Scale", IconRandomRange(0.02f, 0.03f));
        tileMaterial.SetFloat("_Rotate", NextFloat() * 360f * Mathf.Deg2Rad);

        iconCamera.targetTexture = room.roofTiles[floorTileNum];
        iconCamera.Render();
    }

    /// <summary>
    /// For example, min 0.025, max 0.05 and a draw of 0.4 give 0.025 + 0.025 * 0.4 = 0.035.
    /// </summary>
    static float IconRandomRange(float min, float max)
    {
        currentRandom = 1 - currentRandom;
        return min + (max - min) * (float)iconRandoms[currentRandom].NextDouble();
    }

    static float NextFloat()
    {
        currentRandom = 1 - currentRandom;
        return (float)iconRandoms[currentRandom].NextDouble();
    }

    static float NextDirection()
    {
        return NextFloat() < 0.5f ? -1 : 1;
    }
}
