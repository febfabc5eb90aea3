// The start: does the Unity player's part and no more. It registers the build list, loads the first
// scene and runs the frame loop, reading the player's keyboard, mouse and clicks from standard input
// and showing the screen on standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    const string PrefsFile = "playerprefs.txt";

    static readonly Dictionary<Text, string> shown = new Dictionary<Text, string>();
    static int errorsShown;

    public static int Main(string[] args)
    {
        PlayerPrefs.LoadFrom(PrefsFile);
        Scenes.Register(args.Length > 0 && args[0] == "palette");
        SceneManager.sceneLoaded += scene => Console.WriteLine("scene " + scene.name);
        SceneManager.LoadNow(0);
        ShowErrors();
        ShowTexts();

        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0 && !Run(words))
            {
                Console.Error.WriteLine("not understood: " + line);
            }
        }
        if (Application.quitRequested)
        {
            Console.WriteLine("quit");
        }
        PlayerPrefs.SaveTo(PrefsFile);
        return 0;
    }

    /// <summary>
    /// key NAME [frames], button N [frames], mouse DX DY [frames], click NAME, slide NAME VALUE,
    /// wait FRAMES. A held key or button is let go after its frames.
    /// </summary>
    static bool Run(string[] words)
    {
        switch (words[0])
        {
            case "key":
                if (words.Length < 2 || !Enum.TryParse(words[1], out KeyCode key))
                {
                    return false;
                }
                Input.SetKey(key, true);
                Frames(Count(words, 2));
                Input.SetKey(key, false);
                return true;
            case "button":
                if (words.Length < 2 || !int.TryParse(words[1], out int button) || button < 0 || button > 2)
                {
                    return false;
                }
                Input.SetMouseButton(button, true);
                Frames(Count(words, 2));
                Input.SetMouseButton(button, false);
                return true;
            case "mouse":
                if (words.Length < 3 || !Number(words[1], out float dx) || !Number(words[2], out float dy))
                {
                    return false;
                }
                Input.SetAxis("Mouse X", dx);
                Input.SetAxis("Mouse Y", dy);
                Frames(Count(words, 3));
                Input.SetAxis("Mouse X", 0);
                Input.SetAxis("Mouse Y", 0);
                return true;
            case "click":
                Button control = words.Length < 2 ? null : Find<Button>(words[1]);
                if (control == null)
                {
                    Console.Error.WriteLine("no control to click: " + (words.Length < 2 ? "" : words[1]));
                    return true;
                }
                control.onClick.Invoke();
                Frames(1);
                return true;
            case "slide":
                if (words.Length < 3 || !Number(words[2], out float value))
                {
                    return false;
                }
                Slider slider = Find<Slider>(words[1]);
                if (slider == null)
                {
                    Console.Error.WriteLine("no slider: " + words[1]);
                    return true;
                }
                slider.value = value;
                Frames(1);
                return true;
            case "wait":
                Frames(Count(words, 1));
                return true;
            default:
                return false;
        }
    }

    static bool Number(string word, out float value)
    {
        return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    static int Count(string[] words, int index)
    {
        return words.Length > index && int.TryParse(words[index], out int count) ? count : 1;
    }

    /// <summary>
    /// A UI control answers only while it is shown, the scene's event system is on and no shown
    /// canvas group that blocks raycasts lies over it (each scene's blanker or fader is full-screen,
    /// drawn last and holds no control).
    /// </summary>
    static T Find<T>(string name) where T : Component
    {
        GameObject go = GameObject.Find(name);
        if (go == null || GameObject.Find("EventSystem") == null)
        {
            return null;
        }
        foreach (CanvasGroup group in UnityEngine.Object.FindObjectsOfType<CanvasGroup>())
        {
            if (group.enabled && group.blocksRaycasts)
            {
                return null;
            }
        }
        return go.GetComponent<T>();
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count && !Application.quitRequested; i++)
        {
            Engine.RunFrame();
            ShowErrors();
            ShowTexts();
        }
    }

    /// <summary>Each script exception caught since the last frame, as the player writes it to its log.</summary>
    static void ShowErrors()
    {
        for (; errorsShown < Engine.Errors.Count; errorsShown++)
        {
            Console.Error.WriteLine(Engine.Errors[errorsShown]);
        }
    }

    /// <summary>Each shown UI text whose words changed since they were last printed.</summary>
    static void ShowTexts()
    {
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            if (!text.enabled || (shown.TryGetValue(text, out string last) && last == text.text))
            {
                continue;
            }
            shown[text] = text.text;
            Console.WriteLine(text.name + ": " + text.text);
        }
    }
}
