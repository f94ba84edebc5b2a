/*
 * Turns gamepad input into WPF focus moves and control activation. A thread-pool timer posts SDL
 * polling onto the UI dispatcher, and SDL2Helper reports controllers being added and removed. Each
 * controller's ButtonDown and Nudged events are re-raised here first, so subscribers can mark them
 * handled. Unhandled D-pad presses and left-stick nudges move keyboard focus in that direction,
 * and an unhandled A press activates the focused control through its UI Automation peer. The
 * lazily created singleton must be initialized after SDL2Helper.Initialize, and polling pauses
 * while IsEnabled is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Shared.Helpers;
using Shared.Helpers.SDL2;

namespace Shared.Gamepad
{
    public class ControllerManager : IDisposable
    {
        /// <summary>
        /// Created on first access. The private constructor leaves the manager disabled until
        /// Initialize runs.
        /// </summary>
        private static ControllerManager s_Instance = null;
        public static ControllerManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new ControllerManager();
                }

                return s_Instance;
            }
        }

        public bool IsEnabled
        {
            get => m_IsEnabled;
            // Call only after Initialize has created the controller list.
            set
            {
                m_IsEnabled = value;

                // Enabling clears every controller's held buttons, stick positions and nudge
                // flags, so input held before disabling is not reported as still held.
                if (value)
                {
                    foreach (var controller in m_RegisteredControllers)
                    {
                        controller.ClearState();
                    }
                }
            }
        }

        /// <summary>
        /// Valid only after Initialize creates the list.
        /// </summary>
        public bool HasRegisteredControllers => m_RegisteredControllers.Count > 0;

        public event ControllerButtonEvent ButtonDown;
        public event ControllerNudgedEvent Nudged;

        private ControllerManager()
        {
            m_IsEnabled = false;
        }

        /// <summary>
        /// Throws unless SDL2Helper.Initialize started SDL and its controller subsystem.
        /// targetFrameRate must be positive; for example, 60 gives a period of about 16.7 ms.
        /// </summary>
        public void Initialize(Dispatcher mainThreadDispatcher, int targetFrameRate)
        {
            if (!SDL2Helper.Initialized)
            {
                throw new Exception("Must initialize SDL to use ControllerManager.");
            }

            if (SDL2Helper.Controllers == null)
            {
                throw new Exception("Cannot initialize ControllerManager because SDL has no controller interface.");
            }

            // NOTE: From what I can tell, 4 might be a reasonable maximum # of supported controllers
            m_RegisteredControllers = new List<Controller>(4);
            m_MainThreadDispatcher = mainThreadDispatcher;

            var tickerInterval = TimeSpan.FromMilliseconds(1000.0f / targetFrameRate);
            // Timer callbacks run on thread-pool threads. The tick only posts work to the
            // dispatcher, so SDL polling, controller events and WPF focus calls all run on the
            // dispatcher's thread.
            m_SDLTicker = new Timer(DoSDLMessageLoop, null, tickerInterval, tickerInterval);
            SDL2Helper.Controllers.OnAdded += OnControllerAdded;
            SDL2Helper.Controllers.OnRemoved += OnControllerRemoved;
            m_IsEnabled = true;
        }
        
        /// <summary>
        /// IsEnabled is checked when the posted work runs rather than when the tick fires, so
        /// disabling also stops polls already queued.
        /// </summary>
        private void DoSDLMessageLoop(object state)
        {
            m_MainThreadDispatcher.BeginInvoke(new Action(()=>
            {
                if (IsEnabled)
                {
                    SDL2Helper.DoMessageLoop();
                }
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Subscribing here and unsubscribing on removal keep a removed controller from reaching
        /// the UI.
        /// </summary>
        private void OnControllerAdded(Controller controller)
        {
            controller.Nudged += OnControllerNudged;
            controller.ButtonDown += OnControllerButtonDown;
            m_RegisteredControllers.Add(controller);
        }

        private void OnControllerRemoved(Controller controller)
        {
            controller.Nudged -= OnControllerNudged;
            controller.ButtonDown -= OnControllerButtonDown;
            m_RegisteredControllers.Remove(controller);
        }

        /// <summary>
        /// Subscribers see the nudge first. Only the left stick navigates, and only when no
        /// subscriber set Handled; right-stick nudges are just re-raised.
        /// </summary>
        private void OnControllerNudged(Controller controller, ControllerNudgedEventArgs args)
        {
            Nudged?.Invoke(controller, args);

            if (!args.Handled && args.Stick == Stick.LeftStick)
            {
                NavigateWithNudge(args.Direction);
            }
        }

        /// <summary>
        /// Processing order is subscribers, then D-pad focus moves, then the A press. A D-pad press
        /// whose focus move fails still reaches PressUIButton, which ignores D-pad buttons.
        /// </summary>
        private void OnControllerButtonDown(Controller controller, ControllerButtonEventArgs args)
        {
            ButtonDown?.Invoke(controller, args);

            if (args.Handled)
            {
                return;
            }

            if (NavigateWithDPad(args.Button))
            {
                // D-Pad navigation message handled, never fall through to UI buttons
                return;
            }

            PressUIButton(args.Button);
        }

        /// <summary>
        /// Only ButtonA does anything. Exceptions, such as those from building a peer, are logged
        /// and reported as false.
        /// </summary>
        private bool PressUIButton(Button button)
        {
            switch (button)
            {
                case Button.ButtonA:
                    try
                    {
                        return InvokeUIAction();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Write(eLogLevel.Error, "Failed to invoke UI action: {0}", ex.Message);
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// The focused element's ItemsControl is looked up first because list and combo box items
        /// are selected through their container rather than through the peer.
        /// </summary>
        private bool InvokeUIAction()
        {
            ItemsControl focusedContainer = null;

            if (Keyboard.FocusedElement is DependencyObject focusedDependencyObject)
            {
                // ItemsControlFromItemContainer gives null when the element is not an item
                // container, and TrySelectItem then returns false.
                focusedContainer = ItemsControl.ItemsControlFromItemContainer(focusedDependencyObject);
            }

            AutomationPeer peer;

            switch (Keyboard.FocusedElement)
            {
                case System.Windows.Controls.Button button:
                    peer = new ButtonAutomationPeer(button);
                    break;

                case RadioButton radioButton:
                    peer = new RadioButtonAutomationPeer(radioButton);
                    break;

                case CheckBox checkBox:
                    peer = new CheckBoxAutomationPeer(checkBox);
                    break;

                case ComboBox comboBox:
                    peer = new ComboBoxAutomationPeer(comboBox);
                    break;

                case ListBox listBox:
                    peer = new ListBoxAutomationPeer(listBox);
                    break;

                case DataGrid dataGrid:
                    peer = new DataGridAutomationPeer(dataGrid);
                    break;

                // A focused ComboBoxItem derives from ListBoxItem and lands here, with the
                // ComboBox peer passed as its owner.
                case ListBoxItem item:
                    peer = new ListBoxItemAutomationPeer(item, focusedContainer is ComboBox containerComboBox ? new ComboBoxAutomationPeer(containerComboBox) : null);
                    break;

                default:
                    peer = null;
                    break;
            }

            // No focused element, or an element of any other type, returns false.
            return peer != null && TryInvoke(Keyboard.FocusedElement, peer, focusedContainer);
        }

        /// <summary>
        /// The peer is tested for patterns in order, and the first one it implements wins, so a
        /// peer with several patterns is handled by the earliest case only. Exceptions are logged
        /// and return false.
        /// </summary>
        private bool TryInvoke(IInputElement element, AutomationPeer peer, ItemsControl container)
        {
            try
            {
                switch (peer)
                {
                    case IInvokeProvider invokeProvider:
                        invokeProvider.Invoke();
                        return true;

                    case IToggleProvider toggleProvider:
                        toggleProvider.Toggle();
                        return true;

                    case ISelectionItemProvider selectionItemProvider:
                        // For an item container, the selectable object is its Content, meaning the
                        // data item it shows, which the container's SelectedItem is then set to.
                        object item = element;

                        switch (item)
                        {
                            case ContentControl contentControl:
                                item = contentControl.Content;
                                break;
                        }

                        return TrySelectItem(item, container);

                    case IExpandCollapseProvider expandCollapseProvider:
                        // NOTE: Might not be right?
                        switch (expandCollapseProvider.ExpandCollapseState)
                        {
                            case ExpandCollapseState.Collapsed:
                                expandCollapseProvider.Expand();
                                break;

                            default:
                                expandCollapseProvider.Collapse();
                                break;
                        }
                        return true;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Write(eLogLevel.Error, "Controller press UI invocation error: {0}", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// A null container or any other kind returns false. The combo box drop-down is closed once
        /// a choice is made.
        /// </summary>
        private bool TrySelectItem(object item, ItemsControl container)
        {
            switch (container)
            {
                case ComboBox comboBox:
                    comboBox.SelectedItem = item;
                    comboBox.IsDropDownOpen = false;
                    return true;

                case ListBox listBox:
                    listBox.SelectedItem = item;
                    return true;

                case DataGrid dataGrid:
                    dataGrid.SelectedItem = item;
                    return true;

                default:
                    return false;
            }
        }

        private bool NavigateWithDPad(Button button)
        {
            // NOTE: Farewell to C# ... from here on we're down in WPF weeds
            FocusNavigationDirection direction;

            switch (button)
            {
                case Button.ButtonDpadLeft:
                    direction = FocusNavigationDirection.Left;
                    break;

                case Button.ButtonDpadUp:
                    direction = FocusNavigationDirection.Up;
                    break;

                case Button.ButtonDpadRight:
                    direction = FocusNavigationDirection.Right;
                    break;

                case Button.ButtonDpadDown:
                    direction = FocusNavigationDirection.Down;
                    break;

                default:
                    // Last serves here only as a no-direction marker and is never passed to
                    // MoveFocus.
                    direction = FocusNavigationDirection.Last;
                    break;
            }

            return direction != FocusNavigationDirection.Last && MoveFocus(direction);
        }

        /// <summary>
        /// StickDirection.None maps to the marker and returns false without moving focus.
        /// </summary>
        private bool NavigateWithNudge(StickDirection stick)
        {
            FocusNavigationDirection direction;

            switch (stick)
            {
                case StickDirection.Left:
                    direction = FocusNavigationDirection.Left;
                    break;

                case StickDirection.Up:
                    direction = FocusNavigationDirection.Up;
                    break;

                case StickDirection.Right:
                    direction = FocusNavigationDirection.Right;
                    break;

                case StickDirection.Down:
                    direction = FocusNavigationDirection.Down;
                    break;

                default:
                    direction = FocusNavigationDirection.Last;
                    break;
            }

            return direction != FocusNavigationDirection.Last && MoveFocus(direction);
        }

        /// <summary>
        /// Returns false when nothing has keyboard focus, when the focused element is not a
        /// FrameworkElement, or when no element lies in that direction.
        /// </summary>
        public bool MoveFocus(FocusNavigationDirection direction)
        {
            return Keyboard.FocusedElement is FrameworkElement frameworkElement && frameworkElement.MoveFocus(new TraversalRequest(direction));
        }

        /// <summary>
        /// True if any registered controller holds the button.
        /// </summary>
        public bool IsButtonDown(Button button)
        {
            return m_RegisteredControllers.Any(c => c.IsButtonDown(button));
        }

        /// <summary>
        /// Reads the current stick position, not the one-shot Nudged state. Left and Right read X;
        /// Up, Down and None read Y. So passing None is true when any controller's Y axis is inside
        /// the dead zone.
        /// </summary>
        public bool IsNudged(Stick stick, StickDirection direction)
        {
            var axis = (direction == StickDirection.Left || direction == StickDirection.Right) ? Axis.X : Axis.Y;
            return m_RegisteredControllers.Any(c => c.GetStickDirection(stick, axis) == direction);
        }

        public void Dispose()
        {
            // Iterates a copy because OnControllerRemoved removes from the list being walked.
            foreach (var controller in m_RegisteredControllers.ToArray())
            {
                OnControllerRemoved(controller);
            }

            SDL2Helper.Controllers.OnAdded -= OnControllerAdded;
            SDL2Helper.Controllers.OnRemoved -= OnControllerRemoved;
            m_SDLTicker.Dispose();
        }

        /// <summary>
        /// Declared as ICollection but created in Initialize as a List with room for four
        /// controllers.
        /// </summary>
        private ICollection<Controller> m_RegisteredControllers;
        private Timer m_SDLTicker;
        private Dispatcher m_MainThreadDispatcher;
        private bool m_IsEnabled;
    }
}
