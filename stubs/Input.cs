// A stand-in for Unity's Input System package, written for this project; not Unity's code.
// The devices always exist. The host presses and releases buttons and sets stick/mouse-delta
// values with stand-in-only methods; a change takes effect at the next frame's input phase.

using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl<TValue> where TValue : struct
    {
        public abstract TValue ReadValue();

        // Applies what the host changed since the last frame.
        internal abstract void BeginFrame();
    }

    /// <summary>
    /// Only these fourteen keys exist here, while the Input System's Keyboard has a control for
    /// every key.
    /// </summary>
    public class Keyboard
    {
        public static Keyboard current => InputState.s_Keyboard;

        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl eKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl tabKey { get; } = new KeyControl();
        public KeyControl enterKey { get; } = new KeyControl();
        public KeyControl leftShiftKey { get; } = new KeyControl();
        public KeyControl leftCtrlKey { get; } = new KeyControl();
        public KeyControl upArrowKey { get; } = new KeyControl();
        public KeyControl downArrowKey { get; } = new KeyControl();
        public KeyControl leftArrowKey { get; } = new KeyControl();
        public KeyControl rightArrowKey { get; } = new KeyControl();

        internal IEnumerable<ButtonControl> Controls()
        {
            return new ButtonControl[]
            {
                aKey, dKey, eKey, sKey, wKey, spaceKey, tabKey, enterKey, leftShiftKey, leftCtrlKey,
                upArrowKey, downArrowKey, leftArrowKey, rightArrowKey,
            };
        }
    }

    public class Pointer
    {
        public DeltaControl delta { get; } = new DeltaControl();
    }

    public class Mouse : Pointer
    {
        public static Mouse current => InputState.s_Mouse;

        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
    }

    public class Gamepad
    {
        public static Gamepad current => InputState.s_Gamepad;

        public ButtonControl crossButton { get; } = new ButtonControl();
        public ButtonControl circleButton { get; } = new ButtonControl();
        public ButtonControl squareButton { get; } = new ButtonControl();
        public ButtonControl triangleButton { get; } = new ButtonControl();
        public ButtonControl leftShoulder { get; } = new ButtonControl();
        public ButtonControl rightShoulder { get; } = new ButtonControl();
        public ButtonControl rightTrigger { get; } = new ButtonControl();
        public ButtonControl rightStickButton { get; } = new ButtonControl();
        public ButtonControl startButton { get; } = new ButtonControl();
        public StickControl leftStick { get; } = new StickControl();
        public StickControl rightStick { get; } = new StickControl();

        internal IEnumerable<ButtonControl> Controls()
        {
            return new ButtonControl[]
            {
                crossButton, circleButton, squareButton, triangleButton, leftShoulder, rightShoulder,
                rightTrigger, rightStickButton, startButton,
            };
        }
    }

    // Stand-in internals: the current devices and the per-frame input phase.
    internal static class InputState
    {
        /// <summary>
        /// These devices are never null here. In the Input System, Keyboard.current, Mouse.current
        /// and Gamepad.current are null while no such device is connected.
        /// </summary>
        internal static Keyboard s_Keyboard = new Keyboard();
        internal static Mouse s_Mouse = new Mouse();
        internal static Gamepad s_Gamepad = new Gamepad();

        internal static void BeginFrame()
        {
            foreach (ButtonControl control in s_Keyboard.Controls())
            {
                control.BeginFrame();
            }
            s_Mouse.leftButton.BeginFrame();
            s_Mouse.rightButton.BeginFrame();
            s_Mouse.middleButton.BeginFrame();
            s_Mouse.delta.BeginFrame();
            foreach (ButtonControl control in s_Gamepad.Controls())
            {
                control.BeginFrame();
            }
            s_Gamepad.leftStick.BeginFrame();
            s_Gamepad.rightStick.BeginFrame();
        }

        internal static void Reset()
        {
            s_Keyboard = new Keyboard();
            s_Mouse = new Mouse();
            s_Gamepad = new Gamepad();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float m_Value;
        internal float m_PendingValue;

        public override float ReadValue() => m_Value;

        internal override void BeginFrame()
        {
            m_Value = m_PendingValue;
        }
    }

    public class ButtonControl : AxisControl
    {
        private bool m_Pressed;
        private bool m_PendingPressed;
        private bool m_PressEvent;
        private bool m_ReleaseEvent;

        public bool isPressed { get; private set; }

        public bool wasPressedThisFrame { get; private set; }

        public bool wasReleasedThisFrame { get; private set; }

        /// <summary>
        /// This always reads exactly 0 or 1. In the Input System, a button such as a gamepad
        /// trigger reads its analog value between those two.
        /// </summary>
        public override float ReadValue() => isPressed ? 1f : 0f;

        // Stand-in only: the button goes down at the next frame (wasPressedThisFrame for that frame).
        public void Press()
        {
            if (!m_PendingPressed)
            {
                m_PendingPressed = true;
                m_PressEvent = true;
            }
        }

        // Stand-in only: the button goes up at the next frame (wasReleasedThisFrame for that frame).
        // Press() then Release() before a frame gives a click: pressed and released that frame.
        public void Release()
        {
            if (m_PendingPressed)
            {
                m_PendingPressed = false;
                m_ReleaseEvent = true;
            }
        }

        internal override void BeginFrame()
        {
            m_Pressed = m_PendingPressed;
            isPressed = m_Pressed;
            wasPressedThisFrame = m_PressEvent;
            wasReleasedThisFrame = m_ReleaseEvent;
            m_PressEvent = false;
            m_ReleaseEvent = false;
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; } = new AxisControl();

        public AxisControl y { get; } = new AxisControl();

        public override Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());

        // Stand-in only: the value from the next frame on, until set again.
        public void Set(Vector2 value)
        {
            x.m_PendingValue = value.x;
            y.m_PendingValue = value.y;
        }

        internal override void BeginFrame()
        {
            x.BeginFrame();
            y.BeginFrame();
        }
    }

    public class StickControl : Vector2Control
    {
    }

    /// <summary>
    /// The value is kept across frames until set again. The Input System's mouse delta goes back to
    /// zero each frame in which there is no new motion.
    /// </summary>
    public class DeltaControl : Vector2Control
    {
    }
}

namespace UnityEngine.InputSystem.UI
{
    // Exists so that `using UnityEngine.InputSystem.UI;` compiles; the stand-in has nothing here.
    internal static class InputSystemUIPlaceholder
    {
    }
}

namespace UnityEngine.PlayerLoop
{
    // Exists so that `using UnityEngine.PlayerLoop;` compiles; the stand-in has nothing here.
    internal static class PlayerLoopPlaceholder
    {
    }
}
