using System;
using System.Collections.Generic;
using SDL2;
using Shared.Gamepad;

namespace Shared.Helpers.SDL2
{
    /// <summary>
    /// Handler shapes for SDL2Helper.Controllers.OnAdded and OnRemoved, to which ControllerManager
    /// subscribes.
    /// </summary>
    public delegate void SDL2ControllerAdded(Controller controller);
    public delegate void SDL2ControllerRemoved(Controller controller);

    /// <summary>
    /// The controllers SDL has opened, keyed by SDL's joystick instance id.
    /// </summary>
    public class SDL2ControllerInterface
    {
        private readonly Dictionary<int, Controller> m_Controllers = new Dictionary<int, Controller>();

        public event SDL2ControllerAdded OnAdded;
        public event SDL2ControllerRemoved OnRemoved;

        internal void Add(int deviceIndex)
        {
            var handle = SDL.SDL_GameControllerOpen(deviceIndex);
            if (handle == IntPtr.Zero)
            {
                LogHelper.Write(eLogLevel.Error, "Unable to open the game controller {0}: {1}", deviceIndex, SDL.SDL_GetError());
                return;
            }

            var instanceId = SDL.SDL_JoystickInstanceID(SDL.SDL_GameControllerGetJoystick(handle));
            // SDL may announce a controller twice; the second open only added a reference.
            if (m_Controllers.ContainsKey(instanceId))
            {
                SDL.SDL_GameControllerClose(handle);
                return;
            }

            var controller = new Controller(handle);
            m_Controllers.Add(instanceId, controller);
            OnAdded?.Invoke(controller);
        }

        internal void Remove(int instanceId)
        {
            if (m_Controllers.Remove(instanceId, out var controller))
            {
                OnRemoved?.Invoke(controller);
                SDL.SDL_GameControllerClose(controller.Handle);
            }
        }

        internal Controller Find(int instanceId)
        {
            return m_Controllers.GetValueOrDefault(instanceId);
        }
    }

    public static class SDL2Helper
    {
        public static bool Initialized { get; private set; }

        /// <summary>
        /// Null when SDL's game controller subsystem could not start.
        /// </summary>
        public static SDL2ControllerInterface Controllers { get; private set; }

        /// <summary>
        /// Starts SDL and its game controller subsystem. The hosting app calls it once, before
        /// ControllerManager.Initialize. Failures are logged, not thrown.
        /// </summary>
        public static bool Initialize()
        {
            try
            {
                Initialized = SDL.SDL_Init(SDL.SDL_INIT_EVENTS) == 0;

                if (Initialized && SDL.SDL_InitSubSystem(SDL.SDL_INIT_GAMECONTROLLER) == 0)
                {
                    Controllers = new SDL2ControllerInterface();
                }
                else
                {
                    LogHelper.Write(eLogLevel.Error, "Unable to start SDL's game controllers: {0}", SDL.SDL_GetError());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, "Unable to load SDL2: {0}", ex.Message);
            }

            return Initialized;
        }

        /// <summary>
        /// Drains SDL's event queue and hands each controller event on.
        /// </summary>
        public static void DoMessageLoop()
        {
            while (SDL.SDL_PollEvent(out SDL.SDL_Event sdlEvent) != 0)
            {
                switch (sdlEvent.type)
                {
                    case SDL.SDL_EventType.SDL_CONTROLLERDEVICEADDED:
                        Controllers.Add(sdlEvent.cdevice.which);
                        break;

                    case SDL.SDL_EventType.SDL_CONTROLLERDEVICEREMOVED:
                        Controllers.Remove(sdlEvent.cdevice.which);
                        break;

                    case SDL.SDL_EventType.SDL_CONTROLLERBUTTONDOWN:
                    case SDL.SDL_EventType.SDL_CONTROLLERBUTTONUP:
                        Controllers.Find(sdlEvent.cbutton.which)?.SetButton((Button)sdlEvent.cbutton.button, sdlEvent.type == SDL.SDL_EventType.SDL_CONTROLLERBUTTONDOWN);
                        break;

                    case SDL.SDL_EventType.SDL_CONTROLLERAXISMOTION:
                        OnAxisMotion(Controllers.Find(sdlEvent.caxis.which), sdlEvent.caxis.axis, sdlEvent.caxis.axisValue);
                        break;
                }
            }
        }

        /// <summary>
        /// SDL numbers the stick axes LeftX, LeftY, RightX, RightY, as Stick and Axis do; the
        /// triggers come after them and are no sticks.
        /// </summary>
        private static void OnAxisMotion(Controller controller, int axis, short value)
        {
            if (axis <= (int)SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTY)
            {
                controller?.SetAxis((Stick)(axis / 2), (Axis)(axis % 2 + 1), value / 32767.0f);
            }
        }
    }
}
