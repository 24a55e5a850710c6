using ZenleVia.PlanetFactory.Databases;
using System;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Production runs on the server only: pick a recipe from the inputs, advance the timer scaled
    /// by power, then produce into the output buffer.
    /// </summary>
    public abstract class ProductionStructure : IOStructure, IEnergyConsumer
    {
        [Header("Production Settings")]
        [SerializeField] private float baseProductionInterval = 1f;
        [SerializeField] protected float productionTimeMultiplier = 1f;

        [Header("Energy Settings")]
        [ZenleVia.UnityUtils.Common.Attributes.InfoBox("Energy demand per second")]
        [SerializeField] protected float energyConsumption = 0.5f; // Watts per second

        // Universal production state
        readonly NetworkVariable<bool> isWorking = new();
        public bool IsWorking
        {
            get => isWorking.Value;
            protected set => isWorking.Value = value;
        }
        protected float productionTimer;

        // Runtime validation
        public bool ValidTile { get; private set; }

        // Recipe system
        protected Recipe? currentRecipe;

        // Optimization: cached input IDs to avoid allocations
        private ItemID[] cachedInputIds;

        // Network sync for produced item (used by sub classes to visualize)
        private readonly NetworkVariable<ItemID> producedItemID = new(ItemID.None);
        protected virtual bool CustomProductionTimerHandling => false;
        protected float ProductionInterval
        {
            get
            {
                // A recipe's time replaces the base interval, and either one is scaled by the
                // multiplier. For example, a 2s recipe with multiplier 0.5 gives 1s.
                return (currentRecipe?.baseProductionTime ?? baseProductionInterval) * productionTimeMultiplier;
            }
        }
        public ItemID ProducedItemID => producedItemID.Value;
        protected virtual ItemData ProducedItemData => ItemDatabase.Instance.GetData(ProducedItemID);

        // IEnergyConsumer implementation
        public float EnergyDemandPerSecond => energyConsumption;
        public float EnergySatisfactionRatio { get; set; }

        protected override void OnPlaced(IOPlacementContext ctx)
        {
            base.OnPlaced(ctx);

            // Sized from inputTiles, which base.OnPlaced must set first. DetermineNextRecipe fills
            // this array without allocating and relies on there being no more input buffers than
            // this length.
            cachedInputIds = new ItemID[inputTiles.Count];

            // Check if we're on a valid tile
            ValidTile = IsOnValidTile();

            // Register as an energy consumer
            Planet.EnergyManager.RegisterConsumer(this);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            Planet.EnergyManager.UnregisterConsumer(this);
        }

        protected override void Update()
        {
            base.Update();

            // Only server handles production logic
            if (!IsServer)
                return;

            // Recalculate recipe if inventory changed
            if (inventoryDirty)
            {
                // The recipe is re-chosen only when the inventory changed. An ID of 0 means
                // nothing is produced and is synced so clients can show it.
                currentRecipe = DetermineNextRecipe();
                inventoryDirty = false;
                producedItemID.Value = currentRecipe?.outputItem.itemID ?? ItemID.None;
            }

            // Check if we can produce
            if (!ValidTile || !HasValidRecipe() || !HasOutputSpace() || !CanProduce())
            {
                // Not working
                if (IsWorking)
                {
                    IsWorking = false;
                    OnStopWorking();
                    uiDirty = true;
                }
                UpdateStatusUI();
                return;
            }

            // A structure with zero demand always runs at full speed, whatever the grid supplies.
            float satisfaction = (energyConsumption > 0)
                ? Planet.EnergyManager.SatisfactionRatio
                : 1f;

            // Starting or stopping work
            bool shouldWork = satisfaction > 0f;
            // Any power above zero keeps the machine working; low power only slows the timer.
            if (shouldWork != IsWorking)
            {
                IsWorking = shouldWork;

                uiDirty = true;
                if (IsWorking)
                    OnStartWorking();
                else
                    OnStopWorking();
            }

            // Production logic (scaled by satisfaction)
            if (IsWorking)
            {
                // Produce is called every frame, so the subclass must pace itself.
                if (CustomProductionTimerHandling)
                {
                    Produce();
                }
                else
                {
                    // For example, at 0.5 satisfaction and a 2s interval, one cycle takes 4s of
                    // real time.
                    productionTimer += Time.deltaTime * satisfaction;

                    if (productionTimer >= ProductionInterval)
                    {
                        Produce();
                        // Resets to zero instead of carrying over the overshoot. It also resets
                        // when Produce returned early for lack of inputs.
                        productionTimer = 0f;
                    }
                }
            }

            UpdateStatusUI();
        }

        /// <summary>
        /// Check if this structure can produce under current conditions.
        /// Override to add additional power/maintenance checks.
        /// </summary>
        protected virtual bool CanProduce()
        {
            return true;
        }

        /// <summary>
        /// Check if a valid recipe is set for production.
        /// </summary>
        protected virtual bool HasValidRecipe()
        {
            return currentRecipe != null;
        }

        /// <summary>
        /// Check if output storage has space for more items.
        /// </summary>
        protected virtual bool HasOutputSpace()
        {
            // An invalid buffer counts as empty. Unknown item data falls back to a stack limit of
            // 999.
            if (!netOutputBuffer.Value.IsValid()) return true;
            int maxStack = ProducedItemData?.MaxStackSize ?? 999;
            return netOutputBuffer.Value.quantity < maxStack;
        }

        /// <summary>
        /// Called when production starts (IsWorking becomes true).
        /// </summary>
        protected virtual void OnStartWorking()
        {
        }

        /// <summary>
        /// Called when production stops (IsWorking becomes false).
        /// </summary>
        protected virtual void OnStopWorking()
        {
            productionTimer = 0f;
        }

        /// <summary>
        /// Produce items. Override to implement custom production logic.
        /// Default implementation consumes input recipe items and produces output.
        /// Consumes all inputs + outputs single item.
        /// </summary>
        protected virtual void Produce()
        {
            if (currentRecipe == null)
                return;

            Recipe recipe = currentRecipe.Value;

            // Check if we have all required inputs
            if (recipe.inputItems != null && recipe.inputItems.Length > 0)
            {
                // All inputs are checked before any are consumed, so a shortfall never leaves a
                // partial consumption.
                foreach (var input in recipe.inputItems)
                {
                    if (!HasInputQuantity(input.itemID, input.quantity))
                        return; // Not enough inputs
                }

                // Consume inputs
                foreach (var input in recipe.inputItems)
                {
                    ConsumeFromInput(input.itemID, input.quantity);
                }
            }

            // Add output
            AddToOutput(recipe.outputItem);
            // Forces the next Update to re-pick the recipe from the reduced inputs.
            inventoryDirty = true;
            uiDirty = true;
        }

        /// <summary>
        /// Determine which recipe to produce based on current inputs.
        /// Consumes entire inputs into product.
        /// </summary>
        protected virtual Recipe? DetermineNextRecipe()
        {
            if (netInputBuffers == null || netInputBuffers.Count == 0)
                return null;

            for (int i = 0; i < netInputBuffers.Count; i++)
            {
                cachedInputIds[i] = netInputBuffers[i].itemID;
            }

            // ID 0 marks an empty buffer and is dropped before the lookup. For example, [A, 0, B]
            // becomes [A, B].
            var validInputIds = Array.FindAll(cachedInputIds, id => id != ItemID.None);

            if (validInputIds.Length < InputTileCount) return null;

            if (!RecipeDatabase.Instance.TryGetRecipe(validInputIds, out var recipe))
                return null;

            return recipe;
        }

        /// <summary>
        /// Check if the factory is on a valid tile (e.g., has required resources nearby).
        /// Override in subclasses.
        /// </summary>
        protected virtual bool IsOnValidTile()
        {
            return true;
        }

        /// <summary>
        /// Update status UI text to show production status and stored output.
        /// </summary>
        protected virtual void UpdateStatusUI()
        {
            // The first failing condition below decides the text. It is rebuilt only while uiDirty
            // is set.
            if (!statusDisplay || !uiDirty)
                return;

            string text;
            Color color;

            // Priority-based status display
            if (!ValidTile)
            {
                text = "Cannot produce here";
                color = Color.red;
            }
            else if (!HasValidRecipe())
            {
                text = "No valid recipe";
                color = Color.red;
            }
            else if (!HasOutputSpace())
            {
                text = "Output full";
                color = Color.yellow;
            }
            else if (energyConsumption > 0 && EnergySatisfactionRatio < 1f)
            {
                if (EnergySatisfactionRatio <= 0f)
                {
                    text = "No Power";
                    color = Color.red;
                }
                else
                {
                    // For example, a ratio of 0.35 shows "Low Power: 35% Speed".
                    text = $"Low Power: {EnergySatisfactionRatio * 100f:0}% Speed";
                    color = new Color(1f, 0.5f, 0f); // Orange
                }
            }
            else // Working
            {
                text = $"Status: Working\nStored: {netOutputBuffer.Value.quantity}";
                color = Color.green;
            }

            statusDisplay.text = text;
            statusDisplay.color = color;
            uiDirty = false;

            // Billboard to camera
            TextMeshUtils.LookAtCamera(statusDisplay);
        }
    }
}
