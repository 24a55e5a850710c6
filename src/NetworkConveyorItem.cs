using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Item state on a conveyor that is synced over the network.
    /// </summary>
    [Serializable]
    public struct NetworkConveyorItem : INetworkSerializable, IEquatable<NetworkConveyorItem>
    {
        public ItemStack Stack;
        public float Progress;
        public Vector3 EntryOffset;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref Stack);
            serializer.SerializeValue(ref Progress);
            serializer.SerializeValue(ref EntryOffset);
        }

        /// <summary>
        /// Equality ignores stack quantity and uses an approximate float compare on Progress. Two
        /// items differing only in count compare equal. There is no GetHashCode override.
        /// </summary>
        public bool Equals(NetworkConveyorItem other) =>
            Stack.itemID == other.Stack.itemID &&
            Mathf.Approximately(Progress, other.Progress) &&
            EntryOffset == other.EntryOffset;
    }
}
