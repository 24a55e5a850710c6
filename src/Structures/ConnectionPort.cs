// Visual marker of an IO structure's input or output side.
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class ConnectionPort : MonoBehaviour
    {
        public bool IsOutput { get; private set; }

        public void SetPortVisual(bool isOutput)
        {
            IsOutput = isOutput;

            var portRenderer = GetComponentInChildren<Renderer>();
            if (portRenderer != null)
                portRenderer.material.color = isOutput ? Color.green : Color.blue;
        }
    }
}
