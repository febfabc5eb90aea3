using UnityEngine;

public class ChannelAudio : MonoBehaviour
{
    public AudioSource audioSource;
    public float[] audioData = new float[2048];

    public void Initialize()
    {
        audioSource = GetComponent<AudioSource>();
        Disable();
    }

    public void Enable()
    {
        enabled = true;
        audioSource.enabled = true;
    }

    public void Disable()
    {
        enabled = false;
        audioSource.enabled = false;
    }

    /// <summary>
    /// Runs on the audio thread: copies each buffer into audioData, then zeroes it so the source
    /// plays silent.
    /// </summary>
    void OnAudioFilterRead(float[] data, int channels)
    {
        // A longer block (a large DSP buffer or many speakers) gets a buffer its size.
        if (audioData.Length < data.Length) audioData = new float[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            audioData[i] = data[i];
            data[i] = 0;
        }
    }
}
