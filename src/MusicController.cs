/*
 * Plays one looping, randomly chosen clip on each AudioSource, each at a random pitch. At random
 * intervals, it fades one source to silence, swaps its clip and fades it back up. Mixer snapshots
 * switch between indoor, outdoor and off. The fade state is static, so it is shared across
 * instances and outlives this component. Timing uses real and unscaled time, so it is unaffected
 * by pausing.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class MusicController : MonoBehaviour
{
    public static MusicController instance;

    public AudioMixerSnapshot indoorSnapshot;
    public AudioMixerSnapshot outdoorSnapShot;
    public AudioMixerSnapshot offSnapshot;

    public AudioClip[] audioClips;
    public AudioSource[] audioSources;
    /// <summary>
    /// Holds the clip index each source is playing, so no two sources pick the same clip.
    /// </summary>
    static int[] audioClipIndexes;
    static float[] playTime;
    static float[] fadeTime;

    static bool fading;
    /// <summary>
    /// A realtimeSinceStartup value after which the next fade cycle may start.
    /// </summary>
    static float nextChange;
    static float fadeTarget;
    /// <summary>
    /// The index of the source being faded.
    /// </summary>
    static int fader;
    static float fadeSpeed;

    public float minFadeSpeed;
    public float maxFadeSpeed;
    public float minLength;
    public float maxLength;

    public float minPitch;
    public float maxPitch;

    static bool isOff;

    private void Awake()
    {
        instance = this;
        // Reset here because static state outlives the instance, for example across scene reloads.
        isOff = false;
        audioClipIndexes = new int[audioSources.Length];
    }

    void Start()
    {
        for (int i = 0; i < audioSources.Length; i++)
        {
            audioSources[i].loop = true;
            SetRandomAudioClip(i);
            audioSources[i].Play();
        }

        SetNextChange();
        outdoorSnapShot.TransitionTo(3f);
    }

    // Update is called once per frame
    void Update()
    {
        //Periodic audiosource volume fade
        if (Time.realtimeSinceStartup > nextChange)
        {
            // Starts a cycle on a random source with a target of 0. If a fade is already running
            // when the time passes, the deadline is pushed back instead.
            if (!fading)
            {
                fader = Random.Range(0, audioSources.Length);
                fading = true;
                fadeTarget = 0;
                fadeSpeed = Random.Range(minFadeSpeed, maxFadeSpeed);
            }
            else
            {
                SetNextChange();
            }
        }

        if (fading)
        {
            if (audioSources[fader].volume != fadeTarget)
            {
                // MoveTowards moves by up to fadeSpeed per second. At a speed of 0.5, a source at
                // volume 1 takes 2 seconds to reach 0. It lands exactly on the target, so the !=
                // check ends the fade.
                audioSources[fader].volume = Mathf.MoveTowards(audioSources[fader].volume, fadeTarget, fadeSpeed * Time.unscaledDeltaTime);
            }
            else
            {
                if (fadeTarget == 0)
                {
                    // At silence, the clip is swapped and the fade reverses toward 1. Once volume
                    // 1 is reached, the cycle ends and the next one is scheduled.
                    SetRandomAudioClip(fader);
                    audioSources[fader].Play();
                    fadeTarget = 1;
                }
                else
                {
                    fading = false;
                    SetNextChange();
                }
            }
        }
    }

    void SetNextChange()
    {
        nextChange = Time.realtimeSinceStartup + Random.Range(minLength, maxLength);
    }

    void SetRandomAudioClip(int audioSourceIndex)
    {
        int index = 0;
        bool valid = false;
        do
        {
            valid = true;
            index = Random.Range(0, audioClips.Length);
            // Rerolls until no source, including this one, already uses the index, so a source
            // never gets its current clip again.
            for (int i = 0; i < audioClipIndexes.Length; i++)
            {
                if (index == audioClipIndexes[i])
                {
                    valid = false;
                }
            }
        } while (!valid);

        audioClipIndexes[audioSourceIndex] = index;
        audioSources[audioSourceIndex].clip = audioClips[index];
        audioSources[audioSourceIndex].pitch = Random.Range(minPitch, maxPitch);
    }

    public void SetIndoor()
    {
        if (!isOff)
        {
            indoorSnapshot.TransitionTo(0.5f);
        }
    }
    public void SetOutdoor()
    {
        if (!isOff)
        {
            outdoorSnapShot.TransitionTo(0.5f);
        }
    }

    public void TurnOff(float fadeTime)
    {
        Time.timeScale = 1;
        // isOff stops SetIndoor and SetOutdoor from overriding the off snapshot while it fades.
        isOff = true;
        offSnapshot.TransitionTo(fadeTime);
    }
}
