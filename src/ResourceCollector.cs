using ZenleVia.PlanetFactory.Databases;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Specialization of ProductionStructure for resource collectors (eg. Mining units).
    /// No inputs required; produces resources from tile features.
    /// </summary>
    public abstract class ResourceCollector : ProductionStructure
    {
        public override int InputTileCount => 0;
        private Recipe? resourceRecipe = null;

        protected override bool IsOnValidTile()
        {
            // Without a resource feature there is never a recipe, so the collector never produces.
            // The tile is asked, since ProductionStructure calls this before resourceRecipe is set.
            return ParentTile.GetContentsOfType(new List<ResourceFeature>()) > 0;
        }

        protected override Recipe? DetermineNextRecipe()
        {
            return resourceRecipe;
        }

        protected override void OnPlaced(IOPlacementContext ctx)
        {
            base.OnPlaced(ctx);

            // Get resource from surface tile
            var features = new List<ResourceFeature>();
            int count = ParentTile.GetContentsOfType(features);

            if (count == 0)
            {
                Debug.LogWarning($"Placed {name} on tile with no resource features. It will not be able to collect anything.");
                return;
            }

            // Select the first feature
            var firstFeature = features.First();
            (ItemData item, float richness) = (firstFeature.ResourceItem.Value, firstFeature.Richness);

            // Create recipe to match the resource
            resourceRecipe = new Recipe
            {
                inputItems = new ItemStack[0],
                outputItem = new ItemStack(item.ItemID, 1),
                baseProductionTime = 1f / richness
            };
        }
    }
}
