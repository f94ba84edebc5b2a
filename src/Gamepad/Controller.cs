using System;
using System.Collections.Generic;

namespace Shared.Gamepad
{
    /// <summary>
    /// Order follows SDL2's game controller button numbering, A = 0 through DpadRight = 14.
    /// ButtonMax (15) counts the buttons, and ButtonInvalid is -1. Do not reorder.
    /// </summary>
    public enum Button : sbyte
    {
        ButtonInvalid = -1,

        ButtonA,
        ButtonB,
        ButtonX,
        ButtonY,
        ButtonBack,
        ButtonGuide,
        ButtonStart,
        ButtonLeftstick,
        ButtonRightstick,
        ButtonLeftShoulder,
        ButtonRightShoulder,
        ButtonDpadUp,
        ButtonDpadDown,
        ButtonDpadLeft,
        ButtonDpadRight,

        ButtonMax,
    };

    /// <summary>
    /// None is 0, so default(StickDirection) means no nudge.
    /// </summary>
    public enum StickDirection
    {
        None,
        Left,
        Right,
        Up,
        Down
    };
    
    public enum Stick
    {
        LeftStick,
        RightStick
    };

    /// <summary>
    /// ControllerManager.IsNudged only asks for X or Y; None is never used there.
    /// </summary>
    public enum Axis
    {
        None,
        X,
        Y,
    };

    public delegate void ControllerAxisEvent(Controller controller, Stick stick, Axis axis, float value);
    public delegate void ControllerButtonEvent(Controller controller, ControllerButtonEventArgs args);
    public delegate void ControllerNudgedEvent(Controller controller, ControllerNudgedEventArgs args);

    public class ControllerButtonEventArgs : EventArgs
    {
        public ControllerButtonEventArgs(Button button)
        {
            Button = button;
        }

        public Button Button { get; }
        public bool Handled { get; set; }
    }

    public class ControllerNudgedEventArgs : EventArgs
    {
        public ControllerNudgedEventArgs(Stick stick, StickDirection direction)
        {
            Stick = stick;
            Direction = direction;
        }

        public Stick Stick { get; }
        public StickDirection Direction { get; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// One connected gamepad. SDL2Helper feeds it SDL's button and axis events; it keeps the held
    /// buttons and stick positions, and raises ButtonDown and Nudged.
    /// </summary>
    public class Controller
    {
        /// <summary>
        /// Stick positions run from -1 to 1. Inside this distance from the centre an axis counts as
        /// at rest.
        /// </summary>
        private const float DeadZone = 0.5f;

        private readonly HashSet<Button> m_HeldButtons = new HashSet<Button>();
        private readonly float[,] m_StickPositions = new float[2, 3];
        private readonly bool[] m_Nudged = new bool[2];

        public event ControllerButtonEvent ButtonDown;
        public event ControllerNudgedEvent Nudged;

        internal Controller(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// The SDL game controller, closed by SDL2Helper when the controller is removed.
        /// </summary>
        internal IntPtr Handle { get; }

        public void ClearState()
        {
            m_HeldButtons.Clear();
            Array.Clear(m_StickPositions);
            Array.Clear(m_Nudged);
        }

        public bool IsButtonDown(Button button)
        {
            return m_HeldButtons.Contains(button);
        }

        /// <summary>
        /// X points Left below zero and Right above; Y points Up below zero and Down above.
        /// </summary>
        public StickDirection GetStickDirection(Stick stick, Axis axis)
        {
            var position = m_StickPositions[(int)stick, (int)axis];

            if (Math.Abs(position) <= DeadZone)
            {
                return StickDirection.None;
            }

            if (axis == Axis.X)
            {
                return position < 0 ? StickDirection.Left : StickDirection.Right;
            }

            return position < 0 ? StickDirection.Up : StickDirection.Down;
        }

        internal void SetButton(Button button, bool isDown)
        {
            if (!isDown)
            {
                m_HeldButtons.Remove(button);
                return;
            }

            m_HeldButtons.Add(button);
            ButtonDown?.Invoke(this, new ControllerButtonEventArgs(button));
        }

        /// <summary>
        /// A stick leaving its rest raises Nudged once; it must come back to rest before the next.
        /// </summary>
        internal void SetAxis(Stick stick, Axis axis, float position)
        {
            m_StickPositions[(int)stick, (int)axis] = position;

            var direction = GetStickDirection(stick, axis);
            if (direction == StickDirection.None)
            {
                // Back at rest once the other axis is inside the dead zone too.
                var otherAxis = axis == Axis.X ? Axis.Y : Axis.X;
                if (GetStickDirection(stick, otherAxis) == StickDirection.None)
                {
                    m_Nudged[(int)stick] = false;
                }

                return;
            }

            if (!m_Nudged[(int)stick])
            {
                m_Nudged[(int)stick] = true;
                Nudged?.Invoke(this, new ControllerNudgedEventArgs(stick, direction));
            }
        }
    }
}
