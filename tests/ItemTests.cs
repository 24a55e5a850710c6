// Items: add_resource and its completion, starting resources, PlayerResources rules, recipe look-up.
using System;
using System.Collections.Generic;
using Unity.Netcode;
using Xunit;
using ZenleVia.PlanetFactory;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.Util.UniTerminal;

namespace PlanetFactory.Tests
{
    /// <summary>
    /// Runs console commands and PlayerResources calls on the host player and checks both the
    /// printed text and the counts they change.
    /// </summary>
    public class ItemTests
    {
        /// <summary>
        /// Executes one console line and returns what it printed, so tests can assert on the
        /// wording.
        /// </summary>
        static string Run(string line) => TestGame.Capture(() => UniTerminal.Execute(line));

        [Fact]
        public void AddResourceAddsAndSaysSo()
        {
            TestGame.StartHost();
            var res = TestGame.HostPlayer.PlayerResources;
            // The starting count is read first, so the check holds whatever the player starts
            // with.
            int before = res.GetResourceCount(ItemID.IronOre);

            Assert.Contains("Added 5 of IronOre to player 0's resources.", Run("add_resource IronOre 5"));
            Assert.Equal(before + 5, res.GetResourceCount(ItemID.IronOre));
        }

        [Fact]
        public void AddResourcePastTheCapAddsWhatFits()
        {
            TestGame.StartHost();
            var res = TestGame.HostPlayer.PlayerResources;
            int before = res.GetResourceCount(ItemID.IronPlate);  // cap 50 x 20 = 1000

            string output = Run("add_resource IronPlate 9999");
            // With the 20 starting plates, 980 are added and 9999 - 980 = 9019 are reported as not
            // added; the count ends exactly at the cap of 1000.
            Assert.Contains($"Added {1000 - before} of IronPlate", output);
            Assert.Contains($"Could not add {9999 - 1000 + before} due to stack limits.", output);
            Assert.Equal(1000, res.GetResourceCount(ItemID.IronPlate));
        }

        [Fact]
        public void AddResourceRefusesUnknownItemOrPlayer()
        {
            TestGame.StartHost();
            var res = TestGame.HostPlayer.PlayerResources;
            int ore = res.GetResourceCount(ItemID.IronOre);

            Assert.Contains("Invalid item name: Gold", Run("add_resource Gold 5"));
            // The third argument is a player ID; 7 is unknown, so nothing is added even though the
            // item is valid.
            string output = Run("add_resource IronOre 5 7");
            Assert.Contains("Player not found with ID: 7", output);
            Assert.DoesNotContain("Added", output);
            // Neither refused line changes the ore count.
            Assert.Equal(ore, res.GetResourceCount(ItemID.IronOre));
        }

        [Fact]
        public void CompletionOfTheFirstArgumentListsItemNames()
        {
            TestGame.StartHost();

            // Suggestions for the first argument are all item names in this order; a typed prefix
            // filters them without regard to case, and after the first argument nothing more is
            // suggested.
            Assert.Equal(new[] { "IronOre", "IronPlate", "Rocket" }, UniTerminal.GetSuggestions("add_resource "));
            Assert.Equal(new[] { "IronOre", "IronPlate" }, UniTerminal.GetSuggestions("add_resource ir"));
            Assert.Empty(UniTerminal.GetSuggestions("add_resource IronOre "));
        }

        [Fact]
        public void NewPlayersHoldTheStartingResources()
        {
            TestGame.StartHost();
            // A remote client joins through the test payload and must be approved before its
            // resources are read.
            Assert.True(NetworkManager.Singleton.ConnectRemoteClient(TestGame.Payload(Guid.NewGuid(), "Remote"), out ulong id).Approved);

            // The host's player and the remote player, found by client ID, each hold 30 ore, 20
            // plates and no rockets.
            foreach (ulong client in new[] { NetworkManager.ServerClientId, id })
            {
                var res = PlayerManager.Instance.GetPlayer(client).PlayerResources;
                Assert.Equal(30, res.GetResourceCount(ItemID.IronOre));
                Assert.Equal(20, res.GetResourceCount(ItemID.IronPlate));
                Assert.Equal(0, res.GetResourceCount(ItemID.Rocket));
            }
        }

