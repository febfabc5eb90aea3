/*
 * Runs a splash screen. It fades a blanker CanvasGroup out while raising the attached
 * AudioSource's volume to match, and holds for waitTime seconds. It then fades the blanker back in
 * while lowering the volume, and finally loads the next scene in build order.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class SplashScript : MonoBehaviour {
    public CanvasGroup blanker;
    public float fadeTime;
    public float waitTime;
    AudioSource audioSource;
	void Awake () {
        audioSource = GetComponent<AudioSource>();
	}

    void Start() {
        blanker.alpha = 1;
        StartCoroutine(Splash());
    }

    IEnumerator Splash() {
        audioSource.volume = 0;
        audioSource.Play();
        while (blanker.alpha > 0) {
            // Alpha falls by deltaTime/fadeTime each frame, so with fadeTime 2 the fade takes
            // about 2 seconds. Volume mirrors it as 1 - alpha.
            blanker.alpha -= Time.deltaTime * (1 / fadeTime);
            audioSource.volume = 1 - blanker.alpha;
            yield return null;
        }
        // The last step can overshoot past 0, so alpha and volume snap to their exact end values.
        blanker.alpha = 0;
        audioSource.volume = 1 - blanker.alpha;
        float currentTime = 0;

        while (currentTime < waitTime) {
            currentTime += Time.deltaTime;
            yield return null;
        }
        while (blanker.alpha < 1) {
            blanker.alpha += Time.deltaTime * (1 / fadeTime);
            audioSource.volume = 1 - blanker.alpha;
            yield return null;
        }
        blanker.alpha = 1;
        audioSource.volume = 1 - blanker.alpha;

        // Expects a scene after this one in the build list.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }

	void Update () {
	
	}
}
