/*
 * Runs one channel of a TelevisionStation. It renders scenes through its own camera into a rect of
 * the station's shared texture and produces the channel's sound. Generate reseeds channelRandom
 * for this channel, pulls scenes from the Pooler and starts the first, and NextScene rotates the
 * queue so the scenes loop. Audio runs only while some TelevisionAudio is registered. Play picks a
 * clip and a loop window from pitchSeed, and Update jumps playback back at the loop point with a
 * new pitch. OnAudioFilterRead silences this source while copying scaled samples into audioData
 * for the listeners.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SharpNeatLib.Maths;

public class TelevisionChannel : MonoBehaviour {
    public Camera channelCamera;
    public TelevisionStation station;
    public int channelNumber;
    public Vector3 position;

    int numberOfScenes;

    public float minSceneLength;
    public float maxSceneLength;
    public float minLengthPerWord;//of a phrase
    public float maxLengthPerWord;
    public float textChance;
    public int minSceneThings;
    public int maxSceneThings;

    AudioSource channelAudioSource;
    bool canPlay;

    int activeTelevisions;

    Queue<TelevisionScene> televisionScenes = new Queue<TelevisionScene>();
    TelevisionScene currentTelevisionScene;

    /// <summary>
    /// Every SceneThing in this channel draws from this stream, so reseeding it replays the same
    /// scenes.
    /// </summary>
    public FastRandom channelRandom = new FastRandom();
    FastRandom pitchRandom = new FastRandom();

    /// <summary>
    /// Starts at 2048 samples and grows to match a larger audio block.
    /// </summary>
    public float[] audioData = new float[2048];
    float volume;
    int playStart;
    int playLoop;
    float loopLength;
    public AnimationCurve volumeCurve;
    public AudioClip[] audioClips;
    public bool paused;

    int currentSample;

    public Material channelMaterial;

    void Start() {
        enabled = false;
    }

    public void Initialize(TelevisionStation s, int num) {
        station = s;
        channelNumber = num;
        channelCamera.targetTexture = station.stationTexture;
        channelCamera.rect = TelevisionStation.camRects[channelNumber];
        channelCamera.farClipPlane = maxSceneThings + 1;
        position = transform.position;
        channelAudioSource = GetComponent<AudioSource>();
        channelAudioSource.enabled = false;

    }

    public void AddActiveTelevision() {
        // Only the first listener starts the source. Stale data is cleared so nothing old plays
        // out.
        if (activeTelevisions == 0) {
            ClearAudioData();
            enabled = true;
            channelAudioSource.enabled = true;
            channelAudioSource.Play();
            // Needs a current scene, so Generate must already have run.
            currentTelevisionScene.PlayAudio();
        }
        activeTelevisions++;
    }

    public void RemoveActiveTelevision() {
        // Calls must pair with AddActiveTelevision. The source stops when the count returns to 0.
        activeTelevisions--;
        if (activeTelevisions == 0) {
            ClearAudioData();
            enabled = false;
            channelAudioSource.Stop();
            channelAudioSource.enabled = false;
        }
    }

    void Clear() {
        if (currentTelevisionScene != null) {
            currentTelevisionScene.ReturnToPool();
            currentTelevisionScene = null;
        }
        while (televisionScenes.Count > 0) {
            televisionScenes.Dequeue().ReturnToPool();
        }
    }

    public void Generate() {
        Clear();
        channelRandom.Reinitialise(station.channelSeeds[channelNumber]);
        // FastRandom's upper bound is exclusive, so the count runs from minScenes to maxScenes -
        // 1.
        numberOfScenes = channelRandom.Next(TelevisionGenerator.instance.minScenes, TelevisionGenerator.instance.maxScenes);
        for (int i = 0; i < numberOfScenes; i++) {
            currentTelevisionScene = Pooler.GetTelevisionScene();
            currentTelevisionScene.Initialize(this);
            televisionScenes.Enqueue(currentTelevisionScene);
        }
        // The loop leaves currentTelevisionScene on the last scene made, and this call replaces it
        // with the first. Dequeue needs at least one scene, so minScenes must be at least 1.
        currentTelevisionScene = televisionScenes.Dequeue();
        currentTelevisionScene.StartScene();
    }

    public void NextScene() {
        ClearAudioData();
        currentTelevisionScene.StopScene();
        // Rotates the queue. With current A and queue B, C, the queue becomes B, C, A and B
        // starts.
        televisionScenes.Enqueue(currentTelevisionScene);
        currentTelevisionScene = televisionScenes.Dequeue();
        currentTelevisionScene.StartScene();
    }

    public void Render() {
        // The camera only renders later, in TelevisionRenderer's Update.
        TelevisionRenderer.Add(channelCamera);
    }

    public void Play(float offset, float pitch, float vol, float loop, float time, int pitchSeed) {
        // Does nothing until a listener has enabled the source.
        if (channelAudioSource.enabled) {
            pitchRandom.Reinitialise(pitchSeed);

            // Reseeding with pitchSeed makes the same seed pick the same clip and the same later
            // pitch changes.
            channelAudioSource.clip = audioClips[pitchRandom.Next(audioClips.Length)];

            ClearAudioData();
            volume = vol;
            channelAudioSource.volume = vol;
            // offset is a fraction of the clip. For example, 0.25 of an 88200-sample clip starts
            // at 22050.
            playStart = (int)(channelAudioSource.clip.samples * offset);
            channelAudioSource.timeSamples = playStart;
            // loop is in seconds, at 44100 samples per second. The loop point sits that far ahead
            // for forward pitch or behind for reverse, clamped to the clip. For example, start
            // 22050, loop 0.5 and pitch -1 give a loop point of 0.
            loopLength = loop * 44100.0f;
            playLoop = (int)(Mathf.Clamp(playStart + loopLength * Mathf.Sign(pitch), 0, channelAudioSource.clip.samples));
            channelAudioSource.pitch = pitch;
            channelAudioSource.Play();
            enabled = true;
        }
    }

    void Update() {
        currentSample = channelAudioSource.timeSamples;
        // A loop may turn the pitch round, so the loop point moves to the side it now plays toward.
        playLoop = (int)(Mathf.Clamp(playStart + loopLength * Mathf.Sign(channelAudioSource.pitch), 0, channelAudioSource.clip.samples));
        if (channelAudioSource.pitch > 0) {
            // Forward playback past the loop point jumps back to playStart and picks a new pitch
            // from 0.4 to 1 or from -1 to -0.4.
            if (currentSample >= playLoop) {
                channelAudioSource.timeSamples = playStart;
                channelAudioSource.pitch = pitchRandom.NextDouble() < 0.5 ? pitchRandom.Range(0.4f, 1) : pitchRandom.Range(-1, -0.4f);
                channelAudioSource.Play();
                currentSample = playStart;
            }
        }
        else {
            // Reverse playback uses a wider range, 0.2 to 1 or -1 to -0.2.
            if (currentSample <= playLoop) {
                channelAudioSource.timeSamples = playStart;
                channelAudioSource.pitch = pitchRandom.NextDouble() < 0.5 ? pitchRandom.Range(0.2f, 1) : pitchRandom.Range(-1, -0.2f);
                channelAudioSource.Play();
                currentSample = playStart;
            }
        }
    }

    void OnAudioFilterRead(float[] data, int channels) {
        // A longer block (a large DSP buffer or many speakers) gets a buffer its size.
        if (audioData.Length < data.Length) audioData = new float[data.Length];
        // The samples are copied, scaled, for the listeners. The output is zeroed so this source
        // itself stays silent.
        for (int i = 0; i < data.Length; i++) {
            audioData[i] = data[i] * volume;
            data[i] = 0;
        }

        // Sets the volume for the next block from the curve at the progress through the loop
        // window. For example, start 1000, loop 3000 and sample 2000 give 0.5. Reverse windows
        // also run 0 to 1 from start to loop point.
        volume = volumeCurve.Evaluate(Mathf.InverseLerp(playStart, playLoop, currentSample));
    }

    /// <summary>
    /// Zeroes the buffer so listeners do not repeat the last block.
    /// </summary>
    void ClearAudioData() {
        for (int i = 0; i < audioData.Length; i++) {
            audioData[i] = 0;
        }
    }
}
