// A networked behaviour that can run as an action of an action stack.
using Unity.Netcode;

namespace ZenleVia.UnityUtils.Runtime.ActionStacks
{
    public class NetActionBehaviour : NetworkBehaviour, IAction
    {
        public bool IsDone { get; protected set; }

        public virtual void OnBegin() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnInterrupt() { }
        public virtual void OnFinish() { }
    }
}
