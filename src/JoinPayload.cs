/*
 * Connection-request data: a user ID and a display name limited to a 64-byte fixed string.
 * ClientConnectionHandler writes it and ConnectionApprovalHandler reads it. Both use
 * NetworkSerialize, so its field order defines the byte layout on both sides.
 */
using ZenleVia.Util.Networking;
using Unity.Collections;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public struct JoinPayload : INetworkSerializable
    {
        public NetworkGuid UserID;
        public FixedString64Bytes Username;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // The same method reads and writes, depending on the serializer passed in.
            serializer.SerializeValue(ref UserID);
            serializer.SerializeValue(ref Username);
        }
    }
}
