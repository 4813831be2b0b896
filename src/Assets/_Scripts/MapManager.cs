/*
 * Moves the game between scenes behind a full-screen black fader. It handles single loads, a saved
 * set of additive scenes, transitions and quitting. The static methods reach the one MapManager
 * through instance, which MAwake sets, and run their fades as coroutines on it, so they need a
 * live manager in the scene. Each fade raises the fader's alpha and lowers AudioListener.volume
 * together over unscaled time, then calls ClearInstances, and only then loads or quits. Through
 * ISavable and ILoadable it writes the names of all loaded scenes except Base to the Map save and
 * loads them back additively.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MapManager : Manager, ISavable, ILoadable
{
    [Header("Fader")]
    public Image fader;

    /// <summary>
    /// Last MapManager to wake; every static entry point uses it to start coroutines and to reach
    /// the fader.
    /// </summary>
    private static MapManager instance;

    public string[] defaultMaps;

    public bool fadeInOnStart;

    public static string previousScene;

    protected override void MAwake()
    {
        instance = this;

        if (fader != null)
        {
            // The scene starts fully black, so a FadeIn that follows runs from alpha 1 and reveals
            // it.
            fader.color = Color.black;
        }

        if (fadeInOnStart)
        {
            FadeIn();
            // AudioListener.volume is global, so this restores the volume that an earlier fade-out
            // left at or near 0.
            AudioListener.volume = 1;
        }
    }

    protected override void MStart()
    {
        // Resets the time scale to normal speed, whatever an earlier scene set; the fades use
        // unscaled time and would run even at 0.
        Time.timeScale = 1;
    }

    public static void Reload(bool fade = true)
    {
        if (fade)
        {
            // InternalReload fades at 0.25 per second, so it takes about four seconds, twice as
            // long as the 0.5 default of Load.
            instance.StartCoroutine(InternalReload());
        }
        else
        {
            ClearInstances();
            // A single-mode load of Base replaces every scene that is currently loaded.
            SceneManager.LoadScene("Base");
        }
    }

    static void UnloadAll()
    {
        // Names are collected first because unloading while walking SceneManager by index would
        // shift the indices under the loop; Base is kept.
        List<string> loadedScenes = new List<string>();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            if (SceneManager.GetSceneAt(i).name != "Base") loadedScenes.Add(SceneManager.GetSceneAt(i).name);
        }
        foreach (string sceneName in loadedScenes)
        {
            SceneManager.UnloadScene(sceneName);
        }
    }

    static IEnumerator InternalReload()
    {
        // Fade to black before loading the scene
        float t = 0;
        while (t <= 1)
        {
            instance.fader.color = new Color(0, 0, 0, t);
            AudioListener.volume = 1 - t;
            t += Time.unscaledDeltaTime * 0.25f;
            yield return null;
        }

        ClearInstances();
        SceneManager.LoadScene("Base");
    }

    public static void LoadAsyncAdditive(string sceneName)
    {
        instance.StartCoroutine(InternalLoadAsyncAdditive(sceneName));
    }

    static IEnumerator InternalLoadAsyncAdditive(string sceneName)
    {
        // A scene that is already loaded is skipped, so repeated calls never add a second copy.
        if (SceneManager.GetSceneByName(sceneName).isLoaded)
        {
            yield break;
        }

        // The coroutine only waits for the load to finish; nothing runs after it.
        var loadAsync = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        while (!loadAsync.isDone)
        {
            yield return null;
        }
    }

    public static void UnloadAsync(string sceneName)
    {
        instance.StartCoroutine(InternalUnloadAsync(sceneName));
    }

    static IEnumerator InternalUnloadAsync(string sceneName)
    {
        if (!SceneManager.GetSceneByName(sceneName).isLoaded)
        {
            yield break;
        }

        var unloadAsync = SceneManager.UnloadSceneAsync(sceneName);
        while (!unloadAsync.isDone)
        {
            yield return null;
        }
    }

    public void NonStaticQuit()
    {
        StartCoroutine(InternalQuit());
    }

    public void NonStaticLoad(string map)
    {
        Load(map);
    }

    [DevConsole.Binding("Load")]
    public static void Load(string map, bool fade = true, float fadeSpeed = 0.5f)
    {
        if (fade)
        {
            instance.StartCoroutine(InternalLoad(map, fadeSpeed));
        }
        else
        {
            ClearInstances();
            SceneManager.LoadScene(map);
        }
    }

    public void NonStaticLoadSaved()
    {
        LoadSaved();
    }

    public static void LoadSaved(bool fade = true, float fadeSpeed = 0.5f)
    {
        // Save/Map.xml is the file SaveManager.Load reads for the name Map with no buffer; with no
        // such save the call does nothing.
        if (!System.IO.File.Exists("Save/Map.xml")) return;

        if (fade)
        {
            instance.StartCoroutine(InternalLoadSaved(fadeSpeed));
        }
        else
        {
            ClearInstances();
            // Saved scenes load additively, so they join whatever scenes are already open.
            SaveManager.Load(instance, "Map", "", false);
        }
    }

    public static void Transition(SceneTransitionObject transition, float fadeSpeed = 0.5f)
    {
        SceneTransition.currentTransition = transition;
        // Must run before Load, while the scene being left is still the active one.
        SetPreviousScene();
        Load("Transition_Lore", true, fadeSpeed);
    }

    public static void TransitionInstantly(SceneTransitionObject transition)
    {
        SceneTransition.currentTransition = transition;
        SetPreviousScene();
        Load("Transition_Lore", false);
    }

    public static void Transition(string transitionName, float fadeSpeed = 0.5f)
    {
        // The transition name goes into a save file rather than a static, and then the Transition
        // scene is loaded with a fade.
        SaveManager.Save(new SceneTransition.Emitter(transitionName), "");
        Load("Transition", true, fadeSpeed);
    }

    public void NonStaticTransition(string transitionName)
    {
        Transition(transitionName);
    }

    static IEnumerator InternalQuit()
    {
        // Fade to black before quitting
        float t = 0;
        while (t <= 1)
        {
            instance.fader.color = new Color(0, 0, 0, t);
            AudioListener.volume = 1 - t;
            // At a fixed speed of 0.5, the fade to black and silence takes about two seconds of
            // real time before the application quits.
            t += Time.unscaledDeltaTime * 0.5f;
            yield return null;
        }

        ClearInstances();

        Application.Quit();
    }

    static IEnumerator InternalLoad(string map, float fadeSpeed = 0.5f)
    {
        // Fade to black before loading the scene
        float t = 0;
        while (t <= 1)
        {
            instance.fader.color = new Color(0, 0, 0, t);
            AudioListener.volume = 1 - t;
            // With fadeSpeed 0.5 and frames of 0.02 seconds, t grows by 0.01 a frame and passes 1
            // after about 100 frames, which is two seconds.
            t += Time.unscaledDeltaTime * fadeSpeed;
            yield return null;
        }
        // The last pass ran with t at most 1, often a little under, so alpha and volume are forced
        // to their end values before the load.
        instance.fader.color = new Color(0, 0, 0, 1);
        AudioListener.volume = 0;

        ClearInstances();
        SceneManager.LoadScene(map);
    }

    static IEnumerator InternalLoadSaved(float fadeSpeed = 0.5f)
    {
        // Fade to black before loading the scene
        float t = 0;
        while (t <= 1)
        {
            instance.fader.color = new Color(0, 0, 0, t);
            AudioListener.volume = 1 - t;
            t += Time.unscaledDeltaTime * fadeSpeed;
            yield return null;
        }

        ClearInstances();
        // Loading the Map save calls ILoadable.Load below, which adds each saved scene additively.
        SaveManager.Load(instance, "Map", "", false);
    }

    static IEnumerator InternalFadeIn()
    {
        // Fade in from black
        float t = 1;
        while (t >= 0)
        {
            instance.fader.color = new Color(0, 0, 0, t);
            t -= Time.unscaledDeltaTime * 0.5f;
            yield return null;
        }
        // Clears the small alpha left by the last pass so that the fader ends fully transparent.
        instance.fader.color = new Color(0, 0, 0, 0);
    }

    public static void FadeIn()
    {
        instance.StartCoroutine(InternalFadeIn());
    }

    public static void Blackscreen()
    {
        instance.fader.color = new Color(0, 0, 0, 1);
    }

    public static void SetPreviousScene()
    {
        previousScene = SceneManager.GetActiveScene().name;
    }

    bool ISavable.Save(out SaveTree tree, out string name)
    {
        tree = new SaveTree();
        name = "Map";
        // Each open scene except Base becomes a branch named Scene, with the scene name as its
        // string value. Returning true means the file is always written.
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            if (SceneManager.GetSceneAt(i).name != "Base") tree.AddBranch(new SaveTreeBranch("Scene", SceneManager.GetSceneAt(i).name));
        }
        return true;
    }

    void ILoadable.Load(in SaveTree tree)
    {
        foreach (var branch in tree.GetBranches())
        {
            // Branch names are ignored; each value is cast back to the scene name, which
            // ReadBranches restores as a string from its recorded type.
            SceneManager.LoadScene((string)branch.value, LoadSceneMode.Additive);
        }
    }
}
