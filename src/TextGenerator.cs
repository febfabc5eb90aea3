/*
 * Renders a room's wallpaper textures from its art seed. Each text turns on one randomly chosen
 * wallpaper tile, randomizes the shared wallpaper material's fade, offset, rotation and scale, and
 * renders textCamera into the room's wallpaper texture at that index. Because the generator is
 * reseeded from room.artSeed, the same room always gets the same wallpapers. GenerateAllTexts does
 * every text at once. Alternatively, SetupTextGen followed by repeated GenerateNextText calls does
 * one per call until it returns false.
 */
using UnityEngine;
using SharpNeatLib.Maths;

public class TextGenerator : MonoBehaviour 
{
	public GameObject wallpaperTile;
	public Material wallpaperMaterial;
	public static TextGenerator instance;
	public Camera textCamera;
	public float numberOfTexts;
	int currentText;
	FastRandom textRandom = new FastRandom();

	Room currentRoom;
	public MeshRenderer[] wallpaperTiles;


	void Awake()
	{
		instance = this;
	}

	public void Initialize()
	{
		textCamera.enabled = false;
		enabled = false;
		for(int i = 0; i < wallpaperTiles.Length; ++i)
		{
			// All tiles share one material, so the values set in GenerateText apply to whichever
			// tile is enabled.
			wallpaperTiles[i].sharedMaterial = wallpaperMaterial;
		}
		TurnOffAllTiles();
	}

	public void SetupTextGen(Room room)
	{
		textRandom.Reinitialise(room.artSeed);
		currentRoom = room;
		currentText = 0;
	}
	void TurnOffAllTiles()
	{
		for(int i = 0; i < wallpaperTiles.Length; ++i)
		{
			wallpaperTiles[i].enabled = false;
		}
	}
	public bool GenerateNextText()
	{
		if(currentText < numberOfTexts )
		{
			GenerateText(currentText);
			currentText++;
			return true;
		}

		
		// The camera is only rendered manually through Render, and is switched off once all texts
		// are done.
		textCamera.enabled = false;
		return false;
	}

	public void GenerateAllTexts(Room room)
	{
		//prepare generator
		textRandom.Reinitialise(room.artSeed);
		currentRoom = room;

		for(int i = 0; i < numberOfTexts; ++i)
		{
			textCamera.targetTexture = room.wallpapers[i];
			GenerateText(i);
		}
	}

	void GenerateText(int textNum)
	{
		//set random wallpaper tile
		TurnOffAllTiles();
		int wallnum = textRandom.Next(0, wallpaperTiles.Length);
		wallpaperTiles[wallnum].enabled = true;

		//generate values for wallpapermaterial
		wallpaperMaterial.SetFloat("_Fade",  (float)textRandom.NextDouble());
		wallpaperMaterial.SetFloat("_Fade2",  (float)textRandom.NextDouble());
		wallpaperMaterial.SetFloat("_OffsetX",  (float)textRandom.NextDouble());
		wallpaperMaterial.SetFloat("_OffsetY",  (float)textRandom.NextDouble());
		wallpaperMaterial.SetFloat("_Rotate",  (float)textRandom.NextDouble() * Mathf.PI * 2);
		// The scale magnitude is 0.025 to 0.04, with a random sign.
		wallpaperMaterial.SetFloat("_Scale",  (textRandom.NextDouble() < 0.5) ? Range(-0.04f, -0.025f) : Range(0.025f, 0.04f));
		
		textCamera.targetTexture = currentRoom.wallpapers[textNum];
		textCamera.Render();
	}
	public float Range(float min, float max)
	{
		// Uniform float in [min, max) from the seeded generator, so calling it shifts later draws.
		return min + (max - min) * (float)textRandom.NextDouble();
	}
}
