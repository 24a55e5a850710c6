// The player's action stack: the owner's build toggle pushes BuildMode or ends it.
using ZenleVia.UnityUtils.Input;
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    public class PlayerActionStack : ActionStackBase<NetActionBehaviour>, INetworkPlayerComponent
    {
        public void Initialize(NetworkPlayer player)
        {
            // Only the owning client reads input for its player.
            if (!player.IsOwner)
                return;

            InputManager.Instance.RegisterActionCallback("ToggleBuildMode", OnToggleBuildMode, InputActionPhase.Performed);
        }

        private void OnDestroy()
        {
            if (InputManager.Instance)
                InputManager.Instance.UnregisterActionCallback("ToggleBuildMode", OnToggleBuildMode, InputActionPhase.Performed);
        }

        private void OnToggleBuildMode(InputAction.CallbackContext context)
        {
            var buildMode = GetComponent<BuildMode>();
            if (CurrentAction == buildMode)
                EndCurrentAction();
            else
                PushAction(buildMode, false);
        }
    }
}
