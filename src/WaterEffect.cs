using UnityEngine;
#if !DISABLE_IMAGEEFFECTS
using UnityStandardAssets.ImageEffects;
#endif
using System.Collections.Generic;
using SharpNeatLib.Maths; 
using System.Linq;
using System;

public class WaterEffect : MonoBehaviour
{
	public static WaterEffect instance;
	public static RenderTexture waterRenderTexture;
	public Camera waterCamera;
	public Transform waterCameraTransform;
	public GameObject waterObjectPrefab;
	static GameObject currentPrefab;
	public int waterPoolSize;
	public Vector3 waterPoolPosition;
	static Vector3 cameraPosition;

	static Queue<WaterEffectObject> waterPool = new Queue<WaterEffectObject>();
	static Queue<WaterEffectObject> usedWater = new Queue<WaterEffectObject>();
	static WaterEffectObject currentWaterEffectObject;
	public AnimationCurve growth;

	public static Room currentRoom;
	static Vector3 playerPos;
	static WaterEffectObject permObject;
	static float groundedFade;
	public float speed;
	bool turnOff;

	public static bool usePerm;
	static float pHeight;

	void Awake()
	{
		instance = this;	
	}
	void Start()
	{
		enabled = false;
	}
	public void Initialize()
	{
		waterCamera.enabled = false;
		waterRenderTexture = new RenderTexture(256, 256, 0, RenderTextureFormat.R8);
		waterCamera.targetTexture = waterRenderTexture;
		waterCameraTransform = waterCamera.transform;
		for(int i = 0; i < waterPoolSize; ++i)
		{
			AddToPool();
		}
		AddToPool();

		permObject = waterPool.Dequeue();
		permObject.scale = 1.25f;
	}
	public void TurnOn()
	{
		if(!enabled || turnOff)
		{
			usePerm = true;
			TelevisionRenderer.TurnOff();
			waterCamera.enabled = true;
			enabled = true;
			turnOff = false;
		}
	}
	public void TurnOff()
	{
		if(enabled)
		{
			usePerm = false;
			turnOff = true;
		}
	}
	public float genFreq;
	float currentTime;
	
	void Update()
	{
		if(turnOff && usedWater.Count == 0 && groundedFade == 0)
		{
			waterCamera.enabled = false;
			TelevisionRenderer.TurnOn();
			enabled = false;
		}




		float fade = Time.deltaTime * speed;
		playerPos = Player.instance.transform.position;
		pHeight = playerPos.y;
		playerPos.y = 8;
		bool grounded = (usePerm && pHeight < 7.5f);




		permObject.transform.position = playerPos;
		if(grounded && Player.instance.velocityMagnitude < 0.25f)
		{groundedFade += fade;}
		else {groundedFade -= fade;}
		groundedFade = Mathf.Clamp01(groundedFade);

		permObject.waterMaterial.SetFloat("_Scale", 1.5f);
		permObject.waterMaterial.SetFloat("_Life", groundedFade);
		
		currentTime += Time.deltaTime;
		if(currentTime > genFreq && grounded && Player.instance.velocityMagnitude > 0.25f)
		{
			Footstep();
			currentTime = 0;

		}
	



			
		cameraPosition = playerPos;
		cameraPosition.y = 9;
		waterCameraTransform.position = cameraPosition;
		currentRoom.waterMaterial.SetVector("_CameraPosition", playerPos);
		
		//update water things
		int numInUse = usedWater.Count;
		for(int i = 0; i < numInUse; ++i)
		{
			currentWaterEffectObject = usedWater.Dequeue();
			currentWaterEffectObject.age += Time.deltaTime;
			float lifeFraction = currentWaterEffectObject.age/currentWaterEffectObject.life;
			
			currentWaterEffectObject.waterMaterial.SetFloat("_Scale", growth.Evaluate(lifeFraction) * currentWaterEffectObject.scale);
			currentWaterEffectObject.waterMaterial.SetFloat("_Life", (1-lifeFraction));
			if(currentWaterEffectObject.age > currentWaterEffectObject.life)
			{
				ReturnObject(currentWaterEffectObject);
			}
			else
			{
				usedWater.Enqueue(currentWaterEffectObject);
			}
		}
		
		
	}
	void ReturnObject(WaterEffectObject w)
	{
		waterPool.Enqueue(w);
		w.age = 0;
		w.transform.position = waterPoolPosition;
	}

	public void Footstep()
	{
		if(waterPool.Count <= 0)
		{
			AddToPool();
		}
		currentWaterEffectObject = waterPool.Dequeue();
		currentWaterEffectObject.Place(playerPos + UnityEngine.Random.insideUnitSphere * 0.25f);
		currentWaterEffectObject.life = UnityEngine.Random.Range(2f, 3f);
		currentWaterEffectObject.scale = UnityEngine.Random.Range(1.25f, 2f);
		usedWater.Enqueue(currentWaterEffectObject);

	}
	
	void AddToPool()
	{
		currentPrefab = Instantiate(waterObjectPrefab, waterPoolPosition, Quaternion.identity) as GameObject;
		currentWaterEffectObject = new WaterEffectObject();
		currentWaterEffectObject.transform = currentPrefab.transform;
		currentWaterEffectObject.waterMaterial = currentPrefab.GetComponent<MeshRenderer>().material;
		waterPool.Enqueue(currentWaterEffectObject);
	}
	
	public void Splash(float force)
	{
		if(enabled)
		{
			float strength = Mathf.InverseLerp(10, 30, force);
			int dropCount = (int) Mathf.Lerp(10, 25, strength);
			float minSize = Mathf.Lerp(0.3f, 1.5f, strength);
			float maxSize = Mathf.Lerp(0.5f, 1.75f, strength);
			for(int i = 0; i < dropCount; ++i)
			{
				Spawn(UnityEngine.Random.Range(minSize, maxSize));
			}
		}
	}
	void Spawn(float size)
	{
		if(waterPool.Count <= 0)
		{
			AddToPool();
		}
		currentWaterEffectObject = waterPool.Dequeue();
		Vector3 v = playerPos + UnityEngine.Random.insideUnitSphere * (size * 15);
		v.y = 0;
		currentWaterEffectObject.Place(v);
		currentWaterEffectObject.life = size * 2f;
		currentWaterEffectObject.scale = size;
		usedWater.Enqueue(currentWaterEffectObject);
	}
}

class WaterEffectObject
{
	public float scale;
	public Transform transform;
	public Material waterMaterial;
	public float age;
	public float life;
	
	public void Place(Vector3 placePosition)
	{
		transform.position = placePosition;
	}
}
