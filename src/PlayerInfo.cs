// What the server knows of a connected player: its client id and the identity it joined with.
using Unity.Collections;
using ZenleVia.Util.Networking;

namespace ZenleVia.PlanetFactory
{
    public struct PlayerInfo
    {
        public ulong ClientId;
        public NetworkGuid UserID;
        public FixedString64Bytes Username;
    }
}
