/*
 * Drives four shader offsets on rotObjectRenderer's material from keyframe lists built in
 * Generate. Each list starts at a random value and climbs by 0.05 to 0.1 per step, so each offset
 * rises across the keys. Update samples all four at the same position, taken from the scene or the
 * word slot, and that position is chosen once per generation through sync.
 */
using UnityEngine;
using System.Collections.Generic;

public class ST_RotObject : SceneThing {
    public int minSteps;
    public int maxSteps;
    List<float> XOffsets = new List<float>();
    List<float> YOffsets = new List<float>();
    List<float> XClipOffsets = new List<float>();
    List<float> YClipOffsets = new List<float>();

    public Transform objTransform;
    bool sync;

    public MeshRenderer rotObjectRenderer;

    /// <summary>
    /// Stays off until StartThing enables it.
    /// </summary>
    void Awake() {
        enabled = false;
    }

    public override void Generate() {
        XOffsets.Clear();
        YOffsets.Clear();

        XClipOffsets.Clear();
        YClipOffsets.Clear();

        sync = channelRandom.NextDouble() < 0.5;

        // Truncating the float draw gives a whole step count, for example 4.7 becomes 4 steps.
        int numSteps = (int)channelRandom.Range(2, 6);
        float xSum = channelRandom.NextFloat();
        float ySum = channelRandom.NextFloat();
        float xClipSum = channelRandom.NextFloat();
        float yClipSum = channelRandom.NextFloat();
        // Each key adds a fresh increment to a running sum. For example, a start of 0.3 with steps
        // of 0.07 gives keys 0.37, 0.44 and 0.51.
        for (int i = 0; i < numSteps; i++) {
            xSum += channelRandom.Range(0.05f, 0.1f);
            ySum += channelRandom.Range(0.05f, 0.1f);
            xClipSum += channelRandom.Range(0.05f, 0.1f);
            yClipSum += channelRandom.Range(0.05f, 0.1f);
            XOffsets.Add(xSum);
            YOffsets.Add(ySum);
            XClipOffsets.Add(xClipSum);
            YClipOffsets.Add(yClipSum);
        }

        // _VScale is set once per generation and is not animated.
        rotObjectRenderer.material.SetFloat("_VScale", channelRandom.Range(0.1f, 0.5f));

        isGenerated = true;
    }

    public override void Reset() {

    }

    void Update() {
        if (!televisionChannel.paused) {
            // At pos 1 InterpolateArray returns the last key. After that, the next slot starts
            // back near the first key, so the offsets jump rather than drift.
            float pos = sync ? televisionScene.scenePositionNormalized : televisionScene.wordTimeNormalized;
            rotObjectRenderer.material.SetFloat("_XOffset", InterpolateArray(ref XOffsets, pos));
            rotObjectRenderer.material.SetFloat("_YOffset", InterpolateArray(ref YOffsets, pos));
            rotObjectRenderer.material.SetFloat("_XClipOffset", InterpolateArray(ref XClipOffsets, pos));
            rotObjectRenderer.material.SetFloat("_YClipOffset", InterpolateArray(ref YClipOffsets, pos));
        }
    }
}
