/*
 * Networked base for structures that take items into one buffer slot per input tile and hand them
 * out from a single output buffer. MakePlacementContext picks the output and input neighbours
 * around the chosen tile. OnPlaced stores those tiles on every peer and, on the server, writes
 * their IDs and empty buffers into network lists; clients rebuild the tile lists from those IDs.
 * Callers push stacks in with PushItem and pull from the output with PullItem, while subclasses
 * move items with ConsumeFromInput and AddToOutput.
 */
using Unity.Netcode;
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory
{

    public abstract class IOStructure : Structure, IItemHandler, IItemProvider, IConveyorConnectable
    {
        /// <summary>
        /// Serialized, so it can only be set in the inspector; ConveyorConnectDistance exposes it
        /// read-only.
        /// </summary>
        [SerializeField] private float conveyorConnectDistance = 0.5f;
        public float ConveyorConnectDistance => conveyorConnectDistance;

        [Header("IO Settings")]
        [SerializeField] protected ItemCategories acceptedItemCategories;

        [Header("Connection Ports")]
        [SerializeField] private ConnectionPort connectionPortPrefab;

        /// <summary>
        /// Requested input count; MakePlacementContext clamps it to the neighbours left after the
        /// output side.
        /// </summary>
        public abstract int InputTileCount { get; }
        /// <summary>
        /// Any value above zero still yields at most one output tile, because only the primary
        /// output is used; zero means no output side is chosen.
        /// </summary>
        public virtual int OutputTileCount => 1;

        public IReadOnlyList<HexTile> InputTiles => inputTiles.AsReadOnly();
        public IReadOnlyList<HexTile> OutputTiles => outputTiles.AsReadOnly();
        /// <summary>
        /// Filled on every peer by OnPlaced and refilled from the network ID lists in
        /// ReconstructLateJoin; slot i of netInputBuffers belongs to inputTiles[i].
        /// </summary>
        protected readonly List<HexTile> inputTiles = new();
        protected readonly List<HexTile> outputTiles = new();

        /// <summary>
        /// The server writes these IDs in OnPlaced, in the same order as the local tile lists.
        /// </summary>
        protected NetworkList<int> netInputTileIDs = new();     // Present for late-joining clients.
        protected NetworkList<int> netOutputTileIDs = new();    // Present for late-joining clients.

        /// <summary>
        /// One slot per input tile, sized on the server in OnPlaced; a slot whose itemID is None
        /// counts as empty.
        /// </summary>
        protected NetworkList<ItemStack> netInputBuffers;
        protected NetworkVariable<ItemStack> netOutputBuffer = new(ItemStack.Empty());

        protected bool inventoryDirty = false;
        protected bool uiDirty = false;
        protected TextMeshPro statusDisplay;

        protected override void Awake()
        {
            base.Awake();
            // Both buffers are created again here, so the field-initializer value of
            // netOutputBuffer is replaced before spawn.
            netInputBuffers = new();
            netOutputBuffer = new(ItemStack.Empty());
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            // Any change to the output value, including changes replicated from the server, marks
            // the UI dirty; OnNetworkDespawn removes this handler by clearing OnValueChanged.
            netOutputBuffer.OnValueChanged += (oldVal, newVal) => uiDirty = true;
        }

        protected override void ReconstructLateJoin()
        {
            base.ReconstructLateJoin();

            // Rebuild input tiles list from network IDs
            if (netInputTileIDs.Count != inputTiles.Count || netOutputTileIDs.Count != outputTiles.Count)
            {
                // The counts are compared with the local lists, so reconstruction only goes ahead
                // when the local lists already have the same sizes; on a mismatch, both lists are
                // left untouched.
                Debug.LogWarning($"Late join reconstruction mismatch for {ID}. " +
                    $"Expected {inputTiles.Count} input tiles and {outputTiles.Count} output tiles, but got {netInputTileIDs.Count} and {netOutputTileIDs.Count}.");
                return;
            }

            // The lists are cleared before the planet check, so a null planet leaves both lists
            // empty.
            inputTiles.Clear();
            outputTiles.Clear();

            NetworkPlanet parentPlanet = ParentTile.Planet;
            if (parentPlanet == null)
            {
                Debug.LogError($"Parent tile's planet is null during late join reconstruction for {ID}.");
                return;
            }

            // IDs that do not resolve are logged and skipped, so the rebuilt lists can end up
            // shorter than the ID lists.
            foreach (int id in netInputTileIDs)
            {
                HexTile inTile = parentPlanet.HexSphere.GetTile(id);
                if (inTile != null)
                    inputTiles.Add(inTile);
                else
                    Debug.LogWarning($"Could not find input tile with ID {id} during late join reconstruction for {ID}.");
            }

            foreach (int id in netOutputTileIDs)
            {
                HexTile outTile = parentPlanet.HexSphere.GetTile(id);
                if (outTile != null)
                    outputTiles.Add(outTile);
                else
                    Debug.LogWarning($"Could not find output tile with ID {id} during late join reconstruction for {ID}.");
            }
        }

        #region IO Implementation

        // --- IItemProvider (Source Logic) ---

        public ItemStack PullItem(int amount)
        {
            // Nothing in the output buffer yet.
            if (netOutputBuffer.Value.quantity <= 0)
                return ItemStack.Empty();

            // Extract items from the output buffer
            int extractAmount = Mathf.Min(amount, netOutputBuffer.Value.quantity);
            // The amount is capped by what is held; for example, with 5 items buffered and a
            // request for 8, the call returns 5 and leaves the buffer at 0.
            ItemStack extractedStack = new(netOutputBuffer.Value.itemID, extractAmount);

            // Update the network variable
            ItemStack currentStack = netOutputBuffer.Value;
            // The stack is read into a local, edited and written back through Value, because that
            // setter is what records the change for replication and raises OnValueChanged.
            currentStack.quantity -= extractAmount;
            // Resetting the ID to None when the stack is drained lets AddToOutput treat the buffer
            // as empty and accept any item next.
            if (currentStack.quantity == 0)
                currentStack.itemID = ItemID.None;

            // Writing through Value here also triggers the uiDirty handler subscribed in
            // OnNetworkSpawn.
            netOutputBuffer.Value = currentStack;

            uiDirty = true;
            return extractedStack;
        }

        // --- IItemHandler (Sink Logic) ---
        public virtual ItemStack PushItem(ItemStack incomingStack)
        {
            // The return value is whatever the caller keeps, so returning the incoming stack
            // unchanged means nothing was accepted; this happens before OnPlaced has sized the
            // buffers, or when there are no input tiles.
            if (netInputBuffers == null || netInputBuffers.Count == 0)
                return incomingStack;   // No inputs, reject all items

            if (incomingStack.quantity <= 0)
                return incomingStack;

            // 1. Check if item is accepted
            ItemData data = ItemDatabase.Instance.GetData(incomingStack.itemID);
            // This rejects unknown IDs (null data), items outside acceptedItemCategories, and
            // items that a subclass refuses through CanAcceptItem.
            if (data == null || !HasAcceptedCategory(data) || !CanAcceptItem(data))
                return incomingStack;   // Reject

            int itemMaxStack = data.MaxStackSize;

            // 2. Find a buffer
            // Priority: Find a buffer already holding this ID.
            int targetIndex = -1;
            // First pass: prefer a slot that already holds this item, so one item type is not
            // split across slots while another slot is empty.
            for (int i = 0; i < netInputBuffers.Count; i++)
            {
                if (netInputBuffers[i].itemID == incomingStack.itemID)
                {
                    targetIndex = i;
                    break;
                }
            }

            // 2 (cont). Secondary: Find an empty buffer (for 2nd input/next slot)
            if (targetIndex == -1)
            {
                // Second pass: take the first empty slot; if every slot holds other items, the
                // stack is rejected below.
                for (int i = 0; i < netInputBuffers.Count; i++)
                {
                    if (netInputBuffers[i].itemID == ItemID.None)
                    {
                        targetIndex = i;
                        break;
                    }
                }
            }

            // 3. No suitable buffer found.
            if (targetIndex == -1)
                return incomingStack; // Reject

            // 4. Get the target buffer.
            ItemStack targetStack = netInputBuffers[targetIndex];

            // 5. Accept!
            int space = itemMaxStack - targetStack.quantity;
            // Space is measured against the item's max stack; for example, with a max of 50, 45
            // buffered and 10 incoming, 5 are accepted and a stack of 5 is returned.
            int accepted = Mathf.Min(space, incomingStack.quantity);

            // A full slot gives zero space, so nothing changes and the incoming stack comes back
            // unchanged.
            if (accepted > 0)
            {
                // Empty buffer - first deposit - assign item ID
                if (targetStack.itemID == ItemID.None)
                {
                    // An empty slot has itemID None, so a new stack carrying the incoming ID
                    // replaces it.
                    netInputBuffers[targetIndex] = new(incomingStack.itemID, accepted);
                }
                else
                {
                    targetStack.quantity += accepted;
                    // The indexer yields a stack that is edited locally, so it must be stored back
                    // into the NetworkList for the change to take effect and replicate.
                    netInputBuffers[targetIndex] = targetStack;
                }

                // The returned stack carries only the part that did not fit.
                incomingStack.quantity -= accepted;
                inventoryDirty = true;
                uiDirty = true;
            }

            return incomingStack;
        }

        protected bool HasAcceptedCategory(ItemData itemData)
        {
            return (itemData.Categories & acceptedItemCategories) != ItemCategories.None;
        }

        /// <summary>
        /// Subclass hook for extra per-item checks after the category test; the default accepts all
        /// items.
        /// </summary>
        protected virtual bool CanAcceptItem(ItemData itemData) => true;

        #endregion

        // --- SETUP ---

        protected sealed override void OnPlaced(PlacementContext ctx)
        {
            // The base runs first; the cast below then requires an IOPlacementContext, which both
            // MakePlacementContext and ReconstructPlacementContextClient produce.
            base.OnPlaced(ctx);

            if (ctx is not IOPlacementContext ioCtx)
                throw new System.ArgumentException("PlacementContext must be of type IOPlacementContext", nameof(ctx));

            // Setup Output
            outputTiles.Clear();
            // Only PrimaryOutput is used, even when OutputTileCount is greater than one.
            if (OutputTileCount > 0 && ioCtx.PrimaryOutput != null)
            {
                outputTiles.Add(ioCtx.PrimaryOutput);
            }

            // Setup Inputs
            inputTiles.Clear();
            // Inputs are copied as given, and the buffer count below follows inputTiles.Count, not
            // InputTileCount.
            inputTiles.AddRange(ioCtx.Inputs);

            // Server IDs + Buffers
            if (IsServer)
            {
                // Prep tile IDs
                netOutputTileIDs.Clear();
                // Only the server writes the network lists and buffers; clients read them back in
                // ReconstructPlacementContextClient and ReconstructLateJoin.
                foreach (HexTile t in outputTiles) netOutputTileIDs.Add(t.Data.ID);

                netInputTileIDs.Clear();
                foreach (HexTile t in inputTiles) netInputTileIDs.Add(t.Data.ID);

                // Init Input Buffers
                netInputBuffers.Clear();
                for (int i = 0; i < inputTiles.Count; i++)
                    netInputBuffers.Add(ItemStack.Empty());

                // Init Output Buffer
                netOutputBuffer.Value = ItemStack.Empty();
            }

            // The status display, dirty flags and ports are set up on every peer.
            SetupStatusDisplay();

            inventoryDirty = true;
            uiDirty = true;

            SpawnConnectionPorts();

            // Overload resolution picks the IOPlacementContext hook, not this method, so
            // subclasses run last, after tiles, buffers, display and ports exist.
            OnPlaced(ioCtx);
        }

        protected virtual void OnPlaced(IOPlacementContext ctx)
        {

        }

        /// <summary>
        /// Tiles are resolved in the order of the replicated IDs, so the inputs line up with the
        /// buffer slots on the server.
        /// </summary>
        protected override PlacementContext ReconstructPlacementContextClient()
        {
            List<HexTile> inputTiles = new();
            foreach (int id in netInputTileIDs)
            {
                inputTiles.Add(ParentTile.Planet.HexSphere.GetTile(id));
            }

            List<HexTile> outputTiles = new();
            foreach (int id in netOutputTileIDs)
            {
                outputTiles.Add(ParentTile.Planet.HexSphere.GetTile(id));
            }

            return new IOPlacementContext(
                ParentTile,
                this,
                netFacingNeighborIndex.Value,
                outputTiles,
                inputTiles
            );
        }

        /// <summary>
        /// Example on a six-neighbour tile with rotation 0 and an output: the output is neighbour 0
        /// and the opposite side is 3. One input gives 3; two give 2 and 4; three give 2, 3 and 4.
        /// </summary>
        public override PlacementContext MakePlacementContext(HexTile tile, int rotationIndex)
        {
            if (tile == null)
                throw new System.ArgumentNullException(nameof(tile));

            int totalNeighbors = tile.Neighbors.Count;

            // The rotation is clamped into the tile's neighbour range, so an out-of-range index
            // picks the nearest end rather than wrapping.
            rotationIndex = Mathf.Clamp(rotationIndex, 0, totalNeighbors - 1);

            // Some structures don't need an output,
            // so check if we actually have outputs.
            List<HexTile> forcedOutputs = new List<HexTile>();
            bool hasOutput = OutputTileCount > 0;

            if (hasOutput)
            {
                // The primary output is exactly at the rotation index
                forcedOutputs.Add(tile.Neighbors[rotationIndex]);
            }

            // Calculate inputs
            List<HexTile> forcedInputs = new List<HexTile>();

            // Clamp inputs just to be safe against the tile's physical edges
            int safeInputs = Mathf.Min(InputTileCount, totalNeighbors - (hasOutput ? 1 : 0));

            // With an output, one side is reserved, so a six-neighbour tile takes at most 5
            // inputs.
            if (safeInputs > 0)
            {
                if (hasOutput)
                {
                    // The opposite side is exactly half the total neighbors away
                    int oppositeCenter = (rotationIndex + (totalNeighbors / 2)) % totalNeighbors;

                    if (safeInputs == 1)
                    {
                        forcedInputs.Add(tile.Neighbors[oppositeCenter]);
                    }
                    else if (safeInputs == 2)
                    {
                        forcedInputs.Add(tile.Neighbors[(oppositeCenter - 1 + totalNeighbors) % totalNeighbors]);
                        forcedInputs.Add(tile.Neighbors[(oppositeCenter + 1) % totalNeighbors]);
                    }
                    else if (safeInputs == 3)
                    {
                        forcedInputs.Add(tile.Neighbors[(oppositeCenter - 1 + totalNeighbors) % totalNeighbors]);
                        forcedInputs.Add(tile.Neighbors[oppositeCenter]);
                        forcedInputs.Add(tile.Neighbors[(oppositeCenter + 1) % totalNeighbors]);
                    }
                    else
                    {
                        // Spread the inputs evenly over every side except the output
                        List<int> validInputs = new List<int>();
                        for (int i = 0; i < totalNeighbors; i++)
                        {
                            if (i != rotationIndex) validInputs.Add(i);
                        }

                        for (int i = 0; i < safeInputs; i++)
                        {
                            // This branch runs only with four or more inputs, so safeInputs - 1 is
                            // never zero; on six neighbours with rotation 0, four inputs map to
                            // indices 0, 1, 3 and 4 of [1..5], which are neighbours 1, 2, 4 and 5.
                            float percent = (float)i / (safeInputs - 1);
                            int validIndex = Mathf.RoundToInt(Mathf.Lerp(0, validInputs.Count - 1, percent));
                            forcedInputs.Add(tile.Neighbors[validInputs[validIndex]]);
                        }
                    }
                }
                else
                {
                    // No output, generate robust inputs by spacing them out evenly around the full perimeter
                    for (int i = 0; i < safeInputs; i++)
                    {
                        // Without an output, inputs are spaced from the rotation index; for
                        // example, six neighbours and three inputs give a spacing of 2 and
                        // neighbours r, r+2 and r+4.
                        float spacing = (float)totalNeighbors / safeInputs;
                        int targetIndex = (rotationIndex + Mathf.RoundToInt(i * spacing)) % totalNeighbors;
                        forcedInputs.Add(tile.Neighbors[targetIndex]);
                    }
                }
            }

            return new IOPlacementContext(tile, this, rotationIndex, forcedOutputs, forcedInputs);
        }

        #region Buffer Helpers

        protected void AddToOutput(ItemStack output)
        {
            // An empty buffer takes the whole stack and a matching ID adds to it; a different item
            // is ignored, leaving the buffer unchanged.
            ItemStack current = netOutputBuffer.Value;
            if (current.itemID == ItemID.None)
            {
                current = output;
            }
            else if (current.itemID == output.itemID)
            {
                current.quantity += output.quantity;
            }
            else
            {
                // Mismatched output! Can't join output buffer.
                return;
            }

            // The total is capped at the item's max stack (999 when the ID is unknown); for
            // example, with a max of 50, adding 10 to 45 leaves 50 and the other 5 are not kept.
            int maxStack = ItemDatabase.Instance.GetData(current.itemID)?.MaxStackSize ?? 999;
            current.quantity = Mathf.Min(current.quantity, maxStack);
            netOutputBuffer.Value = current;
        }

        /// <summary>
        /// Returns true if the item was consumed successfully, false otherwise.
        /// </summary>
        protected bool ConsumeFromInput(ItemID itemId, int amount)
        {
            // The total is checked across all slots first, so nothing is removed unless the full
            // amount is available.
            if (!HasInputQuantity(itemId, amount))
                return false;

            int remaining = amount;
            // Matching slots are drained in index order; for example, slots holding 3 and 4 of an
            // item, asked for 5, end as empty and 2.
            for (int i = 0; i < netInputBuffers.Count; i++)
            {
                var s = netInputBuffers[i];
                if (s.itemID != itemId) continue;

                if (s.quantity >= remaining)
                {
                    s.quantity -= remaining;
                    if (s.quantity == 0) s.itemID = ItemID.None; // Clear slot
                    netInputBuffers[i] = s;
                    return true;
                }
                else
                {
                    remaining -= s.quantity;
                    s.quantity = 0;
                    s.itemID = ItemID.None; // Clear slot
                    netInputBuffers[i] = s;
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to consume a specific amount from a specific input buffer index. 
        /// Useful for strict recipes where input A must be separate from input B.
        /// </summary>
        protected bool ConsumeFromInput(int inputIndex, int amount)
        {
            // This works by slot position only and ignores the item ID; if the slot holds less
            // than the amount, it is left untouched.
            if (netInputBuffers == null || inputIndex < 0 || inputIndex >= netInputBuffers.Count)
                return false;

            ItemStack stack = netInputBuffers[inputIndex];
            if (stack.quantity >= amount)
            {
                stack.quantity -= amount;
                if (stack.quantity == 0) stack.itemID = ItemID.None; // Clear slot
                netInputBuffers[inputIndex] = stack;
                return true;
            }

            return false;
        }

        protected bool HasInputQuantity(ItemID itemId, int amount)
        {
            int total = 0;
            // The sum counts every slot holding the ID, matching how the ID-based ConsumeFromInput
            // drains several slots.
            foreach (var s in netInputBuffers)
            {
                if (s.itemID == itemId)
                    total += s.quantity;
            }
            return total >= amount;
        }

        #endregion

        protected virtual void SetupStatusDisplay()
        {
            // The text sits 2.5 units above the structure as a child of its transform.
            statusDisplay = TextMeshUtils.CreateWorldText(
                text: "Status: ",
                parent: transform,
                localOffset: Vector3.up * 2.5f,
                fontSize: 1,
                color: Color.yellow,
                alignment: TextAlignmentOptions.Midline,
                sortingOrder: 5000
            );

            // Rotating 90 degrees about X turns the text face toward local up, so it lies flat and
            // reads from above.
            statusDisplay.transform.localRotation = Quaternion.Euler(90, 0, 0);
        }

        protected void SpawnConnectionPorts()
        {
            void SpawnPort(HexTile tile, bool isOutput)
            {
                ConnectionPort port = Instantiate(connectionPortPrefab, transform, false);
                port.SetPortVisual(isOutput);

                // The tile position is converted to local space and flattened onto the local XZ
                // plane; if that leaves a zero vector, the prefab's default rotation is kept.
                Vector3 localDir = transform.InverseTransformPoint(tile.WorldPosition);
                localDir.y = 0;
                localDir.Normalize();
                if (localDir != Vector3.zero)
                    port.transform.localRotation = Quaternion.LookRotation(localDir, Vector3.up);
            }

            // The prefab is checked before any port is spawned; the local function above only runs
            // through the loops below.
            if (connectionPortPrefab == null)
                return;

            foreach (HexTile tile in outputTiles)
                SpawnPort(tile, true);

            foreach (HexTile tile in inputTiles)
                SpawnPort(tile, false);
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();

            // Dispose of network variables
            netInputBuffers?.Dispose();
            netOutputBuffer?.Dispose();
            // Clearing OnValueChanged drops the lambda subscribed in OnNetworkSpawn.
            netOutputBuffer.OnValueChanged = null;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // The status text was created as a child in SetupStatusDisplay and is destroyed here
            // explicitly.
            if (statusDisplay != null)
                Destroy(statusDisplay.gameObject);
        }
    }
}
