/*
 * Pre-creates and recycles game objects and render textures through FIFO queues. These cover scene
 * things (one queue for each plain prefab type and each text prefab type), television scenes,
 * audio sources, art brushes, portal cameras and floor render textures. FillPools must run once
 * before any Get call, because it allocates the scene-thing queue arrays and reads
 * TelevisionGenerator.instance and Player.instance. The text-thing and television-scene counts
 * come from the generator's channel grid. Get methods dequeue; scene things and audio sources
 * create a fresh instance when their queue is empty, while the other Get methods call Dequeue
 * directly, which throws on an empty queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pooler : MonoBehaviour
{
    /// <summary>
    /// Filled in FillPools; GetArtBrush and ReturnArtBrush cycle it.
    /// </summary>
    private static Queue<ArtBrush> artBrushes = new Queue<ArtBrush>();
    /// <summary>
    /// Set in Awake to 9999 on every axis, where pooled objects are created.
    /// </summary>
    public static Vector3 poolPosition;                                     //  Place for inactive objects.
    public GameObject artBrushPrefab;                                       //  Art brush prefab.
    public int artBrushPoolSize;                                            //  Art brush pool size.


    public static List<Room> rooms = new List<Room>();

    /// <summary>
    /// Static scratch references reused during instantiation, including in the static Get
    /// fallbacks.
    /// </summary>
    private static GameObject currentPrefab;                                //  Current prefab being instaniated.
    private static Transform currentTransform;                              //  Current transform used in instantiation.
    private static PortalCamera currentPortalCamera;                               //  Current camera being instantiated.
    private static Portal currentPortal;
    //
    //  SCENE THINGS
    //
    public GameObject[] sceneThingPrefabs;                                  //  Prefabs for the scene things.
    public GameObject[] sceneThingTextPrefabs;
    /// <summary>
    /// Number of plain scene-thing prefab types, which is also the valid range of thingType for
    /// GetSceneThing.
    /// </summary>
    public static int sceneThingNumTypes;
    public static int sceneThingTextNumTypes;
    /// <summary>
    /// One queue per prefab index; SceneThing.poolIndex records which queue an instance returns to.
    /// </summary>
    private static Queue<SceneThing>[] sceneThingPools;                     //  Pools for the scene things.
    private static Queue<SceneThing>[] sceneThingTextPools;
    /// <summary>
    /// Count per plain type. The text pools are sized from the television grid instead.
    /// </summary>
    public int sceneThingPoolSize;                                          //  Size of pools.
    private static SceneThing currentSceneThing;
    //
    //  CAMERA
    //
    public GameObject cameraPrefab;                                         //  Camera             
    public int cameraPoolInitialSize;                                               //  Size of camera pool.

    //
    //  Audio
    //
    public int audioSourcePoolSize;
    public GameObject audioSourcePrefab;
    /// <summary>
    /// Static copy of the prefab, so the static GetAudioSource can instantiate more instances.
    /// </summary>
    private static GameObject sAudioSourcePrefab;
    private static Queue<TelevisionAudio> audioSources = new Queue<TelevisionAudio>();
    
    //
    //
    //  TELEVISION SCENES
    //
    private int televisionScenesPoolSize;                                   //  The amount of television scenes.
    public GameObject televisionScenePrefab;                                //  The prefab for the television scenes.
    private static Queue<TelevisionScene> televisionScenes = new Queue<TelevisionScene>();       //  The queue of television scenes.

    public static Pooler instance;


                                                       
    

    private void Awake()
    {
        instance = this;
        sAudioSourcePrefab = audioSourcePrefab;
        // Places pooled objects far from the playable area.
        poolPosition = Vector3.one * 9999;

    }

    private void Start()
    {
        // Disables the component after startup; the static pool methods keep working while it is
        // disabled.
        enabled = false;
    }

    public void FillPools()
    {
        int numTexsPerRow = TelevisionGenerator.instance.channelsPerTextureSide;
        int numTexsPerChannel = numTexsPerRow * numTexsPerRow;
        int numInsideAndOutTexs = numTexsPerChannel * 2;
        // For example, 3 channels per side gives 9 textures per channel and 18 inside and outside;
        // with maxScenes 4, that makes 72 television scenes.
        televisionScenesPoolSize = numInsideAndOutTexs * TelevisionGenerator.instance.maxScenes;

        //
        //
        //  Setup sceneThings
        sceneThingNumTypes = sceneThingPrefabs.Length;
        sceneThingPools = new Queue<SceneThing>[sceneThingPrefabs.Length];
        for (int i = 0; i < sceneThingPools.Length; i++)
        {
            //  create the queue.
            sceneThingPools[i] = new Queue<SceneThing>();

            //  fill it with thingTypes
            for (int j = 0; j < sceneThingPoolSize; j++)
            {
                currentPrefab = Instantiate(sceneThingPrefabs[i], poolPosition, Quaternion.identity) as GameObject;
                currentSceneThing = currentPrefab.GetComponent<SceneThing>();
                // Stored so ReturnSceneThing can find the queue this instance came from.
                currentSceneThing.poolIndex = i;
                
                sceneThingPools[i].Enqueue(currentSceneThing);
            }
        }

        sceneThingTextNumTypes = sceneThingTextPrefabs.Length;
        sceneThingTextPools = new Queue<SceneThing>[sceneThingTextPrefabs.Length];
        for (int i = 0; i < sceneThingTextPools.Length; i++)
        {
            //  create the queue.
            sceneThingTextPools[i] = new Queue<SceneThing>();

            //  fill it with thingTypes
            for (int j = 0; j < numInsideAndOutTexs; j++)
            {
                // Each text type gets one instance per inside or outside texture.
                currentPrefab = Instantiate(sceneThingTextPrefabs[i], poolPosition, Quaternion.identity) as GameObject;
                currentSceneThing = currentPrefab.GetComponent<SceneThing>();
                currentSceneThing.poolIndex = i;

                sceneThingTextPools[i].Enqueue(currentSceneThing);
            }
        }

        //
        //
        //  setup televisionscenes.
        for (int i = 0; i < televisionScenesPoolSize; i++)
        {
            //Instantiating Object
            televisionScenes.Enqueue(Instantiate(televisionScenePrefab).GetComponent<TelevisionScene>());
        }

        //
        //
        //  setup Audio.
        for (int i = 0; i < audioSourcePoolSize; i++)
        {
            // Audio sources and television scenes use the prefab's own position, not poolPosition.
            audioSources.Enqueue(Instantiate(audioSourcePrefab).GetComponent<TelevisionAudio>());
        }


        //
        //
        //  SETUP ARTBRUSHES
        for (int i = 0; i < artBrushPoolSize; i++)
        {
            currentPrefab = Instantiate(artBrushPrefab, poolPosition, Quaternion.identity) as GameObject;
            artBrushes.Enqueue(currentPrefab.GetComponent<ArtBrush>());
        }

        //
        //
        //  SetupPortalCamera
        for (int i = 0; i < cameraPoolInitialSize; i++)
        {
            currentPrefab = Instantiate(cameraPrefab, poolPosition, Quaternion.identity) as GameObject;
            currentPortalCamera = currentPrefab.GetComponent<PortalCamera>();
            // Init runs before portalCamera is read on the next lines.
            currentPortalCamera.Init();
            // Matches the player camera's field of view at fill time.
            currentPortalCamera.portalCamera.fieldOfView = Player.instance.playerCamera.fieldOfView;
            // Depths go -1, -2, -3 and so on. Lower depth renders earlier, so cameras created
            // later render before earlier ones.
            currentPortalCamera.portalCamera.depth = -(i + 1);
            PortalCamera.allCameras.Add(currentPortalCamera.portalCamera);
            Portal.portalCameraPool.Enqueue(currentPortalCamera);
        }

        // Eighteen 128×128 ARGB32 textures without a depth buffer, set to bilinear filtering and
        // repeat wrapping.
        for(int i = 0; i < 18; i++)
        {
            RenderTexture floorTexture = new RenderTexture(128, 128, 0, RenderTextureFormat.ARGB32);
            floorTexture.filterMode = FilterMode.Bilinear;
            floorTexture.wrapMode = TextureWrapMode.Repeat;
            floorTVRenderTextures.Enqueue(floorTexture);
        }
    }

    //  ART BRUSH *********************************************************************
    public static ArtBrush GetArtBrush()
    {
        // Throws if every brush is already taken; the pool does not grow.
        return artBrushes.Dequeue();
            
    }
    public static void ReturnArtBrush(ArtBrush a)
    {
        // Returned brushes are hidden but keep their position.
        a.meshRenderer.enabled = false;
        artBrushes.Enqueue(a);
    }

    //Start rendertexture pool
    private static Queue<RenderTexture> floorTVRenderTextures = new Queue<RenderTexture>();
    public static RenderTexture GetFloorRenderTexture()
    {
        return floorTVRenderTextures.Dequeue();
    }
    public static void ReturnFloorRenderTexture(RenderTexture r)
    {
        floorTVRenderTextures.Enqueue(r);
    }
    public static TelevisionAudio GetAudioSource()
    {
        // When the pool is empty, a new instance is created and handed out; returning it later
        // grows the pool.
        if (audioSources.Count > 0)
            return audioSources.Dequeue();

        return Instantiate(sAudioSourcePrefab).GetComponent<TelevisionAudio>();
    }
    public static void ReturnAudioSource(TelevisionAudio a)
    {
        audioSources.Enqueue(a);
    }
    public static TelevisionScene GetTelevisionScene()
    {
        // Throws when empty, because the count is fixed in FillPools.
        return televisionScenes.Dequeue();
    }
    public static void ReturnTelevisionScene(TelevisionScene t)
    {
        televisionScenes.Enqueue(t);
    }
    public static SceneThing GetSceneThingText(int thingType)
    {
        // Falls back to a new instance tagged with the same poolIndex, so that returning it grows
        // that type's text pool.
        if (sceneThingTextPools[thingType].Count > 0)
        {
            return sceneThingTextPools[thingType].Dequeue();
        }
        currentPrefab = Instantiate(instance.sceneThingTextPrefabs[thingType], poolPosition, Quaternion.identity) as GameObject;
        currentSceneThing = currentPrefab.GetComponent<SceneThing>();
        currentSceneThing.poolIndex = thingType;
        return currentSceneThing;
    }
    public static void ReturnSceneThingText(SceneThing stt)
    {
        // Uses the instance's poolIndex to choose the queue, so a thing must come back to the same
        // family (plain or text) it was taken from.
        sceneThingTextPools[stt.poolIndex].Enqueue(stt);
    }
    public static SceneThing GetSceneThing(int thingType)
    {
        // Same fallback as the text pool, applied to the plain scene-thing prefabs.
        if (sceneThingPools[thingType].Count > 0)
        {
            return sceneThingPools[thingType].Dequeue();
        }
        currentPrefab = Instantiate(instance.sceneThingPrefabs[thingType], poolPosition, Quaternion.identity) as GameObject;
        currentSceneThing = currentPrefab.GetComponent<SceneThing>();
        currentSceneThing.poolIndex = thingType;
        return currentSceneThing;
    }
    public static void ReturnSceneThing(SceneThing st)
    {
        sceneThingPools[st.poolIndex].Enqueue(st);
    }
}
