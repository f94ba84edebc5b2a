using Shared.Gamepad;

namespace Shared.Helpers.SDL2
{
    /// <summary>
    /// Handler shapes for SDL2Helper.Controllers.OnAdded and OnRemoved, to which ControllerManager
    /// subscribes.
    /// </summary>
    public delegate void SDL2ControllerAdded(Controller controller);
    public delegate void SDL2ControllerRemoved(Controller controller);
}
