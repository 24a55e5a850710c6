using ZenleVia.PlanetFactory.Databases;
using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class RocketSilo : IOStructure
    {
        [SerializeField] private ItemDefinition[] acceptedItems; // Item kinds this silo accepts
        [SerializeField] private int rocketCapacity = 10; // Maximum rockets stored per-tile

        ItemID[] acceptedItemIds; // Runtime cache for fast lookup

        /// <summary>
        /// Under IOPlacementRules this requires at least six resolved input tiles.
        /// </summary>
        public override int InputTileCount => 6; // Accepts from any adjacent tiles
        public override int OutputTileCount => 0; // No outputs

        Unity.Netcode.NetworkList<ItemStack> storedRockets = new();

        private int GetTotalStoredRockets()
        {
            int total = 0;
            foreach (var stack in storedRockets)
            {
                total += stack.quantity;
            }
            return total;
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            if (!IsServer) return;
            // The cache is only built here on the server. On clients it is built lazily by
            // PushItem or CanAcceptItem.
            SetupAcceptedItems();
        }

        public override ItemStack PushItem(ItemStack incomingStack)
        {
            // Ensure cache is ready
            if (acceptedItemIds == null) SetupAcceptedItems();

            // Fast check first
            if (Array.IndexOf(acceptedItemIds, incomingStack.itemID) < 0)
                return incomingStack;

            // Compute available space
            int availableSpace = rocketCapacity - GetTotalStoredRockets();
            if (availableSpace <= 0)
                return incomingStack;

            int toAccept = Math.Min(incomingStack.quantity, availableSpace);
            if (toAccept > 0)
            {
                // One entry per item: a push of an item already stored adds to its entry, so
                // TryGetRockets and RemoveRockets see the whole stock.
                int index = -1;
                for (int i = 0; i < storedRockets.Count && index < 0; i++)
                    if (storedRockets[i].itemID == incomingStack.itemID) index = i;
                if (index >= 0)
                    storedRockets[index] = new ItemStack { itemID = incomingStack.itemID, quantity = storedRockets[index].quantity + toAccept };
                else
                    storedRockets.Add(new ItemStack { itemID = incomingStack.itemID, quantity = toAccept });
            }

            // The part that did not fit goes back to the caller. For example, pushing 5 with 3
            // free stores 3 and returns 2.
            int remainder = incomingStack.quantity - toAccept;
            if (remainder > 0)
            {
                return new ItemStack { itemID = incomingStack.itemID, quantity = remainder };
            }

            return ItemStack.Empty();
        }

        protected override bool CanAcceptItem(ItemData itemData)
        {
            if (acceptedItemIds == null) SetupAcceptedItems();
            return Array.IndexOf(acceptedItemIds, itemData.ItemID) >= 0;
        }

        private void SetupAcceptedItems()
        {
            if (acceptedItems == null || acceptedItems.Length == 0)
            {
                acceptedItemIds = Array.Empty<ItemID>();
                return;
            }

            acceptedItemIds = new ItemID[acceptedItems.Length];
            for (int i = 0; i < acceptedItems.Length; i++)
            {
                acceptedItemIds[i] = acceptedItems[i].ItemID;
            }
        }

        /// <summary>
        /// Try to find a stored stack for the given item id. Does not remove it.
        /// </summary>
        public bool TryGetRockets(ItemID id, out ItemStack rockets)
        {
            rockets = ItemStack.Empty();
            for (int i = 0; i < storedRockets.Count; i++)
            {
                var stored = storedRockets[i];
                if (stored.itemID.Equals(id))
                {
                    rockets = storedRockets[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Remove a quantity of rockets for the given item id if present. No-op if not present.
        /// </summary>
        public void RemoveRockets(ItemID id, int quantity)
        {
            for (int i = 0; i < storedRockets.Count; i++)
            {
                var stored = storedRockets[i];
                if (stored.itemID.Equals(id))
                {
                    // Removing as much as the entry holds, or more, drops the entry.
                    if (storedRockets[i].quantity - quantity > 0)
                        storedRockets[i] = new ItemStack { itemID = id, quantity = storedRockets[i].quantity - quantity };
                    else
                        storedRockets.RemoveAt(i);
                    return;
                }
            }
        }
    }
}
