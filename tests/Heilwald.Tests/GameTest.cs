using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a new run of the game: its own working directory (so Save/ starts empty),
/// the stand-in reset, the game's static state back to its initial values and the start's scenes registered
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Captured when the fields initialise, before the constructor moves into the temporary
    /// directory, so Dispose can go back.
    /// </summary>
    readonly string previousDirectory = Directory.GetCurrentDirectory();
    /// <summary>
    /// A new GUID per test, so no two tests ever share a Save/ folder.
    /// </summary>
    readonly string directory = Path.Combine(Path.GetTempPath(), "heilwald-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Directory.CreateDirectory(directory);
        Directory.SetCurrentDirectory(directory);
        // NewRun resets Host and the game's statics, so the scenes are registered only after it.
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
            // Static fields of an open generic type cannot be set through reflection, so those
            // types are skipped.
            if (type.IsGenericTypeDefinition) continue;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Constants and readonly statics are left alone. Null on a value-type field sets
                // its default, so bools become false and ints 0.
                if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, null);
            }
            if (type.TypeInitializer == null) continue;

            // Runs the static initialiser again (reflection refuses once a type is initialised)
            DynamicMethod initialiser = new DynamicMethod("Reinitialise", null, Type.EmptyTypes, type, true);
            ILGenerator il = initialiser.GetILGenerator();
            // This calls the static constructor directly, after the clear. A field declared as
            // "static bool x = true" is true again, and one with no initialiser stays null or
            // zero.
            il.Emit(OpCodes.Call, type.TypeInitializer);
            il.Emit(OpCodes.Ret);
            initialiser.Invoke(null, null);
        }
    }

    /// <summary>
    /// Loads a scene as the game does and runs its first frame
    /// </summary>
    protected static void Load(string scene, Action build = null)
    {
        if (build != null) Host.Scenes[scene] = build;
        // Cleared before the load, so no instance from the previous scene is still registered.
        Manager.ClearInstances();
        SceneManager.LoadScene(scene);
        // LoadScene completes on the next frame, so this step is the scene's first frame.
        Host.Step();
    }

    /// <summary>
    /// Presses a control for one frame and lets go, as the player would
    /// </summary>
    protected static void Press(ButtonControl control)
    {
        control.Press();
        // One frame held, so a was-pressed-this-frame check fires. The release frame lets a later
        // Press register again.
        Host.Step();
        control.Release();
        Host.Step();
    }

    /// <summary>
    /// Turns the player's view onto a point with one frame of mouse movement, as the player would
    /// </summary>
    protected static void LookAt(PlayerController player, Vector3 point)
    {
        Vector3 direction = point - player.cam.transform.position;
        // Yaw is measured from +z towards +x. Direction (1, 0, 1) gives 45°.
        float yaw = System.MathF.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        // Negated because a positive x rotation in Unity looks down. A point above the camera
        // gives a negative pitch.
        float pitch = -System.MathF.Atan2(direction.y, new Vector2(direction.x, direction.z).magnitude) * Mathf.Rad2Deg;
        float scale = player.lookSpeed * SettingsManager.sensitivity;
        float currentPitch = Mathf.DeltaAngle(0f, player.cam.transform.localEulerAngles.x);
        // DeltaAngle gives the shortest signed turn, so going from 350° to 10° is +20°, not -340°.
        // Dividing by the scale assumes one frame turns the view by delta × lookSpeed ×
        // sensitivity.
        Mouse.current.delta.Set(new Vector2(Mathf.DeltaAngle(player.transform.eulerAngles.y, yaw) / scale, (currentPitch - pitch) / scale));
        Host.Step();
        // Reset to zero, otherwise the same delta would keep turning the view every frame.
        Mouse.current.delta.Set(Vector2.zero);
        Host.Step();
    }

    /// <summary>
    /// Looks at the point and presses E
    /// </summary>
    protected static void Interact(PlayerController player, Vector3 point)
    {
        LookAt(player, point);
        Press(Keyboard.current.eKey);
    }

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    protected static string ActiveScene => SceneManager.GetActiveScene().name;

    public void Dispose()
    {
        Host.Reset();
        Directory.SetCurrentDirectory(previousDirectory);
        // The directory is left first, because the current working directory cannot be deleted on
        // every platform. The delete is recursive and takes Save/ with it.
        Directory.Delete(directory, true);
    }
}
