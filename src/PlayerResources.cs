/*
 * Holds a player's inventory as item stacks in a NetworkList that the server writes and clients
 * replicate. AddResource merges into the first stack with the same item ID and caps each item at
 * its database MaxStackSize (100 when the item is unknown) times MaxStackMultiplier, returning the
 * part that did not fit. Each list change is relayed to OnResourcesChanged with the new and old
 * stack. Withdraw, TryWithdraw and Clear refuse on clients with a logged error, while the lookups
 * work on any peer. Initialize attaches the list handler and, on the server, grants the starting
 * resources.
 */
using System;
using System.Collections.Generic;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.Util;
using ZenleVia.Util.UniTerminal;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class PlayerResources : NetworkBehaviour, INetworkPlayerComponent
    {
        public delegate void OnResourcesChangedDelegate(ItemStack newStack, ItemStack oldStack);
        public event OnResourcesChangedDelegate OnResourcesChanged;

        public IEnumerable<ItemStack> Resources => resources.AsNativeArray();

        [field: SerializeField]
        public float MaxStackMultiplier { get; set; } = 20f;

        private readonly NetworkList<ItemStack> resources = new NetworkList<ItemStack>();

        [SerializeField, Header("Starting Resources")]
        private ItemStackDefinitionCollection startingResources;

        public void Initialize(NetworkPlayer player)
        {
            // OnEnable also subscribes, so the handler is detached first: it stays attached once and
            // OnResourcesChanged fires once per change.
            resources.OnListChanged -= Resources_OnListChanged;
            resources.OnListChanged += Resources_OnListChanged;

            if (IsServer)
            {
                // Starting resources go through AddResource, so they obey the stack cap and any
                // overflow is discarded.
                foreach (var stack in startingResources.ItemStacks)
                {
                    AddResource(stack.itemID, stack.quantity, out _);
                }
            }
        }

        private void OnEnable()
        {
            if (resources != null)
                resources.OnListChanged += Resources_OnListChanged;
        }

        private void OnDisable()
        {
            if (resources != null)
                resources.OnListChanged -= Resources_OnListChanged;
        }

        private void Resources_OnListChanged(NetworkListEvent<ItemStack> changeEvent)
        {
            // The event kind is not passed on, so subscribers cannot tell an add from a value
            // change or a removal.
            OnResourcesChanged?.Invoke(changeEvent.Value, changeEvent.PreviousValue);
        }

        public bool HasResource(ItemID itemID, int quantity)
        {
            // True only when a single stack holds enough; with AddResource merging by item ID that
            // is the item's whole amount.
            foreach (var stack in resources)
            {
                if (stack.itemID == itemID && stack.quantity >= quantity)
                    return true;
            }
            return false;
        }

        public void WithdrawResource(ItemID itemID, int quantity)
        {
            if(!IsServer)
            {
                DLogger.LogDevError("WithdrawResources called on client!", this);
                return;
            }

            for (int i = 0; i < resources.Count; i++)
            {
                var stack = resources[i];
                if (stack.itemID == itemID && stack.quantity >= quantity)
                {
                    // ItemStack is a struct copy, so the change must be written back through the
                    // indexer to reach the list and replicate; a stack that reaches 0 stays in the
                    // list.
                    stack.quantity -= quantity;
                    resources[i] = stack;
                    return;
                }
            }

            // Reached when no stack holds enough: it logs and withdraws nothing, where
            // TryWithdrawResource returns false silently.
            DLogger.LogDevError($"Attempted to withdraw {quantity} of {itemID} but not enough resources were available!", this);
        }

        public bool TryWithdrawResource(ItemID itemID, int quantity)
        {
            if(!IsServer)
            {
                DLogger.LogDevError("TryWithdrawResource called on client!", this);
                return false;
            }

            for (int i = 0; i < resources.Count; i++)
            {
                var stack = resources[i];
                if (stack.itemID == itemID && stack.quantity >= quantity)
                {
                    stack.quantity -= quantity;
                    resources[i] = stack;
                    return true;
                }
            }

            return false;
        }

        public bool CanFitResource(ItemID itemID, int quantity)
        {
            int baseMaxStack = GetBaseMaxStackSize(itemID);
            // For example MaxStackSize 50 and multiplier 20 give a cap of 1000; a fractional
            // product is truncated by the cast.
            int maxAllowed = (int)(baseMaxStack * MaxStackMultiplier);

            foreach (var stack in resources)
            {
                // Judged against the first matching stack only.
                if (stack.itemID == itemID)
                    return stack.quantity + quantity <= maxAllowed;
            }
            // No stack yet, so the amount must fit under the cap on its own.
            return quantity <= maxAllowed;
        }

        public bool AddResource(ItemID itemID, int quantity, out int remainder)
        {
            remainder = quantity;

            int baseMaxStack = GetBaseMaxStackSize(itemID);
            int maxAllowed = (int)(baseMaxStack * MaxStackMultiplier);

            for (int i = 0; i < resources.Count; i++)
            {
                if (resources[i].itemID == itemID)
                {
                    var stack = resources[i];
                    // If the multiplier was lowered below the current quantity, nothing is added and
                    // the stack is kept.
                    int spaceLeft = Math.Max(0, maxAllowed - stack.quantity);
                    // For example with cap 1000 and a stack of 950, adding 80 gives spaceLeft 50,
                    // toAdd 50, remainder 30, and returns false.
                    int toAdd = Math.Min(spaceLeft, quantity);
                    stack.quantity += toAdd;
                    resources[i] = stack;
                    remainder = quantity - toAdd;
                    return remainder == 0;
                }
            }

            // A new item starts its stack with up to the cap: adding 1200 with a cap of 1000
            // creates 1000 and leaves remainder 200.
            int toCreate = Math.Min(maxAllowed, quantity);
            resources.Add(new ItemStack { itemID = itemID, quantity = toCreate });
            remainder = quantity - toCreate;
            return remainder == 0;
        }

        public int GetResourceCount(ItemID itemID)
        {
            foreach (var stack in resources)
            {
                // Returns the first matching stack's quantity, which may be 0 after withdrawals.
                if (stack.itemID == itemID)
                    return stack.quantity;
            }
            return 0;
        }

        public void ClearResources()
        {
            if (!IsServer)
            {
                DLogger.LogDevError("ClearResources called on client!", this);
                return;
            }

            // Empties the whole list, including zero-quantity stacks left by withdrawals.
            resources.Clear();
        }

        private int GetBaseMaxStackSize(ItemID itemID)
        {
            var itemData = Database<ItemDatabase, ItemID, ItemData, ItemDefinition>.Instance.GetData(itemID);
            // An item missing from the database falls back to a base of 100 before the multiplier.
            return itemData == null ? 100 : itemData.MaxStackSize;
        }

        /// <summary>
        /// Runs only on the server; the default playerId of ulong.MaxValue selects the local
        /// client, the item is found by internal name, and an unknown name or player is only
        /// logged, with no response. The reply reports how much fit, using the remainder
        /// AddResource returns.
        /// </summary>
        [ConsoleCommand("add_resource", "Adds a resource to the player's inventory. Usage: add_resource <itemID> <quantity>", AutoCompleteProvider = nameof(ItemNameAutoComplete), Flags = CommandFlags.Host | CommandFlags.Client)]
        static private void AddResourceCommand(CommandResponseDelegate response, string internalItemName, int quantity = 1, ulong playerId = ulong.MaxValue)
        {
            if (!NetworkManager.Singleton.IsServer)
            {
                response.Invoke("This command can only be used on the server.", true);
                return;
            }

            if (playerId == ulong.MaxValue)
            {
                playerId = NetworkManager.Singleton.LocalClientId;
            }

            ItemData itemData = Database<ItemDatabase, ItemID, ItemData, ItemDefinition>.Instance.GetItemByName(internalItemName);

            if (itemData == null)
            {
                DLogger.LogDevError($"Invalid item name: {internalItemName}");
                return;
            }

            NetworkPlayer player = PlayerManager.Instance.GetPlayer(playerId);

            if (player == null)
            {
                DLogger.LogDevError($"Player not found with ID: {playerId}");
                return;
            }

            if (player.PlayerResources.AddResource(itemData.ItemID, quantity, out int remainder))
            {
                response.Invoke($"Added {quantity} of {itemData.Name} to player {playerId}'s resources.", true);
            }
            else
            {
                response.Invoke($"Added {quantity - remainder} of {itemData.Name} to player {playerId}'s resources. Could not add {remainder} due to stack limits.", true);
            }
        }

        /// <summary>
        /// Only the first argument, the item name, gets suggestions; other positions return null.
        /// </summary>
        static private IEnumerable<string> ItemNameAutoComplete(int idx)
        {
            if (idx == 0)
            {
                return AutoCompleteHelpers.InternalItemNameAutoComplete();
            }

            return null;
        }
    }
}
