// The recipe list (Resources/RecipeDatabase) and lookup of a recipe by its input items.
using System;
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    public class RecipeDatabase : ScriptableObject
    {
        public Recipe[] recipes = Array.Empty<Recipe>();

        private static RecipeDatabase instance;

        public static RecipeDatabase Instance
        {
            get
            {
                if (instance == null)
                    instance = Resources.Load<RecipeDatabase>(nameof(RecipeDatabase));
                return instance;
            }
        }

        // Matches the recipe whose input ids equal the given ids as a multiset (order and quantities ignored).
        public bool TryGetRecipe(ItemID[] inputs, out Recipe recipe)
        {
            var wanted = inputs.OrderBy(id => id).ToArray();
            foreach (var candidate in recipes)
            {
                var ids = (candidate.inputItems ?? Array.Empty<ItemStack>()).Select(s => s.itemID).OrderBy(id => id);
                if (ids.SequenceEqual(wanted))
                {
                    recipe = candidate;
                    return true;
                }
            }
            recipe = default;
            return false;
        }
    }
}
