// Scene singleton owning the game's InputActionAsset (Resources "InputActions") and its callbacks.
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.UnityUtils.Input
{
    public class InputManager : MonoBehaviour
    {
        private static InputManager _instance;
        /// <summary>
        /// The implicit bool test on _instance treats a destroyed manager as missing, so the getter
        /// looks the scene up again.
        /// </summary>
        public static InputManager Instance
        {
            get
            {
                if (!Application.isPlaying) return null;
                if (!_instance) _instance = FindFirstObjectByType<InputManager>();
                return _instance;
            }
        }

        /// <summary>
        /// Null until Awake loads it; the indexer and EnableActionMap need it set.
        /// </summary>
        private InputActionAsset actions;

        /// <summary>
        /// FindAction returns null for an unknown name, which Subscribe reports.
        /// </summary>
        public InputAction this[string actionName] => actions.FindAction(actionName);

        private void Awake()
        {
            // A second manager removes only its own component, leaving the first manager and its
            // asset in place.
            if (_instance && _instance != this)
            {
                Destroy(this);
                return;
            }

            _instance = this;
            // A copy of the asset, so callbacks registered here go away with this manager.
            actions = Instantiate(Resources.Load<InputActionAsset>("InputActions"));
            // Every map is live except build mode, which BuildMode enables while it runs.
            actions.Enable();
            // Must follow actions.Enable(), which enables every map of the asset, BuildMode
            // included.
            EnableActionMap("BuildMode", false);
        }

        private void OnDestroy()
        {
            // A duplicate's destruction leaves the live manager's asset and instance untouched.
            if (_instance != this) return;
            actions.Disable();
            // Cleared so Instance searches the scene again; PlayerActionStack.OnDestroy checks
            // Instance before unregistering.
            _instance = null;
        }

        /// <summary>
        /// The single-name overloads wrap the name in a one-element array.
        /// </summary>
        public void RegisterActionCallback(string actionName, Action<InputAction.CallbackContext> callback, InputActionPhase phase)
            => Subscribe(new[] { actionName }, callback, phase, true);

        public void RegisterActionCallback(string[] actionNames, Action<InputAction.CallbackContext> callback, InputActionPhase phase)
            => Subscribe(actionNames, callback, phase, true);

        public void UnregisterActionCallback(string actionName, Action<InputAction.CallbackContext> callback, InputActionPhase phase)
            => Subscribe(new[] { actionName }, callback, phase, false);

        public void UnregisterActionCallback(string[] actionNames, Action<InputAction.CallbackContext> callback, InputActionPhase phase)
            => Subscribe(actionNames, callback, phase, false);

        public void EnableActionMap(string mapName, bool enable)
        {
            InputActionMap map = actions.FindActionMap(mapName);
            if (enable) map.Enable();
            else map.Disable();
        }

        /// <summary>
        /// Adding and removing share this routine, so unregistering needs the same callback and
        /// phase that registered it.
        /// </summary>
        private void Subscribe(string[] actionNames, Action<InputAction.CallbackContext> callback, InputActionPhase phase, bool add)
        {
            foreach (string actionName in actionNames)
            {
                InputAction action = this[actionName];
                if (action == null)
                {
                    Debug.LogError($"[InputManager] Unknown input action: {actionName}");
                    // An unknown name is logged and skipped; the remaining names are still
                    // processed.
                    continue;
                }

                // Any other phase matches no case and neither adds nor removes the callback.
                switch (phase)
                {
                    case InputActionPhase.Started: if (add) action.started += callback; else action.started -= callback; break;
                    case InputActionPhase.Performed: if (add) action.performed += callback; else action.performed -= callback; break;
                    case InputActionPhase.Canceled: if (add) action.canceled += callback; else action.canceled -= callback; break;
                }
            }
        }
    }
}
