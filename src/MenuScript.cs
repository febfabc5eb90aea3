/*
 * Runs the game's menu flow and settings screens. Start collects the screen resolutions, and
 * StartMenu then loads the saved settings and fades in the main menu. Escape in Update opens the
 * menu through FadeToMenu, and StartGame returns to play through FadeToGame. Each transition is a
 * coroutine that fades the full-screen fader to opaque, swaps cameras, menus and cursor state
 * while the screen is covered, and then fades back. The isBusy flag blocks Escape while a
 * transition runs. Settings live in the current* fields, and PlayerPrefs holds them only after
 * ApplySettings saves them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MenuScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so other scripts can reach the menu without looking it up.
    /// </summary>
    public static MenuScript instance;

    /// <summary>
    /// Becomes true on the first FadeToMenu, so shader warmup runs only once.
    /// </summary>
    bool gameStarted;

    public bool inMenu;
    /// <summary>
    /// True while a fade coroutine runs. Update ignores Escape until it clears.
    /// </summary>
    bool isBusy;

    public Vector2[] customResolutions;

    public UnityEvent togglePause;
    public UnityEvent updateSettings;

    public float sceneFadeTime;
    public float menuFadeTime;

    //Assign
    public Camera menuCamera;
    public GameObject eventSystem;

    public GameObject fader;
    public CanvasGroup faderCanvasGroup;

    public GameObject mainMenu;
    public GameObject audiovisualMenu;
    public GameObject controlMenu;
    public GameObject background;
    public Text startGameText;

    //VOLUME
    public float currentVolume;
    public Text volumeText;
    public Slider volumeSlider;

    //FOV
    public float currentFov;
    public Text FovText;
    public Slider FovSlider;

    //VIDEO
    List<Vector2> resolutions = new List<Vector2>();
    int currentResolutionIndex;
    public Vector2 currentResolution;
    public Text resolutionText;

    public int fullscreen;
    public Text fullscreenText;
    public int fxaa;
    public Text fxaaText;
    /// <summary>
    /// msaa holds an index from 0 to 3 into this array and into msaaNames, so index 2 means 4
    /// samples and shows "4X".
    /// </summary>
    public int[] msaaValues = { 0, 2, 4, 8 };
    public int msaa;
    string[] msaaNames = { "OFF", "2X", "4X", "8X" };
    public Text msaaText;

    //MOUSE
    public float currentMouseSensitivity;
    public Text mouseSensitivityText;
    public Slider mouseSensitivitySlider;
    public float currentMouseSmoothing;
    public Text mouseSmoothingText;
    public Slider mouseSmoothingSlider;
    public int currentInvert;
    public Text invertText;
    public int currentHeadBob;
    public Text headBobText;

    //KEYBOARD
    public int currentKeyboard;
    string[] keyboardNames = { "QWERTY", "AZERTY", "NUMPAD" };
    string[] controlNames = { "W,A,S,D,SPACE", "Z,Q,S,D,SPACE", "NUMPAD 8,4,5,6,0" };
    public Text keyboardText;
    public Text controlsText;

    //BACKGROUND
    public Material backgroundMaterial;

    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // currentResolution is used as a scratch value here, and LoadSettings later overwrites it
        // with the saved size.
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            currentResolution.x = Screen.resolutions[i].width;
            currentResolution.y = Screen.resolutions[i].height;
            resolutions.Add(currentResolution);
        }

        fader.SetActive(true);
        // togglePause is invoked here, then again in FadeToGame and FadeToMenu, so its listeners
        // get alternating calls.
        togglePause?.Invoke();
    }

    public void StartMenu()
    {
        // LoadSettings finds the saved size in the resolutions list, so this needs Start to have
        // run first.
        LoadSettings();
        UpdateSettingsDisplay();
        StartCoroutine(StartSceneFade());
    }

    void Update()
    {
        // In the menu, the background shader is driven with real time, so it keeps animating
        // whatever Time.timeScale is.
        if (inMenu)
            backgroundMaterial.SetFloat("_TimeInput", Time.realtimeSinceStartup);
        else if (Input.anyKeyDown && !Application.isEditor)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        if (Input.GetKeyDown(KeyCode.Escape) && !inMenu && !isBusy)
        {
            StartCoroutine(FadeToMenu());
        }
    }

    IEnumerator StartSceneFade()
    {
        Time.timeScale = 1;
        inMenu = true;
        isBusy = true;
        // The menu is shown while the fader is still opaque, so it appears only as the fade
        // clears.
        ShowMainMenu();
        yield return null;
        // Saves and broadcasts the loaded settings, so listeners start with the same values the
        // menu shows.
        ApplySettings();
        // WaitForSeconds uses scaled time, which is why timeScale was set to 1 first.
        yield return new WaitForSeconds(0.25f);
        yield return StartCoroutine(ChangeFader(1, 0, sceneFadeTime));
        isBusy = false;
        if (!Application.isEditor)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    IEnumerator FadeToGame()
    {
        isBusy = true;
        // The screen is covered first, so the camera and menu swap below happens out of view.
        yield return StartCoroutine(ChangeFader(0, 1, menuFadeTime));

        yield return null;
        HideAllMenus();
        background.SetActive(false);

        if (!Application.isEditor)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        togglePause?.Invoke();
        Player.instance.playerCamera.enabled = true;
        if (WaterEffect.instance.enabled)
            WaterEffect.instance.waterCamera.enabled = true;
        yield return null;
        yield return StartCoroutine(ChangeFader(1, 0, menuFadeTime));
        // The event system and menu camera are turned off only after the fade-in, so the menu
        // stays rendered until it is hidden.
        eventSystem.SetActive(false);
        menuCamera.enabled = false;
        inMenu = false;
        isBusy = false;
    }

    IEnumerator FadeToMenu()
    {
        // inMenu is set before the first yield, so on the next frames Update stops relocking the
        // cursor and does not start a second FadeToMenu.
        inMenu = true;
        togglePause?.Invoke();
        isBusy = true;
        eventSystem.SetActive(true);
        menuCamera.enabled = true;
        yield return StartCoroutine(ChangeFader(0, 1, menuFadeTime));

        yield return null;
        ShowMainMenu();
        Player.instance.playerCamera.enabled = false;
        WaterEffect.instance.waterCamera.enabled = false;
        background.SetActive(true);
        if (!Application.isEditor)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        startGameText.text = "CONTINUE GAME";
        yield return null;
        if (!gameStarted)
        {
            // This runs while the fader is opaque, so any stall from warming every shader stays
            // hidden.
            Shader.WarmupAllShaders();
            gameStarted = true;
        }
        yield return StartCoroutine(ChangeFader(1, 0, menuFadeTime));
        isBusy = false;
    }

    IEnumerator EndSceneFade()
    {
        // The music fades over the same 1.25 seconds as the fader, and the game quits only after
        // both finish.
        MusicController.instance.TurnOff(1.25f);
        isBusy = true;
        yield return StartCoroutine(ChangeFader(0, 1, 1.25f));

        yield return null;
        Application.Quit();
    }

    IEnumerator ChangeFader(float alphaFrom, float alphaTo, float fadeTime)
    {
        fader.SetActive(true);
        faderCanvasGroup.alpha = alphaFrom;
        float progress = 0;
        while (progress < 1)
        {
            yield return null;
            // Progress advances by unscaled time divided by fadeTime. With fadeTime 0.5 at 60 fps,
            // that is about 0.033 per frame, so about 30 frames. Unscaled time lets the fade run
            // while the game is paused. Mathf.Lerp clamps progress, so overshooting 1 does no
            // harm.
            progress += Time.unscaledDeltaTime * (1 / fadeTime);
            faderCanvasGroup.alpha = Mathf.Lerp(alphaFrom, alphaTo, progress);
        }
        yield return null;
        // The final alpha is set exactly, after one more frame.
        faderCanvasGroup.alpha = alphaTo;

        // The fader stays active when it ends opaque, so it keeps covering the screen until a
        // later fade clears it.
        if (alphaTo == 0)
            fader.SetActive(false);
    }

    //MAIN MENU
    public void StartGame()
    {
        StartCoroutine(FadeToGame());
    }

    public void LoadSettings()
    {
        // The second argument of each read is the default used when no value has been saved yet.
        currentVolume = PlayerPrefs.GetFloat("Volume", 75);
        currentFov = PlayerPrefs.GetFloat("Fov", 90);
        currentResolution.x = PlayerPrefs.GetInt("ResolutionWidth", Screen.width);
        currentResolution.y = PlayerPrefs.GetInt("ResolutionHeight", Screen.height);
        // The saved size is matched against the list. If nothing matches, currentResolutionIndex
        // keeps its previous value.
        for (int i = 0; i < resolutions.Count; i++)
        {
            if (currentResolution.x == resolutions[i].x)
            {
                if (currentResolution.y == resolutions[i].y)
                {
                    currentResolutionIndex = i;
                }
            }
        }
        fullscreen = PlayerPrefs.GetInt("Fullscreen", 1);
        fxaa = PlayerPrefs.GetInt("Fxaa", 1);
        msaa = PlayerPrefs.GetInt("Msaa", 1);
        currentMouseSensitivity = PlayerPrefs.GetFloat("Sensitivity", 50);
        currentMouseSmoothing = PlayerPrefs.GetFloat("Smoothing", 75);
        currentInvert = PlayerPrefs.GetInt("Invert", 0);
        currentHeadBob = PlayerPrefs.GetInt("HeadBob", 1);
        currentKeyboard = PlayerPrefs.GetInt("Keyboard", 0);
    }

    public void SaveSettings()
    {
        PlayerPrefs.SetFloat("Volume", currentVolume);
        PlayerPrefs.SetFloat("Fov", currentFov);
        // Sizes are stored as whole pixel counts under the same keys that LoadSettings reads.
        PlayerPrefs.SetInt("ResolutionWidth", (int)currentResolution.x);
        PlayerPrefs.SetInt("ResolutionHeight", (int)currentResolution.y);
        PlayerPrefs.SetInt("Fullscreen", fullscreen);
        PlayerPrefs.SetInt("Fxaa", fxaa);
        PlayerPrefs.SetInt("Msaa", msaa);
        PlayerPrefs.SetFloat("Sensitivity", currentMouseSensitivity);
        PlayerPrefs.SetFloat("Smoothing", currentMouseSmoothing);
        PlayerPrefs.SetInt("Invert", currentInvert);
        PlayerPrefs.SetInt("HeadBob", currentHeadBob);
        PlayerPrefs.SetInt("Keyboard", currentKeyboard);
    }

    public void UpdateSettingsDisplay()
    {
        // Setting a slider's value may raise its change callback. Here that only writes the same
        // values again.
        volumeSlider.value = currentVolume;
        volumeText.text = currentVolume.ToString();
        SetVolume(currentVolume);

        FovSlider.value = currentFov;
        FovText.text = currentFov.ToString();

        resolutionText.text = currentResolution.x.ToString() + " X " + currentResolution.y.ToString();
        fullscreenText.text = fullscreen > 0 ? "FULLSCREEN" : "WINDOWED";
        fxaaText.text = fxaa > 0 ? "ON" : "OFF";
        msaaText.text = msaaNames[msaa];

        mouseSensitivitySlider.value = currentMouseSensitivity;
        mouseSensitivityText.text = currentMouseSensitivity.ToString();
        mouseSmoothingSlider.value = currentMouseSmoothing;
        mouseSmoothingText.text = currentMouseSmoothing.ToString();
        invertText.text = currentInvert > 0 ? "YES" : "NO";
        headBobText.text = currentHeadBob > 0 ? "ON" : "OFF";

        keyboardText.text = keyboardNames[currentKeyboard];
        controlsText.text = controlNames[currentKeyboard];
    }

    public void HideAllMenus()
    {
        mainMenu.SetActive(false);
        audiovisualMenu.SetActive(false);
        controlMenu.SetActive(false);
    }

    public void ShowMainMenu()
    {
        HideAllMenus();
        mainMenu.SetActive(true);
    }

    public void ShowAudiovisualMenu()
    {
        HideAllMenus();
        audiovisualMenu.SetActive(true);
    }
    public void ShowControlMenu()
    {
        HideAllMenus();
        controlMenu.SetActive(true);
    }

    public void Exit()
    {
        StartCoroutine(EndSceneFade());
    }

    /// <summary>
    /// Persists whatever is being edited, notifies updateSettings listeners to apply it, and
    /// returns to the main menu.
    /// </summary>
    public void ApplySettings()
    {
        SaveSettings();
        UpdateSettingsDisplay();
        updateSettings?.Invoke();
        ShowMainMenu();
    }

    /// <summary>
    /// Throws away unsaved edits by reloading the last saved values from PlayerPrefs.
    /// </summary>
    public void ResetSettings()
    {
        ShowMainMenu();

        LoadSettings();
        UpdateSettingsDisplay();
    }

    //VOLUME
    public void ChangeVolume(float v)
    {
        // Volume is the one slider that takes effect at once. The other sliders only update their
        // field and label until ApplySettings.
        currentVolume = v;
        SetVolume(currentVolume);
        volumeText.text = v.ToString();
    }

    //FOV
    public void ChangeFov(float v)
    {
        currentFov = v;
        FovText.text = v.ToString();
    }

    //VIDEO
    public void ChangeResolution(int direction)
    {
        // Stops at the ends of the list and does not wrap. From index 0, a direction of -1 stays
        // at 0.
        currentResolutionIndex = Mathf.Clamp(currentResolutionIndex + direction, 0, resolutions.Count - 1);
        currentResolution.x = resolutions[currentResolutionIndex].x;
        currentResolution.y = resolutions[currentResolutionIndex].y;
        UpdateSettingsDisplay();
    }

    public void ChangeFullscreen()
    {
        // Subtracting from 1 flips 0 to 1 and 1 to 0. The other on/off settings use the same
        // toggle.
        fullscreen = 1 - fullscreen;
        UpdateSettingsDisplay();
    }

    public void ChangeFXAA()
    {
        fxaa = 1 - fxaa;
        UpdateSettingsDisplay();
    }

    public void ChangeMSAA(int direction)
    {
        // The range 0 to 3 matches the four entries in msaaValues and msaaNames.
        msaa = Mathf.Clamp(msaa + direction, 0, 3);
        UpdateSettingsDisplay();
    }

    //MOUSE
    public void ChangeSensitivity(float v)
    {
        currentMouseSensitivity = v;
        mouseSensitivityText.text = v.ToString();
    }

    public void ChangeSmoothing(float v)
    {
        currentMouseSmoothing = v;
        mouseSmoothingText.text = v.ToString();
    }

    public void ChangeInvert()
    {
        currentInvert = 1 - currentInvert;
        UpdateSettingsDisplay();
    }

    public void ChangeHeadBob()
    {
        currentHeadBob = 1 - currentHeadBob;
        UpdateSettingsDisplay();
    }

    //KEYBOARD
    public void ChangeKeyboard(int direction)
    {
        // The range 0 to 2 matches the three layouts in keyboardNames and controlNames.
        currentKeyboard = Mathf.Clamp(currentKeyboard + direction, 0, 2);
        UpdateSettingsDisplay();
    }

    //FUNCTIONS
    public void SetVolume(float v)
    {
        v /= 100;
        // Converts the 0 to 100 slider value into a curved gain, with the exponent log base 4 of
        // 10, about 1.66. A value of 50 gives about 0.32, 75 gives about 0.62, and 100 gives 1.
        AudioListener.volume = Mathf.Pow(Mathf.Clamp01(v), Mathf.Log(10, 4));
    }
}
