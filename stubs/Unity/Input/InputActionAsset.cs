// Stand-in for the Unity Input System: InputActionMap and InputActionAsset (from JSON: maps of named actions).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public class InputActionMap
    {
        public string name;
        public List<InputAction> actions = new List<InputAction>();

        public void Enable() => actions.ForEach(a => a.Enable());
        public void Disable() => actions.ForEach(a => a.Disable());

        public InputAction FindAction(string actionName, bool throwIfNotFound = false)
        {
            var found = actions.Find(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));
            return found != null || !throwIfNotFound ? found : throw new KeyNotFoundException($"No action '{actionName}' in map '{name}'");
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        [SerializeField] private List<InputActionMap> maps = new List<InputActionMap>();

        public void Enable() => maps.ForEach(m => m.Enable());
        public void Disable() => maps.ForEach(m => m.Disable());

        public InputActionMap FindActionMap(string mapName, bool throwIfNotFound = false)
        {
            var found = maps.Find(m => string.Equals(m.name, mapName, StringComparison.OrdinalIgnoreCase));
            return found != null || !throwIfNotFound ? found : throw new ArgumentException($"No action map '{mapName}'");
        }

        // "Action" searches the maps in order, "Map/Action" that map only.
        public InputAction FindAction(string actionName, bool throwIfNotFound = false)
        {
            // A null name throws NullReferenceException here, where the Input System throws
            // ArgumentNullException.
            int slash = actionName.IndexOf('/');
            InputAction found = null;
            if (slash >= 0) found = FindActionMap(actionName.Substring(0, slash))?.FindAction(actionName.Substring(slash + 1));
            else foreach (var map in maps) found ??= map.FindAction(actionName);
            return found != null || !throwIfNotFound ? found : throw new ArgumentException($"No action '{actionName}'");
        }
    }
}
