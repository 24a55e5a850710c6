// A MonoBehaviour holding a stack of actions; only the top action runs.
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.UnityUtils.Runtime.ActionStacks
{
    public class ActionStackBase<T> : MonoBehaviour where T : IAction
    {
        private readonly List<T> stack = new List<T>();

        public T CurrentAction => stack.Count > 0 ? stack[^1] : default;

        /// <summary>
        /// Interrupts the current action (and with replaceCurrent removes it), then pushes and
        /// begins the new one.
        /// </summary>
        public void PushAction(T action, bool replaceCurrent)
        {
            if (stack.Count > 0)
            {
                T current = stack[^1];
                if (replaceCurrent) stack.RemoveAt(stack.Count - 1);
                current.OnInterrupt();
            }

            stack.Add(action);
            action.OnBegin();
        }

        /// <summary>Finishes and pops the current action; the one below begins again.</summary>
        public void EndCurrentAction()
        {
            if (stack.Count == 0) return;

            T current = stack[^1];
            stack.RemoveAt(stack.Count - 1);
            current.OnFinish();

            if (stack.Count > 0) stack[^1].OnBegin();
        }

        // Subclasses that define their own Update/LateUpdate must call these.
        protected virtual void Update()
        {
            if (stack.Count == 0) return;
            stack[^1].OnUpdate();
            EndIfDone();
        }

        protected virtual void LateUpdate()
        {
            if (stack.Count == 0) return;
            stack[^1].OnLateUpdate();
            EndIfDone();
        }

        private void EndIfDone()
        {
            if (stack.Count > 0 && stack[^1].IsDone) EndCurrentAction();
        }
    }
}
