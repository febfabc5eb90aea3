/*
 * Runs the launcher screen. It forces a fixed-size window, builds a width-sorted list of screen
 * resolutions, and lets the player step through them and toggle fullscreen. It then saves the
 * choices to PlayerPrefs and loads the next scene in build order. Awake reads the saved fullscreen
 * flag and resolution, using the current screen size as the default, selects the matching entry
 * and fills the three labels. A CanvasGroup blanker fades in on Start and blocks input until it is
 * clear. Launch blocks input again, and FadeOut applies the resolution and then fullscreen, a few
 * frames apart, before changing scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LauncherScript : MonoBehaviour
{
    struct ScreenResolution
    {
        public int height;
        public int width;
        public string aspectRatio;
    }
    List<ScreenResolution> resolutions = new List<ScreenResolution>();
    public Vector2 launcherResolution;
    public float[] aspectRatios;
    public string[] aspectRatioNames;
    public Vector2[] customResolutions;
    ScreenResolution defaultResolution;

    int selectedResolution;
    bool fullscreen;

    public CanvasGroup blanker;
    public float fadeSpeed;

    public Text resolutionText;
    public Text aspectText;
    public Text fullscreenText;

    void Awake()
    {
        // The launcher size is saved under its own keys, then the window is resized to it,
        // windowed.
        PlayerPrefs.SetInt("LauncherWidth", (int)launcherResolution.x);
        PlayerPrefs.SetInt("LauncherHeight", (int)launcherResolution.y);
        Screen.SetResolution((int)launcherResolution.x, (int)launcherResolution.y, false);

        // With no saved value the default is 1, so the launcher starts on fullscreen.
        fullscreen = PlayerPrefs.GetInt("Fullscreen", 1) > 0;
        defaultResolution.width = PlayerPrefs.GetInt("ResolutionWidth", Screen.currentResolution.width);
        defaultResolution.height = PlayerPrefs.GetInt("ResolutionHeight", Screen.currentResolution.height);

        PopulateResolutionList();

        selectedResolution = 0;

        // If several entries match, the last one wins; if none match, the selection stays at 0,
        // the narrowest entry after sorting.
        for (int i = 0; i < resolutions.Count; i++)
        {
            if (defaultResolution.width == resolutions[i].width)
                if (defaultResolution.height == resolutions[i].height)
                    selectedResolution = i;
        }
        UpdateDisplay();
    }

    private void Start()
    {
        blanker.gameObject.SetActive(true);
        blanker.alpha = 1;
        blanker.blocksRaycasts = true;

        StartCoroutine(FadeIn());
    }


    void PopulateResolutionList()
    {
        ScreenResolution bigRes = new ScreenResolution();
        // Screen.resolutions lists each refresh rate separately, so sizes that differ only in
        // refresh rate become duplicate entries here.
        foreach (Resolution r in Screen.resolutions)
        {
            bigRes.width = r.width;
            bigRes.height = r.height;
            bigRes.aspectRatio = DetectAspectRatio(bigRes.width, bigRes.height);
            resolutions.Add(bigRes);
        }

        ScreenResolution toAdd = new ScreenResolution();
        foreach (Vector2 sr in customResolutions)
        {
            toAdd.width = (int)sr.x;
            toAdd.height = (int)sr.y;
            toAdd.aspectRatio = DetectAspectRatio(toAdd.width, toAdd.height);

            // A custom size is added only if it is strictly smaller than the current screen in
            // both width and height.
            if (toAdd.width < Screen.currentResolution.width)
                if (toAdd.height < Screen.currentResolution.height)
                    resolutions.Add(toAdd);
        }

        // Sorts by width only. List.Sort is not stable, so entries with equal widths can end up in
        // any order relative to each other.
        resolutions.Sort(delegate (ScreenResolution x, ScreenResolution y){

            return x.width.CompareTo(y.width);

        });
    }

    string DetectAspectRatio(int width, int height)
    {
        // The ratio is rounded to two decimals. For example, 1920x1080 gives 1.78, which matches
        // the first configured ratio within 0.02 of it. If nothing matches, the rounded number
        // itself, such as "1.78", becomes the label.
        float ratio = Mathf.Round((float)width / height * 100) / 100;

        for (int i = 0; i < aspectRatios.Length; i++)
        {
            if (Mathf.Abs(ratio - aspectRatios[i]) < 0.02f)
            {
                return aspectRatioNames[i];
            }
        }

        return ratio.ToString();
    }

    void UpdateDisplay()
    {
        // Indexes resolutions directly, so the list must not be empty.
        aspectText.text = resolutions[selectedResolution].aspectRatio;
        resolutionText.text = resolutions[selectedResolution].width.ToString() + " X " + resolutions[selectedResolution].height.ToString();
        fullscreenText.text = fullscreen ? "FULLSCREEN" : "WINDOWED";
    }

    public void ChangeResolution(int i)
    {
        // Clamped, so stepping past either end stays on the first or last entry.
        selectedResolution = Mathf.Clamp(selectedResolution + i, 0, resolutions.Count - 1);
        UpdateDisplay();
    }

    public void ToggleFullscreen()
    {
        fullscreen = !fullscreen;
        UpdateDisplay();
    }

    public void Launch()
    {
        // Blocks clicks on the buttons while the fade-out runs.
        blanker.blocksRaycasts = true;

        PlayerPrefs.SetInt("Fullscreen", fullscreen ? 1 : 0);
        PlayerPrefs.SetInt("ResolutionWidth", resolutions[selectedResolution].width);
        PlayerPrefs.SetInt("ResolutionHeight", resolutions[selectedResolution].height);

        StartCoroutine(FadeOut());
    }

    IEnumerator FadeIn()
    {
        while (blanker.alpha > 0)
        {
            // Alpha falls by fadeSpeed per second. With a fadeSpeed of 2, the fade takes about
            // half a second, and then it is set to exactly 0.
            blanker.alpha -= Time.deltaTime * fadeSpeed;
            yield return null;
        }

        blanker.alpha = 0;
        blanker.blocksRaycasts = false;
    }

    IEnumerator FadeOut()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        while (blanker.alpha < 1)
        {
            blanker.alpha += Time.deltaTime * fadeSpeed;
            yield return null;
        }

        blanker.alpha = 1;

        yield return null;
        yield return null;
        // The chosen size is applied windowed first, and fullscreen is set separately two frames
        // later. The empty frames between steps spread the screen changes across separate frames.
        Screen.SetResolution(resolutions[selectedResolution].width, resolutions[selectedResolution].height, false);
        yield return null;
        yield return null;
        Screen.fullScreen = fullscreen;
        yield return null;
        yield return null;

        // Loads the scene at the next build index after this one.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }
}
