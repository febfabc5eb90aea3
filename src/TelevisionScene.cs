/*
 * Builds and plays one randomly generated television scene for a channel: two palette values, a
 * scan offset, an optional text phrase, a set of pooled scene things and a list of audio events.
 * Initialize must run before StartScene, because Generate draws everything from the channel's
 * random generator. StartScene generates only when no generated content is held, pushes the values
 * to the channel material, starts the things and enables Update. Update then advances scene time
 * while the channel is unpaused, cycles the audio events and asks the channel for the next scene
 * once the length is passed.
 */
using UnityEngine;
using SharpNeatLib.Maths;
using System.Collections.Generic;

public class TelevisionScene : MonoBehaviour
{
	public TelevisionChannel televisionChannel;
	FastRandom channelRandom;
	List<SceneThing> sceneThings = new List<SceneThing>();
	List<audioEvent> audioEvents = new List<audioEvent>();
	bool isGenerated = false;
	bool hasText = false;
	public int phraseIndex;
	float currentSceneTime;
	public float sceneLength;
	public float scenePositionNormalized;
	public float wordTimeNormalized;
	SceneThing sceneTextThing;
	int currentAudioEvent;
	float nextAudioTime;
	float scenePalette1, scenePalette2;
	float scan;

	void Awake()
	{
		// Update stays off until StartScene enables it, since it reads televisionChannel and the
		// generated scene length.
		enabled = false;
	}
	public void Initialize(TelevisionChannel channel)
	{
		televisionChannel = channel;
		// Scenes draw from the channel's own generator, so the order of draws in Generate decides
		// what every later scene on that channel gets.
		channelRandom = channel.channelRandom;
	}


	void Generate()
	{
		sceneThings.Clear();
		audioEvents.Clear();



		scenePalette1 = channelRandom.NextFloat();
		scenePalette2 = channelRandom.NextFloat();

		scan = channelRandom.Range(-0.05f, 0.05f);
		// textChance acts as a probability; with 0.3, about three scenes in ten carry a phrase.
		if(channelRandom.NextDouble() < televisionChannel.textChance)
		{
			hasText = true;
			phraseIndex = channelRandom.Next(TelevisionGenerator.televisionTextPhrases.Length);
			// Length scales with the phrase's word count, e.g. 20 words at 0.3 per word gives a 6
			// second scene.
			sceneLength = TelevisionGenerator.televisionTextPhrases[phraseIndex].Length * channelRandom.Range(televisionChannel.minLengthPerWord, televisionChannel.maxLengthPerWord);
			// The text thing takes slot 0, which is why the other things below are numbered from i
			// + 1.
			sceneTextThing = Pooler.GetSceneThingText(channelRandom.Next(Pooler.sceneThingTextNumTypes));
			sceneTextThing.Initialize(this, 0);
		}
		else
		{
			hasText = false;
			sceneLength = channelRandom.Range(televisionChannel.minSceneLength, televisionChannel.maxSceneLength);
			sceneTextThing = null;
		}

		int sceneThingNum = channelRandom.Next(televisionChannel.minSceneThings, televisionChannel.maxSceneThings);
		for(int i = 0; i < sceneThingNum; ++i)
		{
			sceneThings.Add(Pooler.GetSceneThing(channelRandom.Next(Pooler.sceneThingNumTypes)));
			sceneThings[sceneThings.Count-1].Initialize(this, i + 1);
		}

		//audio changes
		float remainingLength = sceneLength;
		audioEvent e = new audioEvent();
		while(remainingLength > 0)
		{
			e.audioOffset = channelRandom.NextFloat();
			// Pitch is drawn from one of two ranges with equal odds, 0.4 to 1 or -1 to -0.4, so it
			// never falls between -0.4 and 0.4.
			e.audioPitch = (channelRandom.NextDouble() < 0.5) ? channelRandom.Range(0.4f, 1f) : channelRandom.Range(-1f, -0.4f);
			e.audioLength = channelRandom.Range(0.25f, sceneLength);
			e.audioLoop = e.audioLength;
			e.audioVolume = 1;
			// Spreads a float in [0,1) across the int range to make a seed; 0.5 lands near zero.
			e.pitchSeed = (int)Mathf.Lerp(int.MinValue, int.MaxValue, channelRandom.NextFloat());
			
			// audioEvent is a struct, so Add stores a copy and reusing e on the next pass leaves
			// earlier entries unchanged.
			audioEvents.Add(e);
			// Events are added until their lengths cover the scene, e.g. for a 6 second scene,
			// lengths 4 and 3 give two events. Each length is at least 0.25 when the scene is
			// longer than that, so the loop ends.
			remainingLength -=  e.audioLength;
		}


		isGenerated = true;
	}

	public void StartScene()
	{

		// Once generated, restarting the scene replays the same content until ReturnToPool clears
		// the flag.
		if(!isGenerated) Generate();

		//set palettes
		televisionChannel.channelMaterial.SetFloat("_Palette1", scenePalette1);
		televisionChannel.channelMaterial.SetFloat("_Palette2", scenePalette2);

		televisionChannel.channelMaterial.SetFloat("_Scan", scan);

		if(sceneTextThing != null)
		{
			sceneTextThing.StartThing();
		}

	

		for(int i = 0; i < sceneThings.Count; ++i)
		{
			sceneThings[i].StartThing();
		}

		currentSceneTime = 0f;
		scenePositionNormalized = 0f;


		enabled = true;

		//start audio
		currentAudioEvent = 0;
		// The first event also sets nextAudioTime and moves on to the next event.
		PlayAudio();
	}
	void PlayAudio(audioEvent a)
	{
		televisionChannel.Play(a.audioOffset, a.audioPitch, a.audioVolume, a.audioLoop, a.audioLength, a.pitchSeed);
	}

	public void PlayAudio()
	{
		PlayAudio(audioEvents[currentAudioEvent]);


		// The next event is due after this one's length, measured from the current scene time.
		nextAudioTime = currentSceneTime + audioEvents[currentAudioEvent].audioLength;

		currentAudioEvent++;
		// The index wraps, so audio repeats from the first event if the scene runs past the summed
		// lengths.
		if(currentAudioEvent >= audioEvents.Count) currentAudioEvent = 0;
	}
	public void StopScene()
	{

		if(sceneTextThing != null)
		{
			sceneTextThing.StopThing();
		}
		for(int i = 0; i < sceneThings.Count; ++i)
		{
			sceneThings[i].StopThing();
		}
		


		enabled = false;
	}
	public void ReturnToPool()
	{

		StopScene();
		// Clearing the flag makes the next StartScene after reuse draw a fresh scene.
		isGenerated = false;
		Pooler.ReturnTelevisionScene(this);

	}
	void Update()
	{


		if(!televisionChannel.paused)
		{
			// InverseLerp clamps to 0..1, so the position stays at 1 once time passes the length.
			scenePositionNormalized = Mathf.InverseLerp(0, sceneLength, currentSceneTime);

			// With text, wordTimeNormalized is left unchanged here.
			if(!hasText) wordTimeNormalized = scenePositionNormalized;
			if(currentSceneTime > sceneLength) televisionChannel.NextScene();
			
			if(currentSceneTime > nextAudioTime)
			{
				PlayAudio();
			}
			// Time advances after the checks, so the first frame runs them with time 0.
			currentSceneTime += Time.deltaTime;

			
		}
	}
	struct audioEvent
	{
		public float audioOffset;
		public float audioPitch;
		public float audioLength;
		public float audioLoop;
		public float audioVolume;
		public int pitchSeed;
	}
}
