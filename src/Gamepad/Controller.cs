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
}
