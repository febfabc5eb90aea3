/*
 * Base for pooled objects that make up one television scene. Initialize binds a thing to its
 * scene, its channel and the channel's shared FastRandom, and places it pos units along the
 * channel's forward axis. StartThing then generates the thing on first use or Resets it
 * afterwards, moves it into place, zeroes currentTime and enables Update. StopThing parks it at
 * the pool position. ReturnToPool also clears isGenerated, so the next user generates it afresh.
 */
using UnityEngine;
using System.Collections.Generic;
using SharpNeatLib.Maths;

public class SceneThing : MonoBehaviour {

    public int poolIndex;
    public bool isTextThing;

    protected TelevisionChannel televisionChannel;
    protected TelevisionScene televisionScene;

    protected FastRandom channelRandom;

    protected bool isGenerated;

    protected float currentTime;

    protected Vector3 position;

    /// <summary>
    /// Disabled so Update does nothing until StartThing.
    /// </summary>
    void Awake() {
        enabled = false;
    }

    public void Initialize(TelevisionScene scene, int pos) {
        televisionScene = scene;
        televisionChannel = scene.televisionChannel;
        channelRandom = televisionChannel.channelRandom;
        // For example, pos 3 puts the thing 3 units in front of the channel's origin along its
        // forward axis.
        position = televisionChannel.position + televisionChannel.transform.forward * pos;
    }

    public virtual void Generate() {
    }

    public virtual void Reset() { }

    public void StartThing() {
        // Generate consumes channelRandom draws. A thing already generated only Resets, so
        // replaying a scene keeps the same look.
        if (!isGenerated) {
            Generate();
        }
        else {
            Reset();
        }
        transform.position = position;
        currentTime = 0;
        enabled = true;
    }

    public void StopThing() {
        transform.position = Pooler.poolPosition;
        enabled = false;
    }

    public void ReturnToPool() {
        StopThing();
        // isTextThing decides which of the two pools takes it back.
        if (isTextThing) {
            Pooler.ReturnSceneThingText(this);
        }
        else {
            Pooler.ReturnSceneThing(this);
        }
        isGenerated = false;
    }



    /// <summary>
    /// Maps normPos onto the segments between keys. With 4 keys and normPos 0.5, 3 × 0.5 = 1.5
    /// blends key 1 and key 2 at 0.5. The method expects normPos from 0 to 1 and at least one key.
    /// </summary>
    protected Vector2 InterpolateArray(ref List<Vector2> array, float normPos) {
        float lastStep = Mathf.Floor((array.Count - 1) * normPos);
        float nextStep = lastStep + 1;
        // The wrap only happens at normPos 1, where the blend weight is 0. It keeps the index
        // valid and returns the final key.
        if (nextStep == array.Count) {
            nextStep = 0;
        }
        float newNormPos = (array.Count - 1) * normPos - lastStep;
        return Vector2.Lerp(array[(int)lastStep], array[(int)nextStep], newNormPos);
    }

    /// <summary>
    /// Same stepping as the Vector2 form, blending with Vector3.Lerp.
    /// </summary>
    protected Vector3 InterpolateArray(ref List<Vector3> array, float normPos) {
        float lastStep = Mathf.Floor((array.Count - 1) * normPos);
        float nextStep = lastStep + 1;
        if (nextStep == array.Count) {
            nextStep = 0;
        }
        float newNormPos = (array.Count - 1) * normPos - lastStep;
        return Vector3.Lerp(array[(int)lastStep], array[(int)nextStep], newNormPos);
    }

    /// <summary>
    /// Same stepping again for float keys, blending with Mathf.Lerp.
    /// </summary>
    protected float InterpolateArray(ref List<float> array, float normPos) {
        float lastStep = Mathf.Floor((array.Count - 1) * normPos);
        float nextStep = lastStep + 1;
        if (nextStep == array.Count) {
            nextStep = 0;
        }
        float newNormPos = (array.Count - 1) * normPos - lastStep;
        return Mathf.Lerp(array[(int)lastStep], array[(int)nextStep], newNormPos);
    }
}
