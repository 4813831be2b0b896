/*
 * Wraps the Unity Input System in static queries for mouse, keyboard and gamepad, so callers such
 * as DialogueManager can poll one control without holding device references. Each query reads the
 * device's current instance and falls back to 0 or false when that device is not connected, so a
 * missing device reads as no input and callers need no null check. Queries come in two kinds: held
 * states (isPressed) stay true every frame a control is down, while edge states
 * (wasPressedThisFrame, wasReleasedThisFrame) are true for a single frame only. The AxisInput and
 * ButtonInput delegates let several queries be merged by the CombineResults helpers, for example
 * keyboard and gamepad movement into one axis.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Every member is static, so callers write InputManager.GetRMBDown() and so on instead of fetching
/// the instance through Manager.GetInstance; the base lifecycle hooks keep their empty defaults.
/// </summary>
public class InputManager : Manager
{
    /// <summary>
    /// Matches the float queries below (GetWASDX, GetLeftStickX, GetMouseDeltaX and the rest), so
    /// those method groups can be passed straight into CombineResultsSum, CombineResultsMax or
    /// CombineResultsMin.
    /// </summary>
    public delegate float AxisInput();
    /// <summary>
    /// Matches the bool queries below, so they can be passed into CombineButtonResultsOr or
    /// CombineButtonResultsAnd.
    /// </summary>
    public delegate bool ButtonInput();

    #region Base Methods

    #endregion

    #region Methods

    /// <summary>
    /// Lock state and visibility are set together, so locking hides the cursor and
    /// LockCursor(false) gives back a free, visible cursor.
    /// </summary>
    public static void LockCursor(bool locked = true)
    {
        Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !locked;
    }

    /// <summary>
    /// Calls each input once and adds the results, with no clamping: GetWASDX() returning 1 and
    /// GetLeftStickX() returning 15 give 16, and opposite inputs cancel out. An empty call returns
    /// 0.
    /// </summary>
    public static float CombineResultsSum(params AxisInput[] axisInputs)
    {
        float result = 0;

        foreach (AxisInput input in axisInputs)
        {
            result += input();
        }

        return result;
    }
    /// <summary>
    /// Keeps the largest value, e.g. inputs 1, -30 and 0 give 1; every delegate is still invoked.
    /// </summary>
    public static float CombineResultsMax(params AxisInput[] axisInputs)
    {
        // Starting at negative infinity lets the first input always replace it, so an empty call
        // returns negative infinity, not 0.
        float result = Mathf.NegativeInfinity;

        foreach (AxisInput input in axisInputs)
        {
            float inputResult = input();

            if (inputResult > result)
            {
                result = inputResult;
            }
        }

        return result;
    }
    /// <summary>
    /// Mirror of CombineResultsMax: keeps the smallest value, e.g. 1, -30 and 0 give -30.
    /// </summary>
    public static float CombineResultsMin(params AxisInput[] axisInputs)
    {
        // Starting at positive infinity means an empty call returns positive infinity.
        float result = Mathf.Infinity;

        foreach (AxisInput input in axisInputs)
        {
            float inputResult = input();

            if (inputResult < result)
            {
                result = inputResult;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns at the first true input, so the delegates after it are not invoked in that call; an
    /// empty call returns false.
    /// </summary>
    public static bool CombineButtonResultsOr(params ButtonInput[] buttonInputs)
    {
        foreach (ButtonInput input in buttonInputs)
        {
            if (input())
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Returns at the first false input, so the delegates after it are skipped; an empty call
    /// returns true.
    /// </summary>
    public static bool CombineButtonResultsAnd(params ButtonInput[] buttonInputs)
    {
        foreach (ButtonInput input in buttonInputs)
        {
            if (!input())
            {
                return false;
            }
        }

        return true;
    }

    #region Input Methods

    #region Mouse
    /// <summary>
    /// Get Mouse.Delta.x
    /// </summary>
    public static float GetMouseDeltaX()
    {
        // Starts at 0 so a missing mouse reads as no movement.
        var deltaMouse = 0.0f;

        // is the mouse connected?
        if (Mouse.current != null)
        {
            // delta is the pointer movement of the current frame, read raw and not multiplied by
            // Time.deltaTime.
            deltaMouse = Mouse.current.delta.x.ReadValue();
        }

        return deltaMouse;
    }

    /// <summary>
    /// Get Mouse.Delta.y
    /// </summary>
    public static float GetMouseDeltaY()
    {
        var deltaMouse = 0.0f;

        // is the mouse connected?
        if (Mouse.current != null)
        {
            deltaMouse = Mouse.current.delta.y.ReadValue();
        }

        return deltaMouse;
    }

    /// <summary>
    /// Was left mouse button pressed?
    /// </summary>
    public static bool GetLMBDown()
    {
        var wasPressed = false;

        // is the mouse connected?
        if (Mouse.current != null)
        {
            // True only on the frame the button goes down and not while it is held, so one click
            // gives one true.
            wasPressed = Mouse.current.leftButton.wasPressedThisFrame;
        }

        return wasPressed;
    }

    /// <summary>
    /// Was left mouse button released?
    /// </summary>
    public static bool GetLMBUp()
    {
        var wasReleased = false;

        // is the mouse connected?
        if (Mouse.current != null)
        {
            // Edge on release: true only on the frame the button comes back up.
            wasReleased = Mouse.current.leftButton.wasReleasedThisFrame;
        }

        return wasReleased;
    }

    /// <summary>
    /// Was right mouse button pressed?
    /// </summary>
    public static bool GetRMBDown()
    {
        var wasPressed = false;

        // is the mouse connected?
        if (Mouse.current != null)
        {
            // DialogueManager polls this to skip a subtitle line, and since it is true for a
            // single frame, one click skips at most one line.
            wasPressed = Mouse.current.rightButton.wasPressedThisFrame;
        }

        return wasPressed;
    }

    /// <summary>
    /// Was right mouse button released?
    /// </summary>
    public static bool GetRMBUp()
    {
        var wasReleased = false;

        // is the mouse connected?
        if (Mouse.current != null)
        {
            // Pairs with GetRMBDown to detect the end of a right-click.
            wasReleased = Mouse.current.rightButton.wasReleasedThisFrame;
        }

        return wasReleased;
    }

    /// <summary>
    /// Was middle mouse button pressed?
    /// </summary>
    public static bool GetMMBDown()
    {
        var wasPressed = false;

        // is the mouse connected?
        if (Mouse.current != null)
        {
            // One-frame press of the middle button (wheel click), not wheel scrolling.
            wasPressed = Mouse.current.middleButton.wasPressedThisFrame;
        }

        return wasPressed;
    }
    #endregion

    #region Keyboard

    /// <summary>
    /// Each key adds its own term, so W gives 1, S gives -1, and both or neither give 0; the result
    /// is always one of these three values, never in between.
    /// </summary>
    public static float GetWASDY()
    {
        float result = 0;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            if (kboard.wKey.isPressed)
                result += 1;
            if (kboard.sKey.isPressed)
                result -= 1;
        }

        return result;
    }

    /// <summary>
    /// Same scheme as GetWASDY on the horizontal axis: D gives +1 and A gives -1, so holding both
    /// gives 0.
    /// </summary>
    public static float GetWASDX()
    {
        float result = 0;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            if (kboard.dKey.isPressed)
                result += 1;
            if (kboard.aKey.isPressed)
                result -= 1;
        }

        return result;
    }

    /// <summary>
    /// Unlike GetWASDY, which reports a held key on every frame, the KeyDown queries are true only
    /// on the frame the key is pressed.
    /// </summary>
    public static bool GetWKeyDown()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.wKey.wasPressedThisFrame;
        }

        return result;
    }

    public static bool GetAKeyDown()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.aKey.wasPressedThisFrame;
        }

        return result;
    }

    public static bool GetSKeyDown()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.sKey.wasPressedThisFrame;
        }

        return result;
    }

    public static bool GetDKeyDown()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.dKey.wasPressedThisFrame;
        }

        return result;
    }

    /// <summary>
    /// Arrow keys are read as one-frame presses and are separate from the WASD queries.
    /// </summary>
    public static bool GetUpArrowDown()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.upArrowKey.wasPressedThisFrame;
        }

        return result;
    }

    public static bool GetLeftArrowDown()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.leftArrowKey.wasPressedThisFrame;
        }

        return result;
    }

    public static bool GetDownArrowDown()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.downArrowKey.wasPressedThisFrame;
        }

        return result;
    }

    public static bool GetRightArrowDown()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.rightArrowKey.wasPressedThisFrame;
        }

        return result;
    }

    /// <summary>
    /// Held state that stays true every frame Left Shift is down; the right Shift key is not read.
    /// </summary>
    public static bool GetLeftShift()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.leftShiftKey.isPressed;
        }

        return result;
    }

    /// <summary>
    /// Held state for the left Ctrl key only; the right Ctrl key is not read.
    /// </summary>
    public static bool GetLeftControl()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.leftCtrlKey.isPressed;
        }

        return result;
    }

    /// <summary>
    /// One-frame press, so holding Space does not fire again until it is released and pressed
    /// again.
    /// </summary>
    public static bool GetSpacebarDown()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.spaceKey.wasPressedThisFrame;
        }

        return result;
    }

    /// <summary>
    /// One-frame press of E, in the same style as the other KeyDown queries.
    /// </summary>
    public static bool GetEKeyDown()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.eKey.wasPressedThisFrame;
        }

        return result;
    }

    public static bool GetTabKeyDown()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            result = kboard.tabKey.wasPressedThisFrame;
        }

        return result;
    }

    public static bool GetEnterKeyDown()
    {
        bool result = false;

        var kboard = Keyboard.current;

        // is the keyboard connected?
        if (kboard != null)
        {
            // enterKey is the main Enter key; the numpad Enter is a separate Input System control
            // and is not read here.
            result = kboard.enterKey.wasPressedThisFrame;
        }

        return result;
    }

    #endregion

    #region Gamepad

    /// <summary>
    /// Stick axes read from -1 to 1 and are multiplied by 30, so full deflection gives ±30 and half
    /// deflection ±15.
    /// </summary>
    public static float GetRightStickX()
    {
        float result = 0;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.rightStick.x.ReadValue() * 30.0f;
        }

        return result;
    }

    /// <summary>
    /// Same ×30 scaling as GetRightStickX, on the vertical axis.
    /// </summary>
    public static float GetRightStickY()
    {
        float result = 0;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.rightStick.y.ReadValue() * 30.0f;
        }

        return result;
    }

    /// <summary>
    /// Press of the right stick itself (clicking it in), true on one frame only.
    /// </summary>
    public static bool GetRightStickDown()
    {
        bool result = false;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.rightStickButton.wasPressedThisFrame;
        }

        return result;
    }

    /// <summary>
    /// The left stick uses the same ×30 scaling, so it returns -30 to 30 while GetWASDX returns
    /// only -1 to 1; summing the two with CombineResultsSum gives the stick far more weight.
    /// </summary>
    public static float GetLeftStickX()
    {
        float result = 0;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.leftStick.x.ReadValue() * 30.0f;
        }

        return result;
    }

    public static float GetLeftStickY()
    {
        float result = 0;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.leftStick.y.ReadValue() * 30.0f;
        }

        return result;
    }

    /// <summary>
    /// squareButton is the Input System's name for the west face button, so this reads that button
    /// on any gamepad layout; it is a held state, true on every frame.
    /// </summary>
    public static bool GetSquareButton()
    {
        bool result = false;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.squareButton.isPressed;
        }

        return result;
    }

    /// <summary>
    /// circleButton is the east face button; this is a one-frame press, unlike the held square and
    /// triangle queries.
    /// </summary>
    public static bool GetCircleButtonDown()
    {
        bool result = false;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.circleButton.wasPressedThisFrame;
        }

        return result;
    }

    /// <summary>
    /// triangleButton is the north face button, read as a held state.
    /// </summary>
    public static bool GetTriangleButton()
    {
        bool result = false;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.triangleButton.isPressed;
        }

        return result;
    }

    /// <summary>
    /// Left bumper press edge; GetLBUp gives the matching release edge.
    /// </summary>
    public static bool GetLBDown()
    {
        bool result = false;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.leftShoulder.wasPressedThisFrame;
        }

        return result;
    }

    public static bool GetLBUp()
    {
        bool result = false;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.leftShoulder.wasReleasedThisFrame;
        }

        return result;
    }

    /// <summary>
    /// Right bumper press edge; GetRBUp gives the matching release edge.
    /// </summary>
    public static bool GetRBDown()
    {
        bool result = false;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.rightShoulder.wasPressedThisFrame;
        }

        return result;
    }

    public static bool GetRBUp()
    {
        bool result = false;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.rightShoulder.wasReleasedThisFrame;
        }

        return result;
    }

    /// <summary>
    /// The trigger is analog, but isPressed treats it as a button and is true while it is pushed
    /// past the Input System's press threshold.
    /// </summary>
    public static bool GetRT()
    {
        bool result = false;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.rightTrigger.isPressed;
        }

        return result;
    }

    /// <summary>
    /// crossButton is the south face button, read as a one-frame press.
    /// </summary>
    public static bool GetCrossButtonDown()
    {
        bool result = false;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            result = gamepad.crossButton.wasPressedThisFrame;
        }

        return result;
    }

    public static bool GetOptionsButtonDown()
    {
        bool result = false;

        var gamepad = Gamepad.current;

        // is the gamepad connected?
        if (gamepad != null)
        {
            // startButton is the control behind the Options button on PlayStation pads, which is
            // why the method name and the control differ.
            result = gamepad.startButton.wasPressedThisFrame;
        }

        return result;
    }
    #endregion

    #endregion

    #endregion
}
