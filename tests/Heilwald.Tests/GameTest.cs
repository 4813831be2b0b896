using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a new run of the game: its own working directory (so Save/ starts empty),
/// the stand-in reset, the game's static state back to its initial values and the start's scenes registered
/// </summary>
public abstract class GameTest : IDisposable
{
    readonly string previousDirectory = Directory.GetCurrentDirectory();
    readonly string directory = Path.Combine(Path.GetTempPath(), "heilwald-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Directory.CreateDirectory(directory);
        Directory.SetCurrentDirectory(directory);
        NewRun();
        GameScenes.Register();
    }

    /// <summary>
    /// What a restart of the game does: nothing is left but the files under Save/
    /// </summary>
    protected static void NewRun()
    {
        Host.Reset();
        foreach (Type type in typeof(Manager).Assembly.GetTypes())
        {
            if (!type.IsGenericTypeDefinition) type.TypeInitializer?.Invoke(null, null);
        }
    }

    /// <summary>
    /// Loads a scene as the game does and runs its first frame
    /// </summary>
    protected static void Load(string scene, Action build = null)
    {
        if (build != null) Host.Scenes[scene] = build;
        SceneManager.LoadScene(scene);
        Host.Step();
    }

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    protected static string ActiveScene => SceneManager.GetActiveScene().name;

    public void Dispose()
    {
        Host.Reset();
        Directory.SetCurrentDirectory(previousDirectory);
        Directory.Delete(directory, true);
    }
}
