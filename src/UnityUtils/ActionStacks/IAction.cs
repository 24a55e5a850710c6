// An action run by an action stack: begun, updated while on top, interrupted or finished.
namespace ZenleVia.UnityUtils.Runtime.ActionStacks
{
    public interface IAction
    {
        void OnBegin();
        void OnUpdate();
        void OnLateUpdate();
        void OnInterrupt();
        void OnFinish();
        bool IsDone { get; }
    }
}