        [Fact]
        public void ResourceRules()
        {
            TestGame.StartHost();
            var res = TestGame.HostPlayer.PlayerResources;
            var events = new List<(ItemStack now, ItemStack was)>();
            // Records each change as the new stack and the previous one.
            res.OnResourcesChanged += (now, was) => events.Add((now, was));

            // has / withdraw / try-withdraw: 30 ore to start
            Assert.True(res.HasResource(ItemID.IronOre, 30));
            Assert.False(res.HasResource(ItemID.IronOre, 31));
            Assert.False(res.HasResource(ItemID.Rocket, 1));
            // TryWithdrawResource refuses more than the stock and takes nothing; withdrawing 10
            // and then 20 brings the 30 down to zero.
            Assert.False(res.TryWithdrawResource(ItemID.IronOre, 31));
            Assert.True(res.TryWithdrawResource(ItemID.IronOre, 10));
            res.WithdrawResource(ItemID.IronOre, 20);
            Assert.Equal(0, res.GetResourceCount(ItemID.IronOre));
            // Withdrawing from an empty stock prints a message rather than throwing, and the count
            // stays at zero; neither refused withdrawal adds an event.
            Assert.Contains("not enough resources", TestGame.Capture(() => res.WithdrawResource(ItemID.IronOre, 1)));
            Assert.Equal(0, res.GetResourceCount(ItemID.IronOre));

            // change events: one per change, new and old stack
            Assert.Equal(new[] {
                (new ItemStack(ItemID.IronOre, 20), new ItemStack(ItemID.IronOre, 30)),
                (new ItemStack(ItemID.IronOre, 0), new ItemStack(ItemID.IronOre, 20)) }, events);

            // cap = stack size x multiplier, truncated: rocket 10 x 0.25 = 2
            res.MaxStackMultiplier = 0.25f;
            Assert.True(res.CanFitResource(ItemID.Rocket, 2));
            Assert.False(res.CanFitResource(ItemID.Rocket, 3));
            // Adding 3 rockets against a cap of 2 adds the 2 that fit, reports 1 as the remainder
            // and returns false because not all of them fit.
            Assert.False(res.AddResource(ItemID.Rocket, 3, out int remainder));
            Assert.Equal(1, remainder);
            Assert.Equal(2, res.GetResourceCount(ItemID.Rocket));
            Assert.False(res.CanFitResource(ItemID.Rocket, 1));
            // The partial add raised one event, the third in all.
            Assert.Equal(3, events.Count);

            // a cap lowered below the stock adds nothing and takes nothing away
            res.MaxStackMultiplier = 0.1f;
            // With the multiplier at 0.1 the cap is 10 x 0.1 = 1, below the 2 rockets held: the
            // add is refused with a remainder of 1 and the stock keeps its 2.
            Assert.False(res.AddResource(ItemID.Rocket, 1, out remainder));
            Assert.Equal(1, remainder);
            Assert.Equal(2, res.GetResourceCount(ItemID.Rocket));
        }

        [Fact]
        public void RecipeIsFoundByItsInputsInAnyOrder()
        {
            // A standalone database with a single recipe, two ore and one plate into one rocket,
            // so look-ups do not depend on the game's data.
            var db = UnityEngine.ScriptableObject.CreateInstance<RecipeDatabase>();
            db.recipes = new[] {
                new Recipe { inputItems = new[] { new ItemStack(ItemID.IronOre, 2), new ItemStack(ItemID.IronPlate, 1) }, outputItem = new ItemStack(ItemID.Rocket, 1) } };

            // Look-up goes by the input item IDs in either order and returns the matching recipe
            // with its output.
            Assert.True(db.TryGetRecipe(new[] { ItemID.IronPlate, ItemID.IronOre }, out var recipe));
            Assert.Equal(ItemID.Rocket, recipe.outputItem.itemID);
            Assert.True(db.TryGetRecipe(new[] { ItemID.IronOre, ItemID.IronPlate }, out _));
            // Only the recipe's exact items match: ore alone, or ore twice with no plate, finds
            // nothing, and the recipe's quantity of 2 ore is not asked for.
            Assert.False(db.TryGetRecipe(new[] { ItemID.IronOre }, out _));
            Assert.False(db.TryGetRecipe(new[] { ItemID.IronOre, ItemID.IronOre }, out _));

            // The game's shared database turns a single ore into one plate.
            Assert.True(RecipeDatabase.Instance.TryGetRecipe(new[] { ItemID.IronOre }, out recipe));
            Assert.Equal(new ItemStack(ItemID.IronPlate, 1), recipe.outputItem);
        }
    }
}
