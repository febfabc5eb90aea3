/*
 * Procedurally paints poster images into a room's render textures: a random generator is reseeded
 * from the room's art seed, a fixed set of layered art pieces and pooled brushes in front of the
 * camera are randomized, and the camera renders that scene into one grid tile of a texture per
 * poster. Initialize must run after Awake to cache the pieces, their shared materials and the tile
 * rects. Posters are then made either all at once by GenerateAllPosters, or stepwise by
 * SetupPosterGen followed by alternating GenerateNextPoster and RenderNextPoster. Progress, the
 * random generator and the brush queue are static and shared by every caller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SharpNeatLib.Maths;

public class PosterGenerator : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; GeneratePoster reads the textures array through it.
	/// </summary>
	public static PosterGenerator instance;

	static Camera posterCamera;
	/// <summary>
	/// One viewport rect per tile, indexed by poster number and built once in Initialize.
	/// </summary>
	static List<Rect> camRects = new List<Rect>();

	/// <summary>
	/// Scratch value for building rects; Rect is a struct, so each Add stores a copy.
	/// </summary>
	static Rect camRect = new Rect();

	/// <summary>
	/// Held as a float, so comparisons with the int counters only behave as counts for whole
	/// values.
	/// </summary>
	static float numberOfPosters;

	static Room currentRoom;
	/// <summary>
	/// Stepwise progress: RenderNextPoster advances currentPoster, and GenerateNextPoster moves to
	/// the next texture once a texture's tiles are filled.
	/// </summary>
	static int currentPoster;
	static int currentTexture;

	/// <summary>
	/// Centre of the brush scatter, 8 units along the camera's forward direction from its position
	/// at Awake.
	/// </summary>
	static Vector3 homePos;
	
	/// <summary>
	/// Every random draw comes from this generator, so one seed always yields the same posters only
	/// while the order and count of draws stay unchanged; adding a draw shifts all later posters.
	/// </summary>
	static FastRandom posterRandom = new FastRandom();
	/// <summary>
	/// Brushes placed for the last poster; after each GeneratePoster it holds exactly that poster's
	/// brush count.
	/// </summary>
	static Queue<ArtBrush> usedBrushes = new Queue<ArtBrush>();
	
	public GameObject body1GameObject;
	public GameObject body2GameObject;
	public GameObject head1GameObject;
	public GameObject head2GameObject;
	public GameObject faceGameObject;


	static Material artBodyMaterial1;
	static Material artBodyMaterial2;
	static Material artHeadMaterial1;
	static Material artHeadMaterial2;
	static Material artFaceMaterial;
	
	static Transform body1;
	static Transform body2;
	static Transform head1;
	static Transform head2;
	static Transform face;
	
	/// <summary>
	/// Base positions taken in Initialize; jitter is added to these, not to current positions, so
	/// repeated posters never drift.
	/// </summary>
	static Vector3 head1Pos;
	static Vector3 head2Pos;
	static Vector3 body1Pos;
	static Vector3 body2Pos;
	static Vector3 facePos;
	
	static ArtBrush currentArtBrush;

	public Texture2D[] textures;

	void Awake()
	{
		instance = this;

		homePos = transform.position + transform.forward * 8;

		posterCamera = GetComponent<Camera>();
	}
	
	public void Initialize()
	{
		body1 = body1GameObject.transform;
		body2 = body2GameObject.transform;
		head1 = head1GameObject.transform;
		head2 = head2GameObject.transform;
		face = faceGameObject.transform;
		
		body1Pos = body1.position;
		body2Pos = body2.position;
		head1Pos = head1.position;
		head2Pos = head2.position;
		facePos = face.position;
		
		// Shared materials are edited directly, so each parameter set later changes the material
		// asset for every renderer that uses it.
		artBodyMaterial1 = body1GameObject.GetComponent<MeshRenderer>().sharedMaterial;
		artBodyMaterial2 = body2GameObject.GetComponent<MeshRenderer>().sharedMaterial;
		artHeadMaterial1 = head1GameObject.GetComponent<MeshRenderer>().sharedMaterial;
		artHeadMaterial2 = head2GameObject.GetComponent<MeshRenderer>().sharedMaterial;
		artFaceMaterial = faceGameObject.GetComponent<MeshRenderer>().sharedMaterial;
		
		// Smaller z gives a later queue: z = 2 gives 3998, drawn after z = 5 at 3995. The cast
		// truncates, so pieces within the same whole unit of z share a queue.
		artBodyMaterial1.renderQueue = 4000 - (int)body1Pos.z;
		artBodyMaterial2.renderQueue = 4000 - (int)body2Pos.z;
		artHeadMaterial1.renderQueue = 4000 - (int)head1Pos.z;
		artHeadMaterial2.renderQueue = 4000 - (int)head2Pos.z;
		artFaceMaterial.renderQueue = 4000 - (int)facePos.z;

		numberOfPosters = RoomGenerator.instance.numberOfPaintings;

		// The tiles form a square grid of side delta. Example: 9 paintings gives sqrt = 3, delta ≈
		// 0.333 and nine tiles. A non-square count rounds the grid up, so more rects are made than
		// paintings, and the smaller tiles still fit the texture.
		float sqrt = Mathf.Sqrt(numberOfPosters);
		float delta = 1.0f / Mathf.CeilToInt(sqrt);

		// The bounds use the unrounded root: 5 paintings gives sqrt ≈ 2.236, so i and j run 0, 1,
		// 2 and nine tiles of 1/3 are made.
		for (float i = 0; i < sqrt; i++)
		{
			for (float j = 0; j < sqrt; j++)
			{
				camRect.x = i * delta;
				camRect.y = j * delta;

				camRect.height = delta;
				camRect.width = delta;
				camRects.Add(camRect);
			}
		}

		// Disabling the camera and this component means output comes only from the explicit Render
		// calls below.
		posterCamera.enabled = false;
		enabled = false;
	}
	
	/// <summary>
	/// Must be called before stepping with GenerateNextPoster; it reseeds so the room's posters
	/// repeat for the same art seed.
	/// </summary>
	public static void SetupPosterGen(Room room)
	{
		currentRoom = room;
		posterRandom.Reinitialise(currentRoom.artSeed);
		currentPoster = 0;
		currentTexture = 0;
	}

	/// <summary>
	/// Prepares the scene for the next tile and returns whether there is one; the caller then calls
	/// RenderNextPoster. Example with 4 posters and 2 textures: tiles 0 to 3 fill texture 0, at
	/// currentPoster 4 it wraps to texture 1, and after that currentTexture 2 returns false.
	/// </summary>
	public static bool GenerateNextPoster()
	{
		posterCamera.enabled = false;

		if (currentPoster == numberOfPosters)
		{
			currentPoster = 0;
			currentTexture++;
		}

		if (currentPoster < numberOfPosters
		    && currentTexture < currentRoom.posterTextures.Length)
		{
			GeneratePoster();
			return true;
		}
		else
		{
			posterCamera.enabled = false;
			return false;
		}
	}

	public static void RenderNextPoster()
	{
		// Renders into the tile chosen by the counters, then advances so the next
		// GenerateNextPoster sees the new position.
		posterCamera.targetTexture = currentRoom.posterTextures[currentTexture];
		posterCamera.rect = camRects[currentPoster];
		posterCamera.Render();

		currentPoster++;
	}

	/// <summary>
	/// Runs the whole room in one call with the same seed and draw order as the stepwise path, so
	/// both give the same images; it leaves currentRoom and currentTexture untouched.
	/// </summary>
	public static void GenerateAllPosters(Room room)
	{
		posterRandom.Reinitialise(room.artSeed);

		for (int j = 0; j < room.posterTextures.Length; j++)
		{
			
			posterCamera.targetTexture = room.posterTextures[j];
			
			for (int i = 0; i < numberOfPosters; i++)
			{
				currentPoster = i;
				GeneratePoster();
				posterCamera.rect = camRects[i];

				posterCamera.Render();
			}
		}
	}

	/// <summary>
	/// Randomizes one poster: vertical jitter for the five pieces, then material parameters and
	/// textures for each, then a set of brushes.
	/// </summary>
	static void GeneratePoster()
	{
		Vector3 tempPos = head1Pos;
		
		tempPos.y += RandomRange(-0.05f, 0.05f);
		
		head1.position = tempPos;
		
		tempPos = head2Pos;
		
		tempPos.y += RandomRange(-0.05f, 0.05f);
		
		head2.position = tempPos;
		
		tempPos = body1Pos;
		
		tempPos.y += RandomRange(-0.1f, 0.1f);
		
		body1.position = tempPos;
		
		tempPos = body2Pos;
		
		tempPos.y += RandomRange(-0.1f, 0.1f);
		
		body2.position = tempPos;
		
		tempPos = facePos;

		tempPos.y += RandomRange(-0.075f, 0.075f);
		
		face.position = tempPos;
		
		artBodyMaterial1.SetFloat("_ClipScale", RandomRange(0.175f, 0.325f));
		artBodyMaterial1.SetFloat("_Scale", RandomRange(0.3f, 0.375f));
		artBodyMaterial1.SetFloat("_OffsetX", NextFloat());
		artBodyMaterial1.SetFloat("_OffsetY", NextFloat());
		artBodyMaterial1.SetFloat("_ClipOffsetX", NextFloat());
		artBodyMaterial1.SetFloat("_ClipOffsetY", NextFloat());
		artBodyMaterial1.SetFloat("_VScale", RandomRange(2.5f, 3f));
		artBodyMaterial1.SetFloat("_Lerp1", NextFloat());
		artBodyMaterial1.SetFloat("_Lerp2", NextFloat());
		artBodyMaterial1.SetFloat("_ClipAmount", RandomRange(-0.25f, 0f));
		// The int RandomRange excludes its max, so the index runs from 0 to Length - 1.
		artBodyMaterial1.SetTexture("_MainTex", instance.textures[RandomRange(0, instance.textures.Length)]);
		artBodyMaterial1.SetTexture("_ClipTex", instance.textures[RandomRange(0, instance.textures.Length)]);
		
		artBodyMaterial2.SetFloat("_ClipScale", RandomRange(0.125f, 0.3f));
		artBodyMaterial2.SetFloat("_Scale", RandomRange(0.3f, 0.375f));
		artBodyMaterial2.SetFloat("_OffsetX", NextFloat());
		artBodyMaterial2.SetFloat("_OffsetY", NextFloat());
		artBodyMaterial2.SetFloat("_ClipOffsetX", NextFloat());
		artBodyMaterial2.SetFloat("_ClipOffsetY", NextFloat());
		artBodyMaterial2.SetFloat("_VScale", RandomRange(1.75f, 2.5f));
		artBodyMaterial2.SetFloat("_Lerp1", NextFloat());
		artBodyMaterial2.SetFloat("_Lerp2", NextFloat());
		artBodyMaterial2.SetFloat("_ClipAmount", RandomRange(-0.3f, 0f));
		artBodyMaterial2.SetTexture("_MainTex", instance.textures[RandomRange(0, instance.textures.Length)]);
		artBodyMaterial2.SetTexture("_ClipTex", instance.textures[RandomRange(0, instance.textures.Length)]);
		
		artHeadMaterial1.SetFloat("_ClipScale", RandomRange(0.1f, 0.175f));
		artHeadMaterial1.SetFloat("_Scale", RandomRange(0.125f, 0.2f));
		artHeadMaterial1.SetFloat("_OffsetX", NextFloat());
		artHeadMaterial1.SetFloat("_OffsetY", NextFloat());
		artHeadMaterial1.SetFloat("_ClipOffsetX", NextFloat());
		artHeadMaterial1.SetFloat("_ClipOffsetY", NextFloat());
		artHeadMaterial1.SetFloat("_VScale", RandomRange(1.75f, 2f));
		artHeadMaterial1.SetFloat("_Lerp1", NextFloat());
		artHeadMaterial1.SetFloat("_Lerp2", NextFloat());
		artHeadMaterial1.SetFloat("_ClipAmount", RandomRange(-0.3f, 0f));
		artHeadMaterial1.SetTexture("_MainTex", instance.textures[RandomRange(0, instance.textures.Length)]);
		artHeadMaterial1.SetTexture("_ClipTex", instance.textures[RandomRange(0, instance.textures.Length)]);
		
		artHeadMaterial2.SetFloat("_ClipScale", RandomRange(0.05f, 0.15f));
		artHeadMaterial2.SetFloat("_Scale", RandomRange(0.1f, 0.175f));
		artHeadMaterial2.SetFloat("_OffsetX", NextFloat());
		artHeadMaterial2.SetFloat("_OffsetY", NextFloat());
		artHeadMaterial2.SetFloat("_ClipOffsetX", NextFloat());
		artHeadMaterial2.SetFloat("_ClipOffsetY", NextFloat());
		artHeadMaterial2.SetFloat("_VScale", RandomRange(1f, 2f));
		artHeadMaterial2.SetFloat("_Lerp1", NextFloat());
		artHeadMaterial2.SetFloat("_Lerp2", NextFloat());
		artHeadMaterial2.SetFloat("_ClipAmount", RandomRange(-0.4f, 0f));
		artHeadMaterial2.SetTexture("_MainTex", instance.textures[RandomRange(0, instance.textures.Length)]);
		artHeadMaterial2.SetTexture("_ClipTex", instance.textures[RandomRange(0, instance.textures.Length)]);
		
		artFaceMaterial.SetFloat("_ClipScale", RandomRange(0.01f, 0.075f));
		artFaceMaterial.SetFloat("_Scale", RandomRange(0.05f, 0.1f));
		artFaceMaterial.SetFloat("_OffsetX", NextFloat());
		artFaceMaterial.SetFloat("_OffsetY", NextFloat());
		artFaceMaterial.SetFloat("_ClipOffsetX", NextFloat());
		artFaceMaterial.SetFloat("_ClipOffsetY", NextFloat());
		artFaceMaterial.SetFloat("_VScale", RandomRange(0.5f, 1.5f));
		artFaceMaterial.SetFloat("_Lerp1", NextFloat());
		artFaceMaterial.SetFloat("_Lerp2", NextFloat());
		artFaceMaterial.SetFloat("_ClipAmount", RandomRange(-0.3f, -0.05f));
		artFaceMaterial.SetTexture("_MainTex", instance.textures[RandomRange(0, instance.textures.Length)]);
		artFaceMaterial.SetTexture("_ClipTex", instance.textures[RandomRange(0, instance.textures.Length)]);


		// Brushes
		
		int numberOfBrushes = RandomRange(5, 10);
		
		// Reuses queued brushes first and takes only the shortfall from the pool. Example: 3
		// queued and 7 needed takes 4 from the pool; 8 queued and 6 needed takes none and leaves 2
		// to return.
		int usedBrushesNeeded = Mathf.Min(numberOfBrushes, usedBrushes.Count);
		
		int brushesToReturn = usedBrushes.Count - usedBrushesNeeded;
		
		for (int i = 0, j = numberOfBrushes - usedBrushesNeeded; i < j; i++)
		{
			usedBrushes.Enqueue(Pooler.GetArtBrush());
		}
		
		// Dequeue and re-enqueue rotate the queue, so the brushes configured here end up behind
		// any surplus ones.
		for (int i = 0; i < numberOfBrushes; i++)
		{
			currentArtBrush = usedBrushes.Dequeue();
			
			Vector3 brushPos = homePos;
			
			brushPos.x += RandomRange(-0.5f, 0.5f);
			brushPos.y += RandomRange(-0.5f, 0.5f);
			brushPos.z += RandomRange(-0.5f, 0.5f);
			
			Vector4 offsets;
			
			// Each pair of components shares one magnitude of 0.1 to 0.2 with a random sign.
			float scaleFloat1 = RandomRange(0.1f, 0.2f) * RandomDirection();
			float scaleFloat2 = RandomRange(0.1f, 0.2f) * RandomDirection();
			
			offsets.x = scaleFloat1;
			offsets.y = scaleFloat1;
			offsets.z = scaleFloat2;
			offsets.w = scaleFloat2;
			
			currentArtBrush.material.SetVector("_Scales", offsets);
			
			offsets.x = NextFloat();
			offsets.y = NextFloat();
			offsets.z = NextFloat();
			offsets.w = NextFloat();
			
			currentArtBrush.material.SetVector("_Offsets", offsets);
			currentArtBrush.material.SetFloat("_Fade1", NextFloat());
			currentArtBrush.material.SetFloat("_Fade2", NextFloat());
			currentArtBrush.material.SetFloat("_Clip", RandomRange(-0.75f, -0.125f));
			currentArtBrush.material.SetFloat("_Scale", RandomRange(0.25f, 2f));

			currentArtBrush.transform.position = brushPos;
			currentArtBrush.meshRenderer.enabled = true;

			usedBrushes.Enqueue(currentArtBrush);
		}
		
		// The surplus brushes are now at the front of the queue, so only those go back to the
		// pool.
		for (int i = 0; i < brushesToReturn; i++)
		{
			Pooler.ReturnArtBrush(usedBrushes.Dequeue());
		}

	}

	static float NextFloat()
	{
		return (float)posterRandom.NextDouble();
	}

	/// <summary>
	/// Maps a draw in [0, 1) linearly onto [min, max).
	/// </summary>
	static float RandomRange(float min, float max)
	{
		return min + (max - min) * NextFloat();
	}

	/// <summary>
	/// Returns +1 or -1 with equal odds.
	/// </summary>
	static float RandomDirection()
	{
		return posterRandom.NextDouble() < 0.5 ? 1 : -1;
	}

	/// <summary>
	/// Truncates toward zero, so max is excluded: (5, 10) with a draw of 0.99 gives 9.95, then 9.
	/// </summary>
	static int RandomRange(int min, int max)
	{
		return (int)(min + (max - min) * NextFloat());
	}

	/// <summary>
	/// Returns 1 for draws below 0.5, otherwise 0.
	/// </summary>
	static int ZeroOrOne()
	{
		return posterRandom.NextDouble() < 0.5 ? 1 : 0;
	}
}
