// A plain (non-component) action with no-op steps; it never ends on its own unless IsDone is overridden.
namespace ZenleVia.UnityUtils.Runtime.ActionStacks.Actions
{
    public abstract class Action : IAction
    {
        public virtual void OnBegin() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnInterrupt() { }
        public virtual void OnFinish() { }
        public virtual bool IsDone => false;
    }
}
