// Stand-in for the Unity Input System: InputAction (phases, callbacks, values) with stand-in-only Press/Move/Release.
using System;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }
    public enum InputActionType { Value, Button, PassThrough }

    [Serializable]
    public class InputAction
    {
        public string name;
        public InputActionType type;
        public string expectedControlType;

        private object value; // null at rest: reads give default(T)

        public event Action<CallbackContext> started, performed, canceled;

        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; }
        public T ReadValue<T>() => Convert<T>(value);
        public bool IsPressed() => Actuation(value) >= 0.5f;

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
        }

        public void Disable()
        {
            Release();
            enabled = false;
            phase = InputActionPhase.Disabled;
        }

        // Stand-in only: a press (1f unless a value is given).
        public void Press(object newValue = null) => Move(newValue ?? 1f);

        // Stand-in only: the control moves to newValue; back at zero it cancels (except PassThrough).
        public void Move(object newValue)
        {
            if (!enabled) return;
            if (type != InputActionType.PassThrough && Actuation(newValue) == 0f)
            {
                Release();
                return;
            }
            bool idle = phase == InputActionPhase.Waiting;
            value = newValue;
            if (idle) Fire(started, InputActionPhase.Started);
            Fire(performed, InputActionPhase.Performed);
        }

        // Stand-in only: the value goes back to default and the action is canceled.
        public void Release()
        {
            if (!enabled || phase == InputActionPhase.Waiting) return;
            value = null;
            Fire(canceled, InputActionPhase.Canceled);
            phase = InputActionPhase.Waiting;
        }

        private void Fire(Action<CallbackContext> handlers, InputActionPhase newPhase)
        {
            phase = newPhase;
            handlers?.Invoke(new CallbackContext { action = this, phase = newPhase, value = value });
        }

        private static float Actuation(object v) => v switch
        {
            null => 0f,
            Vector2 v2 => v2.magnitude,
            bool b => b ? 1f : 0f,
            IConvertible c => Math.Abs(System.Convert.ToSingle(c)),
            _ => 1f,
        };

        // Numbers and bools convert between each other; other mismatches throw, as in Unity.
        private static T Convert<T>(object v)
        {
            if (v == null) return default;
            if (v is T t) return t;
            if (v is IConvertible && typeof(T).IsPrimitive) return (T)System.Convert.ChangeType(v, typeof(T));
            throw new InvalidOperationException($"Cannot read a {typeof(T).Name} from an action holding a {v.GetType().Name}");
        }

        public struct CallbackContext
        {
            internal object value;
            public InputAction action { get; internal set; }
            public InputActionPhase phase { get; internal set; }
            public bool started => phase == InputActionPhase.Started;
            public T ReadValue<T>() => Convert<T>(value);
        }
    }
}
