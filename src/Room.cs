/*
 * Builds and runs one procedurally generated room: its meshes, materials, render textures,
 * terrain, portal pool and text triggers are created once in InitializeRoom, and rooms are
 * recycled through the shared freeRooms queue. Perlin noise sampled around the room's 2D
 * coordinates decides which of eight doors exist, and GenerateConnectedRooms pulls free rooms for
 * those doors and hands them to RoomGenerator. Entering the trigger makes a room active, renders
 * its floor textures, expands its neighbours and degenerates the room two steps back. While
 * active, Update drifts the sky and light toward targets that FixedUpdate re-rolls, and applies a
 * distance-based fade through the shared player post effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CatlikeCoding.Noise;
using UnityStandardAssets.ImageEffects;

public class Room : MonoBehaviour {

	public RenderTexture[] posterTextures;

	public RenderTexture textEffectTexture;
	public RenderTexture floorTileTexture;
	public Transform water;

	public int numberOfPaintingMeshes;

	public int roomNum;
	public int artSeed;
	public int televisionSeed;
	public int wallpaperSeed;
	public int floorTileSeed;
    

    public Vector2 roomCoordinates;

	public bool isActiveRoom;
	public bool isGenerated;
	public bool isBeingGenerated;

	public float noiseFrequency;
	public float doorThreshold;

	/// <summary>
	/// Eight noise sample offsets, one per door direction; index i and ReversePortalIndex(i) are
	/// treated as opposite directions.
	/// </summary>
	public Vector2[] doorCheckDistances = new Vector2[8];
	/// <summary>
	/// Offsets from this room's coordinates to the neighbour behind door i, filled in Awake.
	/// </summary>
	public Vector2[] roomCheckDistances = new Vector2[8];
	public bool[] connections = new bool[8];
	public Room[] connectedRooms = new Room[8];
	/// <summary>
	/// The arrays of length 8 are indexed by door direction; connectedRooms[i] and roomPortals[i]
	/// refer to the same door.
	/// </summary>
	public int[] connectedPortalIndex = new int[8];
	public Portal[] roomPortals = new Portal[8];
	public Portal[] portalPool = new Portal[8];

	public int numberOfTriggers;

	public Queue<Television> usedTelevisions = new Queue<Television>();

	public Transform skyTransform;
	public Renderer skyRenderer;

	public GameObject portalPrefab;
	public GameObject portalDoorPrefab;
	GameObject currentPrefab;
	public Vector3 poolPosition;

	Portal currentPortal;
	Room olderRoom;
	Transform currentTransform;

	public GameObject terrainPrefab;
	GameObject roomTerrainGameObject;
	public Terrain roomTerrain;
	public TerrainData terrainData;

	public Material floorMaterial;
	public Material ceilingMaterial;
	public Material wallMaterial;
	public Material outerMaterial;
	public Material terrainMaterial;
	public Material skyMaterial;
	public Material paintingMaterial;
	public Material doorMaterial;
	public Material trimMaterial;
	public Material waterMaterial;
	public Material tvScreenMaterial;

	public Material[] tvScreenMaterials;
	public Material[] floorMaterials;
	public Material[] ceilingMaterials;
	public Material[] wallMaterials;
	public Material[] trimMaterials;
	public Material[] paintingMaterials;

	public Vector3 terrainPosition;

	public GameObject emptyMeshObject;

	public MeshObject[] floorMeshObject = new MeshObject[6];
	public MeshObject[] outerMeshObject = new MeshObject[6];
	public MeshObject[] wallMeshObject = new MeshObject[6];
	public MeshObject[] ceilingMeshObject = new MeshObject[6];
	public MeshObject[] trimMeshObject = new MeshObject[6];

	public MeshObject stairMeshObject = new MeshObject();

	public MeshObject[] paintingMeshes;

	RenderTexture[] floorTextures = new RenderTexture[6];
	public RenderTexture[] wallpapers = new RenderTexture[6];
	public RenderTexture[] floorTiles = new RenderTexture[6];
	public RenderTexture[] roofTiles = new RenderTexture[6];

	public Camera floorCamera;
	public bool hasFloorTextures;
	public bool floorTexturesGenerated;

	public Camera textCamera;
	public GameObject textTriggerPrefab;
	TextTrigger[] textTriggers;
	public Texture2D textEffectBackup;
	/// <summary>
	/// Static, so every room shares one rectangle; each InitializeRoom sets it to the full 256x256
	/// text texture.
	/// </summary>
	static Rect clearRect;

	public MeshRenderer textBlanker;

	public int activeTriggers;
	public TelevisionStation tvStation;

	public Vector3 startPos;
	public bool generateStartPos;

	/// <summary>
	/// Shared pool of rooms not in use; ReturnPortalsAndClearRoom adds to it and
	/// GenerateConnectedRooms takes from it.
	/// </summary>
	public static Queue<Room> freeRooms = new Queue<Room>();

	public MeshRenderer waterRenderer;

	Quaternion lightDirection;
	public float lightSpeed;
	Vector3 lightVector;

	Vector3 skyPosition;
	Vector3 skyPositionTarget;
	/// <summary>
	/// The sky position and light direction each use two smoothing stages: FixedUpdate picks the
	/// TargetTarget value, Update eases Target toward it, and then eases the used value toward
	/// Target.
	/// </summary>
	Vector3 skyPositionTargetTarget;

	public float skyChangeChance;
	public float skySpeed;
	public float skyTargetSpeed;

	public float skyPositionScaleH;

	Vector3 skyLightDirection;
	Vector3 skyLightDirectionTarget;
	Vector3 skyLightDirectionTargetTarget;

	public float skyLightChangeChance;
	public float skyLightSpeed;
	public float skyLightTargetSpeed;
	public float minLightScale, maxLightScale;

	public static Antialiasing playerPost;
	public Color fog;
	bool isFogRoom;
	bool suspendFog;

	public int numberOfFloors;

	/// <summary>
	/// Disabling the component stops Update and FixedUpdate until OnTriggerEnter activates the
	/// room; trigger callbacks still arrive while disabled.
	/// </summary>
	void Awake () {
		enabled = false;

        for (int i = 0; i < 8; i++) {
            // The neighbour behind door i samples its opposite door at its own coordinates plus
            // doorCheckDistances[reverse], which equals this room's coordinates plus
            // doorCheckDistances[i], so both rooms read the same noise point and agree on the
            // door. For example, offsets (1,0) and (-1,0) give a room step of (2,0).
            roomCheckDistances[i] = doorCheckDistances[i] - doorCheckDistances[ReversePortalIndex(i)];
        }
	}

	void FixedUpdate () {
		// A new target is rolled at random, or once the middle stage has caught up, since Vector3
		// equality in Unity is approximate.
		if (Random.value < skyChangeChance || skyPositionTargetTarget == skyPositionTarget) {
			skyPositionTargetTarget = transform.position;
			skyPositionTargetTarget.x += Random.Range(-skyPositionScaleH, skyPositionScaleH);
			skyPositionTargetTarget.y = Random.Range(-25f, 75f);
			skyPositionTargetTarget.z += Random.Range(-skyPositionScaleH, skyPositionScaleH);
		}


		if (Random.value < skyLightChangeChance || skyLightDirectionTarget == skyLightDirectionTargetTarget) {
			skyLightDirectionTargetTarget.x = Random.Range(minLightScale, maxLightScale);
			skyLightDirectionTargetTarget.y = Random.Range(minLightScale, maxLightScale);
			skyLightDirectionTargetTarget.z = Random.Range(minLightScale, maxLightScale);

			// The sign flip applies to the whole vector, so all three components change sign
			// together.
			skyLightDirectionTargetTarget *= Random.value < 0.5f ? -1 : 1;
		}
    }

	/// <summary>
	/// Takes the fade effect out of play for a fog room; suspendFog keeps Update from writing
	/// _FadeAmount again until RestoreFog clears it.
	/// </summary>
	public void BackupFog() {
		if (isFogRoom) {
			playerPost.materialFXAAPreset3.SetFloat("_FadeAmount", 0.001f);
			playerPost.enabled = false;
			suspendFog = true;
		}
	}

	public void RestoreFog() {
		if (isFogRoom) {
			playerPost.enabled = true;
			playerPost.materialFXAAPreset3.SetColor("_FadeColor", fog);
			suspendFog = false;
		}
	}

	void Update () {
		// The fade runs only in the room whose trigger holds the player, and not while paused or
		// suspended.
		if (isFogRoom && !Player.instance.isPaused && !suspendFog) {
			Vector3 pos = Player.instance.transform.position;
			pos.y = 0;
			// The player's height is zeroed but the room's is not. InverseLerp maps 50 to 0 and 65
			// to 1, so a distance of 57.5 gives 0.5, and anything under 50 gives 0.
			float fogAmount = Mathf.InverseLerp(50, 65, Vector3.Distance(pos, transform.position));
			// Clamping keeps the fade strictly between fully clear and fully opaque: 0 becomes
			// 0.001 and 1 becomes 0.99.
			fogAmount = Mathf.Clamp(fogAmount, 0.001f, 0.99f);

            playerPost.materialFXAAPreset3.SetFloat("_FadeAmount", fogAmount);

		}

		// Lerp with speed times deltaTime eases by a fraction each frame, and it snaps to the goal
		// when that product reaches 1, because Lerp clamps t.
		skyPositionTarget = Vector3.Lerp(skyPositionTarget, skyPositionTargetTarget, skyTargetSpeed * Time.deltaTime);
		skyPosition = Vector3.Lerp(skyPosition, skyPositionTarget, skySpeed * Time.deltaTime);

		skyLightDirectionTarget = Vector3.Lerp(skyLightDirectionTarget, skyLightDirectionTargetTarget, skyLightTargetSpeed * Time.deltaTime);
		skyLightDirection = Vector3.Lerp(skyLightDirection, skyLightDirectionTarget, skyLightSpeed * Time.deltaTime);


        // lightDirection is a small fixed random rotation set in InitializeRoom; applying it every
        // frame makes the water light direction keep turning.
        lightVector = lightDirection * lightVector;

		waterMaterial.SetVector("_LightDirection", lightVector);
		skyMaterial.SetVector("_Position", skyPosition);
		skyMaterial.SetVector("_LightDirection", skyLightDirection);
	}

	/// <summary>
	/// Sets the targets and middle stages at once, so the sky eases straight toward a fresh random
	/// state without the slow first stage. Height here is 0 to 75, while FixedUpdate uses -25 to
	/// 75.
	/// </summary>
	public void SetRandomSky() {

		skyPositionTargetTarget = transform.position;
		skyPositionTargetTarget.x += Random.Range(-skyPositionScaleH, skyPositionScaleH);
		skyPositionTargetTarget.y = Random.Range(0f, 75f);
		skyPositionTargetTarget.z += Random.Range(-skyPositionScaleH, skyPositionScaleH);
		skyPositionTarget = skyPositionTargetTarget;


		skyLightDirectionTargetTarget.x = Random.Range(minLightScale, maxLightScale);
		skyLightDirectionTargetTarget.y = Random.Range(minLightScale, maxLightScale);
		skyLightDirectionTargetTarget.z = Random.Range(minLightScale, maxLightScale);

		skyLightDirectionTargetTarget *= Random.value < 0.5f ? -1 : 1;

		skyLightDirectionTarget = skyLightDirectionTargetTarget;

	}

	/// <summary>
	/// Runs on every entry. The fog, TV, floor-texture and inRoom updates happen even for an
	/// already active room, but neighbour expansion does not.
	/// </summary>
	void OnTriggerEnter() {
		WaterEffect.currentRoom = this;
		isFogRoom = true;
		playerPost.materialFXAAPreset3.SetColor("_FadeColor", fog);
		

        TelevisionGenerator.RoomEntered(this);

        // Floor textures are rendered only once per activation; ReturnFloorTextures clears the
        // flag again.
        if (!hasFloorTextures) {
			GetFloorTextures();
		}

		Game.instance.inRoom = this;

		if (isActiveRoom) {
			return;
		} else {
			// Finds the active neighbour, then that neighbour's own active neighbour. This room is
			// not yet marked active, so the second lookup cannot return it, and the room two steps
			// back is the one torn down.
			olderRoom = GetPreviousActiveRoom();
			if (olderRoom != null) {
				olderRoom = olderRoom.GetPreviousActiveRoom();
			}

			if (olderRoom != null) {
				olderRoom.Degenerate();
			}

			isActiveRoom = true;
			enabled = true;

		}
		// Only newly activated rooms reach this point, because an already active room returned
		// above.
		GenerateConnectedRooms();
	}

	void OnTriggerExit() {
		isFogRoom = false;
	}

	/// <summary>
	/// One-time setup, which must run before the room is entered or generated, since later methods
	/// use the materials, textures, triggers and portals built here.
	/// </summary>
	public void InitializeRoom () {
		if(playerPost == null) {
			// playerPost is static, so the first room to initialize fetches it for all rooms.
			playerPost = Player.instance.playerCamera.GetComponent<Antialiasing>();
		}

		lightVector = Vector3.forward;
		lightDirection = Quaternion.Euler(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f));

		textEffectTexture = new RenderTexture(256, 256, 0);
		textEffectTexture.name = "TextEffectTexture";
		textEffectTexture.filterMode = FilterMode.Point;
		textCamera.targetTexture = textEffectTexture;
		textCamera.enabled = false;

		floorCamera.enabled = false;

		textEffectBackup = new Texture2D(textEffectTexture.width, textEffectTexture.height, TextureFormat.ARGB32, false);
		textEffectBackup.filterMode = FilterMode.Point;

		clearRect = new Rect(0, 0, textEffectTexture.width, textEffectTexture.height);


		// The backup starts all black, so the first RestoreTextCam draws an empty text state.
		for (int i = 0; i < textEffectBackup.width; i++) {
			for (int j = 0; j < textEffectBackup.height; j++) {
				textEffectBackup.SetPixel(i, j, Color.black);
			}
		}

		textEffectBackup.Apply();

		textBlanker.material.SetTexture("_MainTex", textEffectBackup);
		textBlanker.enabled = false;

		textTriggers = new TextTrigger[numberOfTriggers];

		for (int i = 0; i < numberOfTriggers; i++) {
			currentPrefab = Instantiate(textTriggerPrefab);
			textTriggers[i] = currentPrefab.GetComponent<TextTrigger>();
			textTriggers[i].Initialize(this);
		}

		// Copying these materials lets each room set its own position and textures without
		// changing the shared assets.
		skyMaterial = new Material(skyMaterial);
		waterMaterial = new Material(waterMaterial);
		terrainMaterial = new Material(terrainMaterial);
		paintingMaterial = new Material(paintingMaterial);
		outerMaterial = new Material(outerMaterial);

		waterRenderer.material = waterMaterial;
		waterMaterial.SetTexture("_MapTexture", WaterEffect.waterRenderTexture);
		waterMaterial.SetVector("_Position", transform.position);

		terrainMaterial.SetVector("_Position", transform.position);
		skyMaterial.SetVector("_Position", transform.position);

		skyPosition = transform.position;
		skyPosition.y = 50;


		// One screen material per channel cell; for example, 4 channels per side gives 16
		// materials, with _Channel numbered 0 to 15.
		int channels = TelevisionGenerator.instance.channelsPerTextureSide * TelevisionGenerator.instance.channelsPerTextureSide;
		tvScreenMaterials = new Material[channels];
        for (int i = 0; i < channels; i++) {
			tvScreenMaterials[i] = new Material(tvScreenMaterial);
			tvScreenMaterials[i].SetFloat("_Channel", i);
			tvScreenMaterials[i].SetFloat("_TilesPerSide", TelevisionGenerator.instance.channelsPerTextureSide);

		}

        terrainMaterial.SetTexture("_Map", textEffectTexture);
        
		floorMaterials = new Material[6];
		ceilingMaterials = new Material[6];
		wallMaterials = new Material[6];
		trimMaterials = new Material[6];
		// Floor i uses tiles[5 - i] while ceiling i uses tiles[i], so the two lists are read in
		// opposite order.
		int[] tiles = { 69, 70, 71, 78, 79, 80};

        // Six floors, each with its own wallpaper, floor tile and roof tile textures, plus its own
        // materials and five mesh objects (floor, trim, ceiling, wall, outer).
        for (int i = 0; i < 6; i++) {


            wallpapers[i] = new RenderTexture(256, 256, 0, RenderTextureFormat.R8);
			wallpapers[i].wrapMode = TextureWrapMode.Repeat;
			wallpapers[i].useMipMap = true;
			wallpapers[i].generateMips = true;

			floorTiles[i] = new RenderTexture(128, 128, 0, RenderTextureFormat.R8);
			floorTiles[i].wrapMode = TextureWrapMode.Repeat;
			floorTiles[i].useMipMap = true;
			floorTiles[i].generateMips = true;

			roofTiles[i] = new RenderTexture(128, 128, 0, RenderTextureFormat.R8);
			roofTiles[i].wrapMode = TextureWrapMode.Repeat;
			roofTiles[i].useMipMap = true;
			roofTiles[i].generateMips = true;

			floorMaterials[i] = new Material(floorMaterial);
			floorMaterials[i].SetTexture("_Map", textEffectTexture);
			floorMaterials[i].SetTexture("_TileTexture", floorTiles[i]);

			floorMeshObject[i] = new MeshObject();
			// Each mesh object is placed at the room position. Floor colliders are registered as
			// indoor surfaces and outer ones as structure, while trim keeps no collider.
			currentPrefab = Instantiate(emptyMeshObject, transform.position, Quaternion.identity) as GameObject;
			currentPrefab.name = name + " FloorMesh " + i;
			Player.surfaces.Add(currentPrefab.GetComponent<Collider>(), Player.surfaceIndexIndoor);
			floorMeshObject[i].Initialize(currentPrefab);
			floorMeshObject[i].SetMaterial(floorMaterials[i]);
			floorMaterials[i].SetFloat("_Tile", tiles[5 - i]);

			trimMaterials[i] = new Material(trimMaterial);

			trimMeshObject[i] = new MeshObject();
			currentPrefab = Instantiate(emptyMeshObject, transform.position, Quaternion.identity) as GameObject;
			currentPrefab.name = name + " TrimMesh " + i;
			trimMeshObject[i].Initialize(currentPrefab);
			trimMeshObject[i].DisableCollider();
			trimMeshObject[i].SetMaterial(trimMaterials[i]);

			ceilingMaterials[i] = new Material(ceilingMaterial);
			ceilingMaterials[i].SetTexture("_TileTexture", roofTiles[i]);
			ceilingMaterials[i].SetFloat("_Tile", tiles[i]);

			ceilingMeshObject[i] = new MeshObject();
			currentPrefab = Instantiate(emptyMeshObject, transform.position, Quaternion.identity) as GameObject;
			currentPrefab.name = name + " CeilingMesh " + i;
			ceilingMeshObject[i].Initialize(currentPrefab);
			ceilingMeshObject[i].SetMaterial(ceilingMaterials[i]);

			wallMaterials[i] = new Material(wallMaterial);
			wallMaterials[i].SetVector("_Position", transform.position);
			wallMaterials[i].SetTexture("_MainTex", wallpapers[i]);
			wallMaterials[i].SetTexture("_Map", textEffectTexture);


			wallMeshObject[i] = new MeshObject();
			currentPrefab = Instantiate(emptyMeshObject, transform.position, Quaternion.identity) as GameObject;
			currentPrefab.name = name + " WallMesh " + i;
			wallMeshObject[i].Initialize(currentPrefab);
			wallMeshObject[i].SetMaterial(wallMaterials[i]);

			outerMeshObject[i] = new MeshObject();
			currentPrefab = Instantiate(emptyMeshObject, transform.position, Quaternion.identity) as GameObject;
			currentPrefab.name = name + " OuterMesh " + i;
			Player.surfaces.Add(currentPrefab.GetComponent<Collider>(), Player.surfaceIndexStructure);
            outerMeshObject[i].Initialize(currentPrefab);
			// All six outer meshes and the stair mesh share the single outerMaterial copy.
			outerMeshObject[i].SetMaterial(outerMaterial);
		}


		currentPrefab = Instantiate(emptyMeshObject, transform.position, Quaternion.identity) as GameObject;
		currentPrefab.name = name + " StairMesh";
		Player.surfaces.Add(currentPrefab.GetComponent<Collider>(), Player.surfaceIndexStructure);
		stairMeshObject.Initialize(currentPrefab);
		stairMeshObject.SetMaterial(outerMaterial);

		posterTextures = new RenderTexture[numberOfPaintingMeshes];
		paintingMeshes = new MeshObject[numberOfPaintingMeshes];
		paintingMaterials = new Material[numberOfPaintingMeshes];
		for (int i = 0; i < numberOfPaintingMeshes; i++) {

			paintingMaterials[i] = new Material(paintingMaterial);
			posterTextures[i] = new RenderTexture(1024, 1024, 0, RenderTextureFormat.R8);
			posterTextures[i].name = "PaintingTexture " + i;
			posterTextures[i].useMipMap = true;
			posterTextures[i].generateMips = true;

			paintingMeshes[i] = new MeshObject();
			currentPrefab = Instantiate(emptyMeshObject, transform.position, Quaternion.identity) as GameObject;
			currentPrefab.name = name + " PaintingMesh " + i;

			paintingMaterials[i].SetTexture("_MainTex", posterTextures[i]);

			paintingMeshes[i].Initialize(currentPrefab);
			paintingMeshes[i].SetMaterial(paintingMaterials[i]);
			paintingMeshes[i].DisableCollider();

		}

		skyRenderer.sharedMaterial = skyMaterial;

		roomTerrainGameObject = Instantiate(terrainPrefab, transform.position, Quaternion.identity) as GameObject;
		Player.surfaces.Add(roomTerrainGameObject.GetComponent<Collider>(), Player.surfaceIndexEarth);
		roomTerrainGameObject.name = name + "Terrain";
		roomTerrain = roomTerrainGameObject.GetComponent<Terrain>();

		Player.surfaces.Add(water.GetComponent<Collider>(), Player.surfaceIndexWater);

		roomTerrain.heightmapPixelError = 5;
		terrainData = new TerrainData();
		roomTerrain.terrainData = terrainData;

		roomTerrainGameObject.GetComponent<TerrainCollider>().terrainData = terrainData;
		terrainData.heightmapResolution = RoomGenerator.instance.finalTerrainHeightmapResolution;
		terrainData.alphamapResolution = 16;
		terrainData.baseMapResolution = 16;
		terrainData.thickness = 25;
		terrainData.size = RoomGenerator.instance.terrainSize;
		roomTerrain.materialTemplate = terrainMaterial;

		Vector3 roomPosition = transform.position;
		// Terrain origin is its corner, so shifting by half the size centres it on the room. For
		// example, with size 200 and the room at x 1000, the terrain starts at x 900.
		roomPosition.x -= RoomGenerator.instance.terrainSize.x / 2;
		roomPosition.z -= RoomGenerator.instance.terrainSize.z / 2;
		roomPosition.y = terrainPosition.y;
		roomTerrainGameObject.transform.position = roomPosition;
		// The height comes from the serialized terrainPosition; afterwards the field holds the
		// actual corner position.
		terrainPosition = roomPosition;

        // Eight pooled portals with doors are created at poolPosition. Each door gets its own
        // material and icon texture so they can differ per portal.
        for (int i = 0; i < 8; i++) {
            currentPrefab = Instantiate(portalPrefab, poolPosition, Quaternion.identity) as GameObject;
            currentPrefab.name = name + " portal" + i;
            currentPrefab.transform.position = poolPosition;
            currentPortal = currentPrefab.GetComponent<Portal>();
			currentPortal.room = this;

            currentPrefab = Instantiate(portalDoorPrefab, poolPosition, Quaternion.identity) as GameObject;

            currentPortal.door = currentPrefab.GetComponent<Rigidbody>();

			currentPortal.doorMaterial = new Material(doorMaterial);

			currentPortal.portalIconTexture = new RenderTexture(256, 256, 0, RenderTextureFormat.R8);
			currentPortal.portalIconTexture.useMipMap = true;
			currentPortal.portalIconTexture.generateMips = true;

			currentPortal.doorMaterial.SetTexture("_MainTex", currentPortal.portalIconTexture);
			currentPortal.doorMaterial.name = "DoorMaterial" + roomNum.ToString() + " " + i.ToString();
			currentPrefab.transform.GetComponent<Renderer>().sharedMaterial = currentPortal.doorMaterial;


            portalPool[i] = currentPortal;
		}

		// Draws the black backup into the fresh text texture.
		RestoreTextCam();
	}

	/// <summary>
	/// ReadPixels copies from RenderTexture.active, so the text texture is made active first. The
	/// copy is what RestoreTextCam later draws back.
	/// </summary>
	public void BackupText() {
		RenderTexture.active = textEffectTexture;
		textEffectBackup.ReadPixels(clearRect, 0, 0); 
		textEffectBackup.Apply();
	}

	/// <summary>
	/// The blanker renderer is switched on only for this single render, so normal text-camera
	/// renders do not include it.
	/// </summary>
	public void RestoreTextCam() {
		textBlanker.enabled = true;
		textCamera.Render();
		textBlanker.enabled = false;

	}

	/// <summary>
	/// One render with a solid clear wipes the text texture. Returning to depth-only clearing lets
	/// later renders build on the existing colour.
	/// </summary>
	public void ClearTextCam() {
		textCamera.clearFlags = CameraClearFlags.SolidColor;
		textCamera.Render();
		textCamera.clearFlags = CameraClearFlags.Depth;

	}

	public void GenerateConnections() {

		for (int i = 0; i < 8; i++) {
			// A door exists where the noise at the door's sample point exceeds doorThreshold; the
			// result depends only on roomCoordinates, so it is repeatable.
			connections[i] = PerlinNoise.Sample2D(roomCoordinates + doorCheckDistances[i], noiseFrequency) > doorThreshold;
		}
	}

	public void setTV(RenderTexture t) {
        for (int i = 0; i < tvScreenMaterials.Length; i++) {
			tvScreenMaterials[i].SetTexture("_MainTex", t);
		}

    }

	public void GenerateConnectedRooms () {

		// The generation list is emptied before this room's neighbours are queued.
		RoomGenerator.instance.ClearGenerationList();

		for (int i = 0; i < 8; i++) {
			if (connections[i]) {

				if(connectedRooms[i] == null) {
					// Queue.Dequeue throws if freeRooms is empty, so the pool must hold enough
					// rooms for every open door.
					connectedRooms[i] = freeRooms.Dequeue();
					connectedRooms[i].roomCoordinates = roomCoordinates + roomCheckDistances[i];
				}
				// Rooms already active, generated or in progress are left as they are. Only fresh
				// ones get doors computed, a back link to this room through the opposite slot, and
				// a place in the generation queue.
				if (!connectedRooms[i].isActiveRoom && !connectedRooms[i].isGenerated && !connectedRooms[i].isBeingGenerated) {
					connectedRooms[i].GenerateConnections();
					connectedRooms[i].connectedRooms[ReversePortalIndex(i)] = this; 
					RoomGenerator.instance.AddToGenerateList(connectedRooms[i]);
				}
			}
		}

	}

	/// <summary>
	/// Returns the first active neighbour in door order 0 to 7, or null when none is active.
	/// </summary>
	public Room GetPreviousActiveRoom () {
                
		for (int i = 0; i < 8; i++) {
			if (connectedRooms[i] != null && connectedRooms[i].isActiveRoom) {
				return connectedRooms[i];
			}
		}

        return null;



    }

	/// <summary>
	/// Deactivates this room and releases every neighbour that is not active: the neighbour goes
	/// back to the pool, and both the link and this room's portal target are cleared. The active
	/// neighbour stays connected.
	/// </summary>
	public void Degenerate () {
		isActiveRoom = false;
		enabled = false;
        
		ReturnFloorTextures();

        ClearTextCam();

		for (int i = 0; i < 8; i++) {
			if (connectedRooms[i] != null && !connectedRooms[i].isActiveRoom) {
				connectedRooms[i].ReturnPortalsAndClearRoom();
				connectedRooms[i] = null;
				roomPortals[i].targetPortal = null;
			}
		}
	}

	/// <summary>
	/// Resets the door state and returns the room to freeRooms. isActiveRoom and isBeingGenerated
	/// are not changed here.
	/// </summary>
	public void ReturnPortalsAndClearRoom () {

		isGenerated = false;

        for (int i = 0; i < 8; i++) {
			connections[i] = false;
			connectedRooms[i] = null;
            if (roomPortals[i] != null) {
				roomPortals[i].targetPortal = null;
			}
			roomPortals[i] = null;
        }

		freeRooms.Enqueue (this);

	}

	/// <summary>
	/// Takes pooled textures only for empty slots, then renders them through the coroutine.
	/// </summary>
	public void GetFloorTextures () {

		hasFloorTextures = true;

		for (int i = 0; i < 6; i++) {
			if (floorTextures[i] == null) {
				floorTextures[i] = Pooler.GetFloorRenderTexture();
			}
		}

		StartCoroutine(GenerateFloorTextures());

	}

	/// <summary>
	/// All six floors render in one frame, because the loop never yields. The TV generator is
	/// switched to economy for the duration and back to normal afterwards.
	/// </summary>
	IEnumerator GenerateFloorTextures()
	{
		TelevisionGenerator.instance.SetEconomy();
		int floor = 0;
		while (floor < 6) {
			Vector3 floorPos = transform.position;
			// Camera height sits above each floor. For example, with floorHeight 10 and
			// distanceFromGround 2, floor 0 renders at 12 and floor 5 at 62.
			floorPos.y = (floor + 1) * RoomGenerator.instance.floorHeight + RoomGenerator.instance.distanceFromGround;

			floorCamera.targetTexture = floorTextures[floor];
			floorCamera.transform.position = floorPos;
			floorCamera.Render();

			// The same captured texture feeds the ceiling, floor, wall and trim materials of that
			// floor, under the property names each shader reads.
			ceilingMaterials[floor].SetTexture("_Map", floorTextures[floor]);
			floorMaterials[floor].SetTexture("_FMap", floorTextures[floor]);
			wallMaterials[floor].SetTexture("_TMap", floorTextures[floor]);
			trimMaterials[floor].SetTexture("_TMap", floorTextures[floor]);
			floor++;

		}

		TelevisionGenerator.instance.SetNormal();
		floorTexturesGenerated = true;
		yield return null;
	}

	/// <summary>
	/// Returning the textures and clearing both flags makes the next OnTriggerEnter render them
	/// again.
	/// </summary>
	public void ReturnFloorTextures () {
		for (int i = 0; i < 6; i++) {
			if (floorTextures[i] != null) {
				Pooler.ReturnFloorRenderTexture(floorTextures[i]);
				floorTextures[i] = null;
			}
		}

		hasFloorTextures = false;
		floorTexturesGenerated = false;
	}

	public void PlaceTextTrigger (int index, Vector3 pos) {
		textTriggers[index].PlaceTrigger(pos);
	}

	public void DisableTextTrigger (int index) {
		textTriggers[index].Disable();
	}

	public void SetCoords (float x, float y) {
		roomCoordinates.x = x;
		roomCoordinates.y = y;
	}

	public void SetRandomCoordinates () {
        if (Game.instance.startSeed == 0) {
            // With no start seed, the fractional part of the real time is mapped across the int
            // range; for example, 0.25 gives about -1073741824.
            Random.seed = (int)Mathf.Lerp(int.MinValue, int.MaxValue, Time.realtimeSinceStartup - Mathf.Floor(Time.realtimeSinceStartup));
        } else {
            Random.seed = Game.instance.startSeed;
        }

		Vector2 testCoordinates = Vector2.zero;
		int doors = 0;


		// Random coordinates in -1000 to 1000 are drawn until at least six of the eight door
		// sample points are open, so the starting room has six to eight doors.
		while (doors < 6) {

			doors = 0; 

			testCoordinates.x = Random.Range(-1000f, 1000f);
			testCoordinates.y = Random.Range(-1000f, 1000f);

			for (int i = 0; i < 8; i++) {
				if (PerlinNoise.Sample2D(testCoordinates + doorCheckDistances[i], noiseFrequency) > doorThreshold) {
					doors++;
				}
			}
		}

		roomCoordinates = testCoordinates;
	}

	/// <summary>
	/// Measures from the player to the portal of an active neighbour that faces back into this
	/// room. If several qualify, the last in door order wins; if none do, the result is 0.
	/// </summary>
	public float GetDistanceFromPlayer () {
        float distance = 0;
		for (int i = 0; i < 8; i++) {
			if (connectedRooms[i] != null && connectedRooms[i].isActiveRoom && connectedRooms[i].roomPortals[ReversePortalIndex(i)] != null) {
				Vector3 portalDistance = connectedRooms[i].roomPortals[ReversePortalIndex(i)].transform.position - Player.instance.transform.position;
				// Height difference is weighted 7.5 times. For example, an offset of (3, 2, 4)
				// becomes (3, 15, 4), giving about 15.8.
				portalDistance.y *= 7.5f;
                distance = portalDistance.magnitude;
			}
		}
		return distance;
	}

    /// <summary>
    /// Gives the opposite direction among the eight: 1 gives 5, and 5 gives 9, which wraps to 1.
    /// </summary>
    public static int ReversePortalIndex(int i) {
        return (int)Mathf.Repeat(i + 4, 8);
    }

}
