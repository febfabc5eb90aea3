// Test helpers: drive frames and input through the engine stand-in, as the host does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("ByName", "Tests")]

/// <summary>
/// Runs a class's tests in the order of their names, since they share one scene; and the classes in
/// the order of their names, so the Game scene is first loaded by GameTests: the scripts' statics
/// stay across scene loads, and the game loads that scene once in a run.
/// </summary>
public sealed class ByName : ITestCaseOrderer, ITestCollectionOrderer
{
    public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
    {
        return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }

    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
    {
        return testCollections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
    }
}

public static class Play
{
    /// <summary>An empty player with the host's build list, or with the given scenes only.</summary>
    public static void Start(bool palette)
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        Screen.SetResolution(1920, 1080, true);
        Scenes.Register(palette);
    }

    public static void Frames(int count)
    {
        Engine.RunFrames(count);
    }

    /// <summary>Runs frames until the condition holds; false if it never did within max frames.</summary>
    public static bool Until(Func<bool> condition, int max)
    {
        for (int i = 0; i < max; i++)
        {
            if (condition())
            {
                return true;
            }
            Engine.RunFrame();
        }
        return condition();
    }

    public static void Hold(KeyCode key, int frames)
    {
        Input.SetKey(key, true);
        Frames(frames);
        Input.SetKey(key, false);
        Frames(1);
    }

    public static void Click(string name)
    {
        GameObject control = GameObject.Find(name);
        Assert.True(control != null, "no shown control " + name);
        control.GetComponent<Button>().onClick.Invoke();
        Frames(1);
    }

    public static string Text(string name)
    {
        return GameObject.Find(name).GetComponent<Text>().text;
    }

    public static string Scene
    {
        get { return SceneManager.GetActiveScene().name; }
    }

    public static void NoErrors()
    {
        Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors));
    }
}
