// A quantity of one item; a plain unmanaged value that is synced over the network.
using System;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Compared by value on both fields. For example, (IronOre, 3) equals another (IronOre, 3) but
    /// not (IronOre, 4).
    /// </summary>
    [Serializable]
    public struct ItemStack : INetworkSerializable, IEquatable<ItemStack>
    {
        public ItemID itemID;
        public int quantity;

        public ItemStack(ItemID itemID, int quantity)
        {
            this.itemID = itemID;
            this.quantity = quantity;
        }

        /// <summary>
        /// The empty stack fails IsValid on both counts.
        /// </summary>
        public static ItemStack Empty() => new ItemStack(ItemID.None, 0);

        /// <summary>
        /// A stack with quantity zero or negative, or with item None, counts as invalid.
        /// </summary>
        public bool IsValid() => itemID != ItemID.None && quantity > 0;

        /// <summary>
        /// One method both reads and writes, so the field order stays the same on each side.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref itemID);
            serializer.SerializeValue(ref quantity);
        }

        public bool Equals(ItemStack other) => itemID == other.itemID && quantity == other.quantity;

        public override bool Equals(object obj) => obj is ItemStack other && Equals(other);

        /// <summary>
        /// Consistent with Equals, so equal stacks hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(itemID, quantity);

        public static bool operator ==(ItemStack a, ItemStack b) => a.Equals(b);

        public static bool operator !=(ItemStack a, ItemStack b) => !a.Equals(b);
    }
}
