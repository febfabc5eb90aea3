using UnityEngine;
#if !DISABLE_IMAGEEFFECTS
using UnityStandardAssets.ImageEffects;
#endif
using System.Collections.Generic;
using SharpNeatLib.Maths; 

public class TextEffectManager : MonoBehaviour 
{

	public static TextEffectManager instance;
	static Queue<TextBrush> textBrushes = new Queue<TextBrush>();
	public GameObject textBrushPrefab;
	public static FastRandom textRandom = new FastRandom();
	public int poolSize;
	
	static GameObject currentPrefab;
	static TextBrush currentTextBrush;
	public static float yOffset;
	
	void Awake()
	{
		instance = this;


		//make pool
		for(int i = 0; i < poolSize; ++i)
		{
			currentPrefab = Instantiate(textBrushPrefab);
			currentTextBrush = currentPrefab.GetComponent<TextBrush>();
			currentTextBrush.Initialize();
			textBrushes.Enqueue(currentTextBrush);
		}
	}
	void Start()
	{
		enabled = false;
	}

	public static void DoTextEffect(TextTrigger t)
	{
		textRandom.Reinitialise(t.seed);
		int numOfBrushes = textRandom.Next(5, 9);
		for(int i = 0; i < numOfBrushes; ++i)
		{
			if(textBrushes.Count > 0)
			{
				t.activeBrushes++;
				yOffset = i;
				currentTextBrush = textBrushes.Dequeue();
				currentTextBrush.Generate(t);
			}
		}
	}
	public void ReturnBrush(TextBrush t)
	{
		textBrushes.Enqueue(t);
	}
	public static float RandomRange(float min, float max)
	{
		return (min + (max - min) * (float)textRandom.NextDouble());
	}
	public static float NextFloat()
	{
		return (float)textRandom.NextDouble();
	}
	public static Vector3 Direction()
	{
		Vector3 v = Vector3.zero;
		if(textRandom.NextBool())
		{
			v.x = (textRandom.NextBool()) ? 1 : -1;
		}
		else
		{
			v.z = (textRandom.NextBool()) ? 1 : -1;
		}
		return v;
	}
}
