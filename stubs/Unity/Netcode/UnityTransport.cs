// Stand-in for Unity Netcode: NetworkTransport and UnityTransport (connection data only; no sockets).
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// Lacks Netcode's abstract transport members; only an address and port are kept.
    /// </summary>
    public abstract class NetworkTransport : MonoBehaviour
    {
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
        }

        public ConnectionAddressData ConnectionData = new ConnectionAddressData { Address = "127.0.0.1", Port = 7777 };

        public void SetConnectionData(string ipv4Address, ushort port)
        {
            ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port };
        }
    }
}
