/*
 * Owns one render texture and a row of television channels, one for each of
 * TelevisionGenerator.numberOfChannels. Initialize creates the texture, the shared viewport
 * rectangles and the channels. SetStation then binds a room and derives channel seeds from its
 * television seed, and Generate gives each channel that room's screen material and generates it.
 * RenderNext renders one channel per call in round-robin. Pause and Unpause set the paused flag on
 * every channel.
 */
using UnityEngine;
using System.Collections.Generic;
using SharpNeatLib.Maths;

public class TelevisionStation : MonoBehaviour
{
	public RenderTexture stationTexture;
	public Room stationRoom;
	public float channelSpacing;
	public GameObject channelPrefab;
	public TelevisionChannel[] channels;
	public int[] channelSeeds;
	GameObject currentPrefab;
	FastRandom stationRandom = new FastRandom();

	int currentChannel;

	public static List<Rect> camRects = new List<Rect>();
	Rect camRect = new Rect();

	public void Initialize()
	{

		//create telly texture
		stationTexture = new RenderTexture(TelevisionGenerator.instance.textureSize, TelevisionGenerator.instance.textureSize, 16, RenderTextureFormat.R8);
		stationTexture.filterMode = FilterMode.Point;
		
		//create channels
		channels = new TelevisionChannel[TelevisionGenerator.numberOfChannels];
		channelSeeds = new int[TelevisionGenerator.numberOfChannels];
		// The channels tile a square grid; with 4 channels each rect is 0.5 wide and the rects
		// start at (0,0), (0.5,0), (0,0.5) and (0.5,0.5), x varying fastest.
		float rectSize = 1f / Mathf.Sqrt(TelevisionGenerator.numberOfChannels);
		// camRects is static, so only the first station to initialize fills it and later ones
		// reuse it.
		if(camRects.Count == 0)
		{
			for(float y = 0; y < Mathf.Sqrt(TelevisionGenerator.numberOfChannels); ++y)
			{
				for(float x = 0; x < Mathf.Sqrt(TelevisionGenerator.numberOfChannels); ++x)
				{
					camRect.x = x * rectSize;
					camRect.y = y * rectSize;
					camRect.height = rectSize;
					camRect.width = rectSize;
					camRects.Add(camRect);
				}

			}
		}

		for(int i = 0; i < TelevisionGenerator.numberOfChannels; ++i)
		{
			// Each channel object is offset along x by channelSpacing times its index.
			currentPrefab = Instantiate(channelPrefab, transform.position + Vector3.right * channelSpacing * i, Quaternion.identity) as GameObject;
			channels[i] = currentPrefab.GetComponent<TelevisionChannel>();
			channels[i].Initialize(this, i);
			
		}

	}
	public void Pause()
	{
		for(int i = 0; i < TelevisionGenerator.numberOfChannels; ++i)
		{
			channels[i].paused = true;
		}
	}
	public void Unpause()
	{
		for(int i = 0; i < TelevisionGenerator.numberOfChannels; ++i)
		{
			channels[i].paused = false;
		}
	}

	public void SetStation(Room room)
	{
		room.tvStation = this;
		stationRoom = room;
		stationRoom.setTV(stationTexture);
			
		SetChannelSeeds();
	}
	public void Generate()
	{
		//generate television scenes per channel
		for(int i = 0; i < TelevisionGenerator.numberOfChannels; ++i)
		{
			channels[i].channelMaterial = stationRoom.tvScreenMaterials[i];
			channels[i].Generate();
		}

		currentChannel = 0;
	}
	public void RenderNext()
	{
		channels[currentChannel].Render();
		// Repeat wraps the index; with 4 channels, 3 moves back to 0.
		currentChannel = (int) Mathf.Repeat(currentChannel + 1, TelevisionGenerator.numberOfChannels); 
	}

	void SetChannelSeeds()
	{
		// Reseeding from the room's seed makes the same room always yield the same channel seeds.
		stationRandom.Reinitialise(stationRoom.televisionSeed);
		for(int i = 0; i < TelevisionGenerator.numberOfChannels; ++i)
		{
			// Maps each draw in [0,1) onto the full int range.
			channelSeeds[i] = (int)Mathf.Lerp(int.MinValue, int.MaxValue, (float)stationRandom.NextDouble());
		}
	}

}
