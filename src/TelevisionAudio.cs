/*
 * Plays one channel's sound at a television's position. Its AudioSource loops a one-second clip
 * with every sample set to 1, so multiplying by that clip in OnAudioFilterRead passes the
 * channel's audioData through unchanged. Place registers with the channel and starts playback.
 * Update eases volume toward 0.1 when layerMask geometry lies between the player camera and the
 * set, and toward 1 otherwise. DeActivate unregisters from the channel and returns the object to
 * the Pooler.
 */
using UnityEngine;

public class TelevisionAudio : MonoBehaviour {

    public AudioSource audioSource;
    TelevisionChannel audioChannel;
    public LayerMask layerMask;


    /// <summary>
    /// One clip is shared by every instance and is built by the first Awake. It holds 44100 samples
    /// at 44100 Hz.
    /// </summary>
    static AudioClip dummyClip;

    void Awake() {
        audioSource = GetComponent<AudioSource>();
        if (dummyClip == null) {
            dummyClip = AudioClip.Create("Dummy", 44100, 1, 44100, false);
            float[] samples = new float[dummyClip.samples];
            for (int i = 0; i < samples.Length; i++) {
                samples[i] = 1;
            }
            dummyClip.SetData(samples, 0);
        }
        audioSource.clip = dummyClip;
        audioSource.loop = true;
        audioSource.enabled = false;
    }

    void Start() {
        enabled = false;
        // Priorities from 129 to 254 rank these below the default of 128, because lower numbers
        // win.
        audioSource.priority = Random.Range(129, 255);
    }

    public void Place(Vector3 pos, TelevisionChannel channel) {
        audioChannel = channel;
        transform.position = pos;

        // Registering lets the channel know at least one set is listening, so its audio runs.
        audioChannel.AddActiveTelevision();
        audioSource.enabled = true;
        audioSource.loop = true;

        audioSource.Play();
        enabled = true;
    }

    void Update() {
        Vector3 rayDir = transform.position - Player.instance.playerCamera.transform.position;
        float targetScale;
        // Any layerMask hit on the line from the camera to the set counts as blocked.
        if (Physics.Raycast(Player.instance.playerCamera.transform.position, rayDir, rayDir.magnitude, layerMask)) {
            targetScale = 0.1f;
        }
        else {
            targetScale = 1;
        }

        // Volume moves at 3.33 per second, so going from 1 to 0.1 takes about 0.27 seconds.
        audioSource.volume = Mathf.MoveTowards(audioSource.volume, targetScale, Time.deltaTime * 3.33f);

    }

    /// <summary>
    /// Runs on Unity's audio thread and reads the buffer the channel's own filter last wrote.
    /// </summary>
    void OnAudioFilterRead(float[] data, int channels) {
        // A block longer than the channel's buffer grows it, as the channel itself does.
        if (audioChannel.audioData.Length < data.Length) audioChannel.audioData = new float[data.Length];
        // Each output sample takes the channel sample at the same index. Any extra channel samples
        // beyond data.Length are not used.
        for (int i = 0; i < data.Length; i++) {
            data[i] = audioChannel.audioData[i] * data[i];
        }
    }

    /// <summary>
    /// Unregisters first, so the channel stops its source when the last listener leaves.
    /// </summary>
    public void DeActivate() {
        audioChannel.RemoveActiveTelevision();
        audioSource.Stop();
        audioSource.enabled = false;
        Pooler.ReturnAudioSource(this);
        enabled = false;
    }
}
