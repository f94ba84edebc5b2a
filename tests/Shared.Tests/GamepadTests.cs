/*
 * Tests controller handling end to end through SDL's virtual joystick. SDL2Helper is initialised,
 * its shared Controllers collection reports the attached device, and button and axis changes are
 * then fed in. Each change is followed by SDL2Helper.DoMessageLoop, so the controller has
 * processed it before events and state are checked. Detaching the device must raise OnRemoved for
 * the same controller that OnAdded reported.
 */
using System.Collections.Generic;
using SDL2;
using Shared.Gamepad;
using Shared.Helpers.SDL2;
using Xunit;

namespace Shared.Tests
{
    /// <summary>
    /// Drives SDL's virtual game controller, so no device is needed.
    /// </summary>
    public class GamepadTests
    {
        [Fact]
        public void VirtualControllerRaisesButtonsAndOneNudge()
        {
            Assert.True(SDL2Helper.Initialize());
            var added = new List<Controller>();
            var removed = new List<Controller>();
            SDL2Helper.Controllers.OnAdded += added.Add;
            SDL2Helper.Controllers.OnRemoved += removed.Add;

            // In SDL2 the arguments after the type are the axis, button and hat counts: 6 axes, 15
            // buttons and no hats, enough for every game controller axis and button used below.
            var deviceIndex = SDL.SDL_JoystickAttachVirtual((int)SDL.SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMECONTROLLER, 6, 15, 0);
            var joystick = SDL.SDL_JoystickOpen(deviceIndex);
            // The device only shows up as a Controller once the message loop has run, and
            // Assert.Single also fails if it were reported twice.
            SDL2Helper.DoMessageLoop();
            var controller = Assert.Single(added);

            var buttons = new List<Button>();
            var nudges = new List<(Stick, StickDirection)>();
            controller.ButtonDown += (c, args) => buttons.Add(args.Button);
            controller.Nudged += (c, args) => nudges.Add((args.Stick, args.Direction));

            SDL.SDL_JoystickSetVirtualButton(joystick, (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A, 1);
            // Two left pushes in a row, -30000 then -32000, each in its own loop pass. Only the
            // first changes the stick's direction, so exactly one nudge must result.
            SDL.SDL_JoystickSetVirtualAxis(joystick, (int)SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTX, -30000);
            SDL2Helper.DoMessageLoop();
            SDL.SDL_JoystickSetVirtualAxis(joystick, (int)SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTX, -32000);
            SDL2Helper.DoMessageLoop();

            Assert.Equal(new[] { Button.ButtonA }, buttons);
            Assert.True(controller.IsButtonDown(Button.ButtonA));
            // One entry, although the axis was moved twice while held left. A nudge fires on a
            // change of direction, not on every axis event.
            Assert.Equal(new[] { (Stick.LeftStick, StickDirection.Left) }, nudges);
            Assert.Equal(StickDirection.Left, controller.GetStickDirection(Stick.LeftStick, Axis.X));

            // Returning the stick to 0 first lets the move to 30000 count as a fresh Right nudge.
            SDL.SDL_JoystickSetVirtualAxis(joystick, (int)SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTX, 0);
            SDL2Helper.DoMessageLoop();
            SDL.SDL_JoystickSetVirtualAxis(joystick, (int)SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTX, 30000);
            SDL2Helper.DoMessageLoop();
            // A positive Y value on the right stick is expected to read as Down.
            SDL.SDL_JoystickSetVirtualAxis(joystick, (int)SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTY, 30000);
            SDL2Helper.DoMessageLoop();
            Assert.Equal(new[] { (Stick.LeftStick, StickDirection.Left), (Stick.LeftStick, StickDirection.Right), (Stick.RightStick, StickDirection.Down) }, nudges);

            // ClearState must drop both the held button and the stick direction without any new
            // SDL input.
            controller.ClearState();
            Assert.False(controller.IsButtonDown(Button.ButtonA));
            Assert.Equal(StickDirection.None, controller.GetStickDirection(Stick.LeftStick, Axis.X));

            SDL.SDL_JoystickClose(joystick);
            // The joystick handle is closed before the virtual device is detached; the next loop
            // pass must then raise OnRemoved.
            SDL.SDL_JoystickDetachVirtual(deviceIndex);
            SDL2Helper.DoMessageLoop();
            // The lists are compared in order, so the removed controller must be the same instance
            // that was added.
            Assert.Equal(added, removed);
        }
    }
}
