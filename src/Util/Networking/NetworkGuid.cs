// A Guid that Netcode can serialize (as two ulongs).
using System;
using Unity.Netcode;

namespace ZenleVia.Util.Networking
{
    /// <summary>
    /// Wraps a Guid so it can travel as a Netcode message field. Equality, hashing and text all
    /// defer to the wrapped Guid, and the implicit conversions let either type stand in for the
    /// other.
    /// </summary>
    public struct NetworkGuid : INetworkSerializable, IEquatable<NetworkGuid>
    {
        public Guid Value;

        public NetworkGuid(Guid value)
        {
            Value = value;
        }

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            Span<byte> bytes = stackalloc byte[16];
            ulong low = 0, high = 0;
            if (serializer.IsWriter)
            {
                Value.TryWriteBytes(bytes);
                low = BitConverter.ToUInt64(bytes[..8]);
                high = BitConverter.ToUInt64(bytes[8..]);
            }

            // Both sides must serialize low and then high in this order. On a writer these calls
            // send the halves computed above; on a reader they fill low and high from the stream.
            serializer.SerializeValue(ref low);
            serializer.SerializeValue(ref high);

            if (serializer.IsReader)
            {
                // Refills the buffer in the same two halves the writer split, so the rebuilt Guid
                // has the bytes that were sent.
                BitConverter.TryWriteBytes(bytes[..8], low);
                BitConverter.TryWriteBytes(bytes[8..], high);
                Value = new Guid(bytes);
            }
        }

        public bool Equals(NetworkGuid other) => Value.Equals(other.Value);
        public override bool Equals(object obj) => obj is NetworkGuid other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();

        public static bool operator ==(NetworkGuid a, NetworkGuid b) => a.Value == b.Value;
        public static bool operator !=(NetworkGuid a, NetworkGuid b) => a.Value != b.Value;

        public static implicit operator Guid(NetworkGuid guid) => guid.Value;
        public static implicit operator NetworkGuid(Guid guid) => new NetworkGuid(guid);
    }
}
