// Stand-in for Rewired: players, input action events with Rewired's event rules, default controller maps; fed by host commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }
    public enum UpdateLoopType { Update, FixedUpdate, OnGUI }

    public enum InputActionEventType
    {
        ButtonJustPressed, ButtonPressed, ButtonJustReleased, ButtonJustDoublePressed, ButtonDoublePressed,
        ButtonLongPressed, AxisActive, AxisActiveOrJustInactive
    }

    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();

        public sealed class PlayerHelper
        {
            internal readonly Dictionary<int, Player> all = new Dictionary<int, Player>();
            public Player GetPlayer(int playerId)
            {
                // Makes a player for any id, while Rewired has only the players set up in its
                // configuration.
                if (!all.TryGetValue(playerId, out var p)) all[playerId] = p = new Player(playerId);
                return p;
            }
        }
    }

    public class Controller
    {
        public string name;
        public ControllerType type;
        public int id;
    }

    public class ActionElementMap
    {
        public int actionId;
        public string elementIdentifierName;
    }

    public class ControllerMap
    {
        public Controller controller;
        public ControllerType controllerType => controller.type;
        public Guid hardwareGuid;
        public readonly List<ActionElementMap> AllMaps = new List<ActionElementMap>();
    }

    public struct InputActionSourceData
    {
        public ControllerType controllerType;
        public Controller controller;
    }

    /// <summary>What a callback receives: the action's state at the moment of the event.</summary>
    public struct InputActionEventData
    {
        public readonly int playerId;
        public readonly int actionId;
        public readonly InputActionEventType eventType;
        public readonly UpdateLoopType updateLoop;
        readonly ActionTracker tracker;

        internal InputActionEventData(int playerId, int actionId, InputActionEventType eventType, UpdateLoopType updateLoop, ActionTracker tracker)
        {
            this.playerId = playerId;
            this.actionId = actionId;
            this.eventType = eventType;
            this.updateLoop = updateLoop;
            this.tracker = tracker;
        }

        public Player player => tracker == null ? null : ReInput.players.GetPlayer(playerId);
        public float GetAxis() => tracker?.Value ?? 0f;
        public bool GetButton() => tracker != null && tracker.Down;
        public bool GetButtonDown() => tracker != null && tracker.JustPressed;
        public bool GetButtonUp() => tracker != null && tracker.JustReleased;
        public bool GetButtonDoublePressDown() => tracker != null && tracker.DoubleDown;

        public IList<InputActionSourceData> GetCurrentInputSources()
        {
            var list = new List<InputActionSourceData>();
            // At most one source, the last one that set the value, while Rewired lists every
            // controller feeding the action.
            if (tracker != null && (tracker.Value != 0f || tracker.Previous != 0f))
                list.Add(new InputActionSourceData { controllerType = tracker.Source, controller = RewiredHost.ControllerOf(tracker.Source) });
            return list;
        }
    }

    /// <summary>One action's state as one update loop sees it, advanced once per tick of that loop.</summary>
    internal sealed class ActionTracker
    {
        /// <summary>
        /// Fixed times here, where in Rewired the double-press and long-press times come from each
        /// action's input behavior.
        /// </summary>
        const float DoublePressTime = 0.3f, LongPressTime = 1f;
        public float Value, Previous;
        public ControllerType Source;
        public bool JustPressed, JustReleased, DoubleDown, DoubleActive, LongPressNow;
        float pressStart, lastPressStart = float.NegativeInfinity;
        bool longDone;

        public bool Down => Value != 0f;

        public void Tick(float value, ControllerType source, float now)
        {
            Previous = Value;
            Value = value;
            if (value != 0f || Previous == 0f) Source = source;
            JustPressed = Down && Previous == 0f;
            JustReleased = !Down && Previous != 0f;
            DoubleDown = false;
            LongPressNow = false;
            if (JustPressed)
            {
                DoubleDown = DoubleActive = now - lastPressStart <= DoublePressTime + 1e-4f;
                // A double press uses up both presses: a third quick press starts a new pair.
                lastPressStart = DoubleDown ? float.NegativeInfinity : now;
                pressStart = now;
                longDone = false;
            }
            if (!Down) DoubleActive = false;
            if (Down && !longDone && now - pressStart >= LongPressTime - 1e-4f) LongPressNow = longDone = true;
        }

        public bool Fires(InputActionEventType type)
        {
            switch (type)
            {
                case InputActionEventType.ButtonJustPressed: return JustPressed;
                case InputActionEventType.ButtonPressed: return Down;
                case InputActionEventType.ButtonJustReleased: return JustReleased;
                case InputActionEventType.ButtonJustDoublePressed: return DoubleDown;
                case InputActionEventType.ButtonDoublePressed: return Down && DoubleActive;
                case InputActionEventType.ButtonLongPressed: return LongPressNow;
                case InputActionEventType.AxisActive: return Value != 0f;
                case InputActionEventType.AxisActiveOrJustInactive: return Value != 0f || Previous != 0f;
                default: return false;
            }
        }
    }

    public class Player
    {
        sealed class Registration
        {
            public Action<InputActionEventData> callback;
            public UpdateLoopType loop;
            public InputActionEventType type;
            public int actionId;
            public bool removed;
        }

        sealed class ActionInput
        {
            public readonly Queue<(float value, ControllerType source)> pending = new Queue<(float, ControllerType)>();
            public float value;
            public ControllerType source = ControllerType.Keyboard;
            public readonly ActionTracker update = new ActionTracker(), fixedUpdate = new ActionTracker();
        }

        readonly List<Registration> registrations = new List<Registration>();
        readonly SortedDictionary<int, ActionInput> actions = new SortedDictionary<int, ActionInput>();

        public readonly int id;
        /// <summary>
        /// Built from the id, where Rewired takes player names from its configuration.
        /// </summary>
        public string name => "Player" + id;
        public readonly ControllerHelper controllers = new ControllerHelper();

        internal Player(int id) { this.id = id; }

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, int actionId)
        {
            lock (registrations)
                registrations.Add(new Registration { callback = callback, loop = updateLoop, type = eventType, actionId = actionId });
        }

        /// <summary>Removes every registration of this delegate; safe from any thread (finalizers).</summary>
        public void RemoveInputEventDelegate(Action<InputActionEventData> callback)
        {
            lock (registrations)
            {
                foreach (var r in registrations) if (r.callback == callback) r.removed = true;
                registrations.RemoveAll(r => r.removed);
            }
        }

        /// <summary>
        /// Always the Update loop's state, even when called in FixedUpdate, where Rewired returns
        /// the fixed-update loop's own state.
        /// </summary>
        ActionTracker Tracker(int actionId) => actions.TryGetValue(actionId, out var a) ? a.update : null;
        public bool GetButton(int actionId) => Tracker(actionId)?.Down ?? false;
        public bool GetButtonDown(int actionId) => Tracker(actionId)?.JustPressed ?? false;
        public bool GetButtonUp(int actionId) => Tracker(actionId)?.JustReleased ?? false;
        public bool GetButtonDoublePressDown(int actionId) => Tracker(actionId)?.DoubleDown ?? false;
        public float GetAxis(int actionId) => Tracker(actionId)?.Value ?? 0f;

        /// <summary>Queues input values for an action; each frame takes the next one.</summary>
        internal void Queue(int actionId, ControllerType source, params float[] values)
        {
            if (!actions.TryGetValue(actionId, out var a)) actions[actionId] = a = new ActionInput();
            foreach (var v in values) a.pending.Enqueue((v, source));
        }

        internal void Tick(UpdateLoopType loop)
        {
            bool isUpdate = loop == UpdateLoopType.Update;
            foreach (var a in actions.Values)
            {
                if (isUpdate && a.pending.Count > 0) (a.value, a.source) = a.pending.Dequeue();
                (isUpdate ? a.update : a.fixedUpdate).Tick(a.value, a.source, Time.unscaledTime);
            }
            Registration[] snapshot;
            lock (registrations) snapshot = registrations.ToArray();
            foreach (var r in snapshot)
            {
                if (r.removed || r.loop != loop || !actions.TryGetValue(r.actionId, out var a)) continue;
                var tracker = isUpdate ? a.update : a.fixedUpdate;
                if (!tracker.Fires(r.type)) continue;
                try { r.callback(new InputActionEventData(id, r.actionId, r.type, loop, tracker)); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public sealed class ControllerHelper
        {
            public readonly MapHelper maps = new MapHelper();

            public sealed class MapHelper
            {
                /// <summary>Fills the list with the player's keyboard, mouse and joystick maps.</summary>
                public int GetAllMaps(List<ControllerMap> results)
                {
                    // The same three default maps for every player, whatever controllers are
                    // assigned, while Rewired returns the maps loaded for that player.
                    results.Clear();
                    results.AddRange(RewiredHost.DefaultMaps);
                    return results.Count;
                }
            }
        }
    }

    /// <summary>Drives the players from the player loop and takes the host commands press, release, tap and axis.</summary>
    internal static class RewiredHost
    {
        /// <summary>
        /// A fixed set, so a joystick is listed even when none is connected, unlike Rewired, which
        /// lists the attached controllers.
        /// </summary>
        static readonly Controller[] controllers =
        {
            new Controller { name = "Keyboard", type = ControllerType.Keyboard, id = 0 },
            new Controller { name = "Mouse", type = ControllerType.Mouse, id = 0 },
            new Controller { name = "Generic Joystick", type = ControllerType.Joystick, id = 0 },
        };

        internal static Controller ControllerOf(ControllerType type) => Array.Find(controllers, c => c.type == type);

        internal static readonly ControllerMap[] DefaultMaps =
        {
            Map(0, Guid.Empty, (3, "Left Shift"), (4, "Left Control"), (6, "G"), (7, "F"), (52, "B"), (54, "Left Alt + B"),
                (57, "Escape"), (58, "Space"), (59, "Return"), (71, "Q"), (100, "T"), (106, "E"), (107, "C"), (108, "V"), (117, "A")),
            Map(1, Guid.Empty, (0, "Mouse Vertical"), (1, "Mouse Horizontal"), (58, "Left Mouse Button"), (59, "Right Mouse Button")),
            Map(2, new Guid("d74a350e-fe8b-4e9e-bbcd-efff16d34115"), (0, "Stick Y"), (1, "Stick X"), (2, "Twist"), (5, "Throttle"),
                (58, "Trigger"), (59, "Button 2"), (71, "Button 3"), (100, "Button 4")),
        };

        static ControllerMap Map(int controller, Guid guid, params (int action, string element)[] elements)
        {
            var map = new ControllerMap { controller = controllers[controller], hardwareGuid = guid };
            foreach (var (action, element) in elements) map.AllMaps.Add(new ActionElementMap { actionId = action, elementIdentifierName = element });
            return map;
        }

        [ModuleInitializer]
        internal static void Init()
        {
            PlayerLoopHost.EarlyUpdate += () => Tick(UpdateLoopType.Update);
            PlayerLoopHost.BeforeFixedUpdate += () => Tick(UpdateLoopType.FixedUpdate);
            PlayerLoopHost.RegisterCommand("press", a => Player0.Queue(ActionId(a), ControllerType.Keyboard, 1f));
            PlayerLoopHost.RegisterCommand("release", a => Player0.Queue(ActionId(a), ControllerType.Keyboard, 0f));
            PlayerLoopHost.RegisterCommand("tap", a => Player0.Queue(ActionId(a), ControllerType.Keyboard, 1f, 0f));
            PlayerLoopHost.RegisterCommand("axis", a => Player0.Queue(ActionId(a),
                a.Length > 2 && a[2].Equals("mouse", StringComparison.OrdinalIgnoreCase) ? ControllerType.Mouse : ControllerType.Joystick,
                float.Parse(a[1], CultureInfo.InvariantCulture)));
        }

        static Player Player0 => ReInput.players.GetPlayer(0);
        static int ActionId(string[] a) => int.Parse(a[0], CultureInfo.InvariantCulture);

        static void Tick(UpdateLoopType loop)
        {
            foreach (var p in new List<Player>(ReInput.players.all.Values)) p.Tick(loop);
        }
    }
}

namespace Rewired.Data
{
    /// <summary>Rewired's saved input configuration (namespace placeholder; nothing reads it).</summary>
    public class UserData { }
}

namespace Rewired.Data.Mapping
{
    /// <summary>A hardware joystick definition (namespace placeholder; nothing reads it).</summary>
    public class HardwareJoystickMap { }
}
