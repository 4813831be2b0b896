using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static GeneralPickup.PickupType;

public class PlayerTests : GameTest
{
    #region Scene

    /// <summary>
    /// An area with the managers, the in-game menu and the player
    /// </summary>
    static PlayerController Area(System.Action build = null)
    {
        // The build callback runs after the base scene, so added objects exist before the player
        // is looked up.
        Load("Ward", () => { GameScenes.Base(); build?.Invoke(); });
        return Find<PlayerController>();
    }

    static T Box<T>(string name, Vector3 position) where T : Component
    {
        T component = GameScenes.Add<T>(name);
        component.transform.position = position;
        component.gameObject.AddComponent<BoxCollider>();
        return component;
    }

    static Transform Spot(Vector3 position, float yaw)
    {
        Transform spot = new GameObject("Spot").transform;
        spot.position = position;
        spot.eulerAngles = new Vector3(0f, yaw, 0f);
        return spot;
    }

    /// <summary>
    /// Runs frames with what is held and gives the way the player went
    /// </summary>
    static Vector3 Walked(PlayerController player, float seconds = 1f)
    {
        Vector3 start = player.transform.position;
        Host.Run(seconds);
        return player.transform.position - start;
    }

    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < .01f, $"{expected} != {actual}");

    static float Yaw(Transform transform) => transform.eulerAngles.y;

    #endregion

    [Fact]
    public void J12_MovingAndLooking()
    {
        PlayerController player = Area();
        Keyboard keys = Keyboard.current;
        Gamepad pad = Gamepad.current;

        // W walks, shift runs, control crouches: slower, the camera lower, and quiet
        keys.wKey.Press();
        Near(new Vector3(0f, 0f, 5f), Walked(player));
        Assert.True(player.IsWalkingOrRunning);
        keys.leftShiftKey.Press();
        Near(new Vector3(0f, 0f, 10f), Walked(player));
        keys.leftCtrlKey.Press();
        // Shift is still held, so crouching overrides running: 2.5 is half the walk speed of 5,
        // and running doubles it to 10.
        Near(new Vector3(0f, 0f, 2.5f), Walked(player));
        Assert.True(player.IsMoving);
        Assert.False(player.IsWalkingOrRunning);
        Assert.True(player.cam.transform.localPosition.y < 1f);

        // canRun/canCrouch/canMove and Freeze stop what they name
        player.canRun = player.canCrouch = false;
        // Shift and control are still held but ignored, giving plain walk speed.
        Near(new Vector3(0f, 0f, 5f), Walked(player));
        player.Freeze(true);
        Near(Vector3.zero, Walked(player));
        Assert.False(player.IsMoving);
        player.Freeze(false);
        player.canMove = false;
        Near(Vector3.zero, Walked(player));
        // Flags are restored before the keys are released so the later sections start from
        // defaults.
        player.canMove = player.canRun = player.canCrouch = true;
        keys.wKey.Release();
        keys.leftShiftKey.Release();
        keys.leftCtrlKey.Release();

        // The left stick walks (a small push is a full step), RT runs, square crouches
        pad.leftStick.Set(new Vector2(.1f, 0f));
        // A .1 push already gives the full 5 units per second.
        Near(new Vector3(5f, 0f, 0f), Walked(player));
        pad.rightTrigger.Press();
        Near(new Vector3(10f, 0f, 0f), Walked(player));
        pad.squareButton.Press();
        Near(new Vector3(2.5f, 0f, 0f), Walked(player));
        pad.leftStick.Set(Vector2.zero);
        pad.rightTrigger.Release();
        pad.squareButton.Release();

        // The mouse and the right stick look, times the sensitivity setting
        player.handheldShakeIntensity = 0f;
        Find<MenuManager>().settingsManager.SetSensitivity(2f);
        Mouse.current.delta.Set(new Vector2(50f, -25f));
        // Each look input is held for exactly one frame before being reset.
        Host.Step();
        Mouse.current.delta.Set(Vector2.zero);
        pad.rightStick.Set(new Vector2(.5f, 0f));
        Host.Step();
        pad.rightStick.Set(Vector2.zero);
        // This frame has no look input, so the angles hold only if looking stops when input stops.
        Host.Step();
        // Yaw comes from mouse x and right stick x together; pitch from mouse y alone, since the
        // stick's y stays zero.
        Assert.Equal(13f, Yaw(player.transform), 2);
        Assert.Equal(5f, player.cam.transform.localEulerAngles.x, 2);

        // The handheld shake moves the camera
        player.handheldShakeFrequency = 100f;
        player.handheldShakeIntensity = 20f;
        Quaternion before = player.cam.transform.localRotation;
        Host.Step();
        Assert.True(Quaternion.Angle(before, player.cam.transform.localRotation) > 1f);

        // Teleport; gravity brings the player down to the ground
        player.Teleport(new Vector3(3f, 5f, 3f), 90f);
        Near(new Vector3(3f, 5f, 3f), player.transform.position);
        Assert.Equal(90f, Yaw(player.transform), 2);
        Host.Run(2f);
        Near(new Vector3(3f, 0f, 3f), player.transform.position);

        // Of inputs that all pull back, the largest is the one pulling least
        keys.sKey.Press();
        pad.leftStick.Set(new Vector2(0f, -.5f));
        Host.Step();
        // S reads -1 and the stick -.5; the result is -1, the input with the larger magnitude, not
        // the arithmetic maximum.
        Assert.Equal(-1f, InputManager.CombineResultsMax(InputManager.GetWASDY, InputManager.GetLeftStickY));
    }

    [Fact]
    public void J13_Items()
    {
        PlayerController player = Area(() => Box<GeneralPickup>("Anesthetics", new Vector3(0f, 1f, 2f)).prompt = "Take");
        InteractionManager interaction = Find<InteractionManager>();
        AudioSource audio = player.GetComponent<AudioSource>();

        LookAt(player, new Vector3(0f, 1f, 2f));
        Assert.Equal("Take", interaction.promptDisplay.text);
        Press(Keyboard.current.eKey);
        Assert.True(player.HasItem(Anesthetics));
        Assert.Null(Find<GeneralPickup>());
        Assert.Equal("", interaction.promptDisplay.text);
        Assert.Equal(new[] { player.pickUpSFX }, audio.oneShots);

        // The inventory holds each kind once: discarding one leaves the others
        player.PickUp(Crowbar);
        // Item kinds combine as flags.
        Assert.True(player.HasItem(Anesthetics | Crowbar));
        Assert.False(player.HasItem(Match));
        player.Discard(Anesthetics);
        Assert.False(player.HasItem(Anesthetics));
        Assert.True(player.HasItem(Crowbar));
        // One sound from the E pickup and one from PickUp(Crowbar); discarding adds none.
        Assert.Equal(2, audio.oneShots.Count);
    }

    [Fact]
    public void J14_Sitting()
    {
        Seat seat = null;
        PlayerController player = Area(() =>
        {
            seat = Box<Seat>("Chair", new Vector3(0f, .5f, 2f));
            seat.sittingTransform = Spot(new Vector3(0f, .5f, 2f), 180f);
        });

        Interact(player, seat.transform.position);
        Assert.True(player.IsSittingOrTransitioning());
        // Interacting only starts the transition; sitting is reached within the next second.
        Assert.False(player.IsSitting());
        Host.Run(1f);
        Assert.True(player.IsSitting());
        Near(new Vector3(0f, .5f, 2f), player.transform.position);
        Assert.Equal(180f, Yaw(player.transform), 2);

        // Seated, walking does nothing; a locked seat keeps the player; unlocked, circle gets up
        seat.locked = true;
        Keyboard.current.wKey.Press();
        Press(Keyboard.current.spaceKey);
        Near(Vector3.zero, Walked(player));
        Assert.True(player.IsSitting());
        Keyboard.current.wKey.Release();
        seat.locked = false;
        Press(Gamepad.current.circleButton);
        Assert.False(player.IsSittingOrTransitioning());
        // Getting up returns the player to where they stood before sitting, the origin.
        Near(Vector3.zero, player.transform.position);

        // GetUp from code, as NurseSabine does
        Interact(player, seat.transform.position);
        Host.Run(1f);
        Assert.True(player.IsSitting());
        player.GetUp();
        Assert.False(player.IsSitting());
        Near(Vector3.zero, player.transform.position);
    }

    [Fact]
    public void J15_CaughtLoopholeAnestheticsMenu()
    {
        PlayerController player = Area();
        MenuManager menu = Find<MenuManager>();
        GameObject inGameMenu = menu.layers.Find(x => x.name == "InGame").visuals;

        // Tab opens the in-game menu and stops time; ExitMenu resumes
        Press(Keyboard.current.tabKey);
        Assert.True(inGameMenu.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Keyboard.current.wKey.Press();
        // W stays held from here, so once time resumes the player walks at once.
        Near(Vector3.zero, Walked(player));
        menu.ExitMenu();
        Assert.False(inGameMenu.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Near(new Vector3(0f, 0f, 5f), Walked(player));
        Press(Gamepad.current.startButton);
        Assert.True(inGameMenu.activeSelf);
        // The menu is closed again so time runs for the steps below.
        menu.ExitMenu();

        player.PickUp(Anesthetics);
        player.UseAnesthetics();
        Assert.False(player.HasItem(Anesthetics));

        // The loophole draws the player in, whatever is pressed
        player.UseLoophole(Spot(new Vector3(4f, 1f, 4f), 90f));
        Host.Run(2f);
        Near(new Vector3(4f, 1f, 4f), player.transform.position);
        Assert.Equal(90f, Yaw(player.transform), 2);

        // Caught: the animation plays and the player has no control, brought to the catching position if given
        Keyboard.current.wKey.Release();
        player = Area();
        Animator animator = player.GetComponent<Animator>();
        player.Overwhelm("SauerCatch");
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("SauerCatch"));
        Keyboard.current.wKey.Press();
        // Mouse input is held too, yet the yaw must stay 0 while caught.
        Mouse.current.delta.Set(new Vector2(50f, 0f));
        Near(Vector3.zero, Walked(player));
        Assert.Equal(0f, Yaw(player.transform), 2);
        // A second catch replaces the first animation and moves the player to the given spot.
        player.Overwhelm("HeideltrautCatch", Spot(new Vector3(-4f, 0f, 4f), 270f));
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("HeideltrautCatch"));
        Near(new Vector3(-4f, 0f, 4f), player.transform.position);
        Assert.Equal(270f, Yaw(player.transform), 2);
    }
}
